/// <summary>
/// Serializable class with a public key; Unity does not serialize its two private fields.
/// </summary>
[System.Serializable]
public class GlobalReference { 
    public string key;
    private bool isInitialized = false;
    private GlobalGameObject ggo;
}
