/*
 * Data-only components: ArtFolder tags an object with one prefab category, and ArtPalette pairs a
 * category with a list of prefabs.
 */
using System.Collections.Generic;
using UnityEngine;

// filtering for artists.  Not included in build
[RemoveForBuild]
public class ArtFolder : MonoBehaviour
{
	public ArtPalette.PrefabType prefabType;
}

[RemoveForBuild]
public class ArtPalette : MonoBehaviour
{
	/// <summary>
	/// Each value is set explicitly rather than by declaration order (Pebbles is 3, Rocks is 4);
	/// Unity saves enum fields as their numbers, so changing a value alters what saved objects
	/// hold.
	/// </summary>
	public enum PrefabType
	{
		Grass = 0,
		Moss = 1,
		GroundDetails = 2,
		Rocks = 4,
		Pebbles = 3,
		Hills = 5,
		GrassVar = 6,
		Algae = 7,
		Trees = 20,
		Native = 24,
		Tranversium = 30,
		TransversiumBridge = 31,
		TeleportPedestal = 32,
		Doodads = 39,
		Handrails = 40,
		FloorPatterns = 41,
		PipesTransparant = 42,
		PipesRegular = 43,
		PipesRibbed = 44,
		PipeRings = 45,
		ArchiWalkwaysA = 46,
		ArchiWalkwaysB = 47,
		Gizmo = 99
	}

	public ArtPalette.PrefabType prefabType;
	public List<GameObject> prefabs;
}
