/// <summary>
/// Scene view menu exposed as an item count plus name lookup and execution by index.
/// </summary>
public interface IHasSceneViewMenus
{
    public int menuItemCount { get; }
    public string GetMenuItemName(int itemIdx);
    public void ExecuteMenuItem(int itemIdx);
}
