/*
 * Animates its own local position, rotation and scale from nine AnimationCurves evaluated at
 * normalized time over duration seconds. Tween runs as a coroutine started by Start or Play;
 * _playing allows one run at a time, and the GameObject is optionally destroyed at the end.
 */
using UnityEngine;
using System.Collections;

public class Tweener : MonoBehaviour
{
	public float duration = 1.0f;

	public bool additive;
	public bool additiveRotation;
	public bool loop;
	public bool localTranslation;
	public bool destroyAfter;

	public bool translation = true;
	public bool rotation = true;
	public bool scaling = true;

	public AnimationCurve posX = AnimationCurve.Linear(0,0,0,0);
	public AnimationCurve posY = AnimationCurve.Linear(0,0,0,0);
	public AnimationCurve posZ = AnimationCurve.Linear(0,0,0,0);
	
	public AnimationCurve rotX = AnimationCurve.Linear(0,0,0,0);
	public AnimationCurve rotY = AnimationCurve.Linear(0,0,0,0);
	public AnimationCurve rotZ = AnimationCurve.Linear(0,0,0,0);

	public AnimationCurve scaX = AnimationCurve.Linear(0,1,1,1);
	public AnimationCurve scaY = AnimationCurve.Linear(0,1,1,1);
	public AnimationCurve scaZ = AnimationCurve.Linear(0,1,1,1);
	
	bool _playing;

	// Use this for initialization
	void Start ()
	{
		StartCoroutine (Tween ());
	}

	public void Play()
	{
		StartCoroutine (Tween());
	}

	void OnDisable()
	{
		_playing = false;
	}
	
	IEnumerator Tween ()
	{
		// A Play during a running tween returns at once; OnDisable clears the flag so a later Play
		// can start again.
		if( _playing )
			yield break;

		_playing = true;
		var tr = transform;
		Vector3 startPos = tr.localPosition;

		float t = 0;
		for(;;)
		{
			float delta = Time.deltaTime;

			// t grows by the previous frame's delta after each yield, so the final evaluated frame
			// has curT clamped to 1.
			if( t > duration + delta )
			{
				if( loop )
				{
					t = 0;
				}
				else
				{
					break;
				}
			}

			float curT = Mathf.Clamp01( t / duration );

			if( translation )
			{
				var pt = Vector3.one;
				pt.x = posX.Evaluate(curT);
				pt.y = posY.Evaluate(curT);
				pt.z = posZ.Evaluate(curT);
				
				if( localTranslation )
					pt = transform.forward*pt.z + transform.up*pt.y + transform.right*pt.x;
				
				if( additive )
					tr.localPosition = startPos + pt;
				else
					tr.localPosition = pt;
			}
			if( rotation )
			{
				var eu = Vector3.one;
				eu.x = rotX.Evaluate(curT);
				eu.y = rotY.Evaluate(curT);
				eu.z = rotZ.Evaluate(curT);
				
				// Multiplies each frame, so rotation accumulates rather than being measured from
				// the start.
				if( additiveRotation )
					tr.localRotation *= Quaternion.Euler( eu );
				else
					tr.localRotation = Quaternion.Euler( eu );
			}
			if( scaling )
			{
				var sc = Vector3.one;
				sc.x = scaX.Evaluate(curT);
				sc.y = scaY.Evaluate(curT);
				sc.z = scaZ.Evaluate(curT);
				tr.localScale = sc;
			}


			yield return null;
			t += delta;
		}
		
		_playing = false;

		if( destroyAfter )
			Destroy( gameObject );
	}
}
