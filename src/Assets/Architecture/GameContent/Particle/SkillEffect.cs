/*
 * Base for timed skill visuals. Callers set actor and target, then StartEffect runs the subclass's
 * CreateEffect and starts a timer that destroys the object after duration seconds. Disabling the
 * object also destroys it unless StopOnDisable is cleared.
 */
using System;
using UnityEngine;

public class SkillEffect : MonoBehaviour
{
	[HideInInspector]
	public GameObject target;
	[HideInInspector]
	public GameObject actor;
	public float duration;
	protected EffectCondition supportedConditions;
	[HideInInspector]
	public bool StopOnDisable;
	public bool IsInteruptable;
	
	public SkillEffect()
	{
		this.StopOnDisable = true;
		this.IsInteruptable = true;
	}
	
	public EffectCondition SupportedConditions
	{
		get
		{
			return this.supportedConditions;
		}
	}
	
	private void OnDisable()
	{
		if (this.StopOnDisable)
		{
			this.Stop();
		}
	}
	
	public void StartEffect()
	{
		this.CreateEffect();
		base.StartCoroutine(this.EffectRoutine());
	}
	
	public virtual void CreateEffect()
	{
	}
	
	/// <summary>
	/// Ends an effect by destroying its whole GameObject. The timer, OnDisable and subclasses all
	/// end effects this way.
	/// </summary>
	public void Stop()
	{
		UnityEngine.Object.Destroy(base.gameObject);
	}
	
	private System.Collections.IEnumerator EffectRoutine()
	{
		yield return new WaitForSeconds(this.duration);
		this.Stop();
		yield break;
	}
}
