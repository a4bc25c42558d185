using System;
using UnityEngine;

/// <summary>
/// Special markers for level designers, artists, and audio engineers.
/// Can be found in editor and to some degree in-game.
/// </summary>
[RemoveForBuild]
public class Bookmark : UniverseBehaviour
{
	[System.Serializable]
	public struct AudioStatus
	{
		public bool scripting;
		public bool audioProduction;
		public bool fmodSetup;
	}

	public enum Type
	{
		/// <summary>
		/// Values are single bits, but the field holds only one of them since the enum has no Flags
		/// attribute.
		/// </summary>
		Audio = 1 << 0,
		Gameplay = 1 << 1,
		Art = 1 << 2
	}

	public string description;
	[TextArea]
	public string notes;
	public Type type = Type.Audio;
	public AudioStatus audioStatus;
}

[RemoveForBuild]
public class BookmarkFolder : MonoBehaviour
{
	public string folderName;
	/// <summary>
	/// Plain index used for ordering folders; nothing here enforces uniqueness.
	/// </summary>
	public int folderIndex;
}
