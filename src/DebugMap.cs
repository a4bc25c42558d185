/*
 * Holds named debug values as preformatted text, shown together under the map's name. Each
 * SetValue method formats its value into a per-key buffer, but only while isActive is true;
 * otherwise the call is dropped and no entry is created. OutputToMutableString writes the name and
 * then one line per key, in insertion order, into a buffer the caller supplies.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebugMap
{
	const int stringSize = 4096;

	/// <summary>
	/// Keys are padded to this width in the output, so the values line up in one column.
	/// </summary>
	const int keyLength = 32;

	public bool isActive; // note: user controlled var for enabling/disabling updates

	/// <summary>
	/// Three parallel lists in which index i refers to the same entry. Only
	/// GetOrCreateMutableString appends, adding to all three together, and Clear empties all three,
	/// so they stay the same length.
	/// </summary>
	List<int> keyHashes;
	List<string> keys;
	List<MutableString> values;
	string name;

	MutableString mstr;

	public DebugMap( string name, bool isActive )
	{
		this.keyHashes = new List<int>();
		this.keys = new List<string>();
		this.values = new List<MutableString>();
		this.isActive = isActive;
		this.mstr = new MutableString( stringSize );
		this.name = name;
	}

	public void Clear()
	{
		this.keyHashes.Clear();
		this.keys.Clear();
		this.values.Clear();
		this.mstr = new MutableString( stringSize );
	}

	public void SetValueMutableStr( string key, MutableString value )
	{
		if( !this.isActive ) return;

		var mstr = GetOrCreateMutableString( key );
		// Clearing first makes the new value replace the old text in the existing buffer instead
		// of being appended to it.
		mstr.Clear();
		mstr.AddMutableString( value );
	}

	public void SetValueStr( string key, string value )
	{
		if( !this.isActive ) return;

		var mstr = GetOrCreateMutableString( key );
		mstr.Clear();
		mstr.AddString( value );
	}

	public void SetValueVector2( string key, Vector2 value )
	{
		if( !this.isActive ) return;

		var mstr = GetOrCreateMutableString( key );
		mstr.Clear();
		mstr.AddVector2( value );
	}

	public void SetValueVector3( string key, Vector3 value )
	{
		if( !this.isActive ) return;

		var mstr = GetOrCreateMutableString( key );
		mstr.Clear();
		mstr.AddVector3( value );
	}
	
	public void SetValueFloat( string key, float value )
	{
		if( !this.isActive ) return;

		var mstr = GetOrCreateMutableString( key );
		mstr.Clear();
		mstr.AddFloat( value, 4, 3 );
	}

	public void SetValueInt( string key, int value )
	{
		if( !this.isActive ) return;
		
		var mstr = GetOrCreateMutableString( key );
		mstr.Clear();
		mstr.AddInt( value );
	}

	public void SetValueBool( string key, bool value )
	{
		if( !this.isActive ) return;
		
		var mstr = GetOrCreateMutableString( key );
		mstr.Clear();
		mstr.AddString( value ? "true" : "false" );
	}

	public void SetValueGameObject( string key, GameObject go )
	{
		if( !this.isActive ) return;
		
		var mstr = GetOrCreateMutableString( key );
		mstr.Clear();
		mstr.AddObject( go );
	}

	public void SetValueComponent( string key, Component comp )
	{
		if( !this.isActive ) return;

		var mstr = GetOrCreateMutableString( key );
		mstr.Clear();
		mstr.AddObject( comp );
	}

	public void OutputToMutableString( MutableString ms )
	{
		ms += name;

		bool didFail = false;
		int count = keyHashes.Count;
		for( int i = 0; i < count; i++ )
		{
			if( !ms.Add( "\n " ) )
			{
				didFail = true;
				break;
			}
			if( !ms.AddStringPadded( keys[i], keyLength ) )
			{
				didFail = true;
				break;
			}
			// If ": " does not fit, this entry's value is skipped, but the loop goes on without
			// setting didFail.
			if( ms.Add( ": " ) )
			{
				if( !ms.AddMutableString( values[i] ) )
				{
					didFail = true;
					break;
				}
			}
		}
		// Any failed append replaces the caller's whole buffer, including text it held before this
		// call, with the error message.
		if( didFail )
		{
			ms.Clear();
			ms.Add("MutableString OVERFLOW ERROR");
		}
	}

	private MutableString GetOrCreateMutableString( string key )
	{
		if( !this.isActive ) return null;

		int idx = GetIdx( key );
		if( idx >= 0 )
		{
			return values[idx];
		}

		// didn't have it, so add it now
		this.keys.Add( key );
		this.keyHashes.Add( key.GetHashCode() );

		var mstr = new MutableString( 512 );
		this.values.Add( mstr );

		return mstr;
	}

	private int GetIdx( string key )
	{
		// Keys are matched by hash code alone: the first entry with an equal hash is taken, and
		// keys are never compared as strings.
		int keyHash = key.GetHashCode();
		int idx = -1;
		int count = this.keyHashes.Count;
		for( int i = 0; i < count; i++ )
		{
			if( keyHashes[i] == keyHash )
			{
				idx = i;
				break;
			}
		}
		return idx;
	}
}
