/// <summary>
/// Static holder for one IEditorGridObjectRegistry; Provide overwrites it, including with null.
/// </summary>
public static class EditorGridObjectRegistryLocator {
	public static IEditorGridObjectRegistry service;

	public static void Provide(IEditorGridObjectRegistry newService) {
		service = newService;
	}
}
