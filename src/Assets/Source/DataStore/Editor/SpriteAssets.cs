/*
 * Keeps a serialized list of sprites and returns the first sprite whose name matches exactly, or
 * null if none matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SpriteAssets : ScriptableObject
{
	[SerializeField]
	private List<Sprite> sprites;
	
	public SpriteAssets()
	{
		this.sprites = new List<Sprite>();
	}
	
	public Sprite GetByName(string name)
	{
		return this.sprites.FirstOrDefault(s => s.name.Equals(name));
	}
}
