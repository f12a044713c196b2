/*
 * ScriptableObject holding resource names and a folder prefix (tag); Load joins tag and name into
 * a Resources path.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ResourceAsset : ScriptableObject
{
	[SerializeField]
	public List<string> names;
	[SerializeField]
	public string tag = string.Empty;

	public int Count { get { return names.Count; } }

	public void Add( string name )
	{
		names.Add (name);
	}

	public T Load<T>( string name )
		where T : UnityEngine.Object
	{
		var resource = string.Format ("{0}/{1}",tag,name);
		var asset = Resources.Load<T>(resource);

		// A failed load is only logged, so callers still receive null.
		if( asset == null )
		{
			Debug.LogError ("Could not load resource: "+resource);
		}

		return asset;
	}
}
