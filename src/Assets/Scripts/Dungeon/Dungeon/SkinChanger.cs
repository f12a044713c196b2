/*
 * Finds the renderer of the child body mesh on Awake so that SetSkin can swap its material.
 */
using System;

using UnityEngine;

public class SkinChanger : MonoBehaviour
{
	private new Renderer renderer;

	private void Awake ()
	{
		string name = gameObject.name;
		// The name must contain '_': for "orc_2" the prefix is "orc" and the child searched for is
		// "orc_geo".
		name = name.Substring (0, name.IndexOf ('_'));

		string path = name + "_geo";
		Transform tr = null;
		tr = transform.Find (path);

		if (tr != null) {
			renderer = tr.GetComponent<Renderer> ();
		}

		if (renderer == null)
			Debug.LogError ("Could not find body, path: " + path);
	}
	
	public void SetSkin (Material material)
	{
		renderer.material = material;
	}
}
