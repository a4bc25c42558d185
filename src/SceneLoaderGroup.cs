/// <summary>
/// Declares an empty component that adds nothing to UniverseBehaviour.
/// </summary>
public class SceneLoaderGroup : UniverseBehaviour
{
}
