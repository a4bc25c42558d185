/*
 * Keeps per-mesh hash data in a static Mesh-to-MeshHashes dictionary and saves it through a
 * ScriptableObject as a list of pairs. OnBeforeSerialize copies the table into the list.
 * OnAfterDeserialize replaces the static table with one rebuilt from the list, so the last
 * instance to deserialize decides its contents.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class MeshHashes
{
	public int indexHash;

	public MeshHashes( int indexHash )
	{
		this.indexHash = indexHash;
	}

	public MeshHashes( MeshHashes other ) // copy constructor
	{
		this.indexHash = other.indexHash;
	}
}

/// <seealso cref="UnityEngine.ScriptableObject" />
/// <seealso cref="UnityEngine.ISerializationCallbackReceiver" />
public class MeshHashesDatabase : ScriptableObject, ISerializationCallbackReceiver
{
	[Serializable]
	struct MeshHashesEntry
	{
		public Mesh key;
		public MeshHashes value;

		public MeshHashesEntry( Mesh key, MeshHashes value )
		{
			this.key = key;
			this.value = value;
		}
	}

	[SerializeField]
	List<MeshHashesEntry> entries = new List<MeshHashesEntry>();

	public static Dictionary<Mesh, MeshHashes> table = new Dictionary<Mesh, MeshHashes>();

	public void OnBeforeSerialize()
	{
		entries = new List<MeshHashesEntry>( table.Count );
		foreach ( KeyValuePair<Mesh, MeshHashes> entry in table )
		{
			// Do not serialize if the mesh has been destroyed.
			if ( entry.Key != null && entry.Value != null )
			{
				entries.Add( new MeshHashesEntry( entry.Key, entry.Value ) );
			}
		}
	}

	public void OnAfterDeserialize()
	{
		table = new Dictionary<Mesh, MeshHashes>( entries.Count );
		for ( int i = 0; i < entries.Count; ++i )
		{
			MeshHashesEntry entry = entries[i];

			if ( entry.key != null && entry.value != null )
			{
				// Dictionary.Add throws on a repeated key, so the entries must hold each mesh only
				// once.
				table.Add( entry.key, entry.value );
			}
		}
	}

	[RuntimeInitializeOnLoadMethod]
	static void Load()
	{
	}
}

public static class MeshHashesExtension
{
	public static MeshHashes GetMeshHashes( this Mesh mesh )
	{
		if ( mesh == null ) return null;
		if ( MeshHashesDatabase.table.TryGetValue( mesh, out MeshHashes hashes ) == false ) return null;

		// Returns a copy, so a caller that changes it leaves the stored entry as it was; a null
		// mesh, or one not in the table, gives null.
		return new MeshHashes( hashes );
	}
}
