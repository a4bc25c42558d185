/*
 * ScriptableObject asset, created from the asset menu, holding a timestamp and a name string.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "EditorGlobalsDatabase", menuName = "EditorGlobalsDatabase", order = 1)]
public class EditorGlobalsDatabase : ScriptableObject {
	public long timestamp;
	public string objectName = "EditorGlobalsDatabase";
}
