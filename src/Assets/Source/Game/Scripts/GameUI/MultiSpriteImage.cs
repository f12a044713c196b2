/*
 * An Image that shows one sprite from a list, picked by index through SelectedSprite.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MultiSpriteImage : Image
{
	[SerializeField]
	private int selectedSprite;
	[SerializeField]
	private List<Sprite> sprites = new List<Sprite>();
	
	public int SelectedSprite
	{
		get
		{
			return this.selectedSprite;
		}
		set
		{
			// An index out of range is ignored, so the previous sprite stays. Writing the
			// serialized field directly does not change the shown sprite.
			if (value < 0 || value >= this.sprites.Count)
			{
				return;
			}
			this.selectedSprite = value;
			base.sprite = this.sprites[this.selectedSprite];
		}
	}
}
