/*
 * Provides parameterless effect hooks for an object: spawning a puff prefab above the player,
 * shaking the dungeon camera, and playing 3D sounds at this object's position. The methods are
 * independent and share only the serialized prefab and shake settings, so they can be called in
 * any order.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class DeathPuffListener : MonoBehaviour
{
	[SerializeField] private GameObject puffPrefab;
	[SerializeField] private float shakeDuration = 1f;
	[SerializeField] private float shakeInterval = 0.01f;
	[SerializeField] private float shakeMagnitude = 0.3f;

	public void PuffEffect()
	{
		// Without an active dungeon and player there is no position to spawn at, so nothing is
		// created.
		if (Dungeon.active == null || Dungeon.active.Player == null) return;
		// Spawns half a unit above the player; the puff is neither parented nor destroyed here.
		Instantiate(puffPrefab, Dungeon.active.PlayerPosition + new Vector3(0f, 0.5f), Quaternion.identity);
	}

	public void ShakeEffect()
	{
		var dungeonCam = Camera.main.GetComponent<CameraMovementDungeon>();
		// Does nothing when the main camera has no dungeon camera component.
		if (dungeonCam != null)
		{
			dungeonCam.Shake(shakeDuration, shakeInterval, shakeMagnitude);
		}
	}

	public void SwooshHiEffect()
	{
		MasterAudio.PlaySound3DAtVector3(AudioParameters.SwooshHi, transform.position);
	}

	public void SwooshMedEffect()
	{
		MasterAudio.PlaySound3DAtVector3(AudioParameters.SwooshMed, transform.position);
	}

	public void SwooshLoEffect()
	{
		MasterAudio.PlaySound3DAtVector3(AudioParameters.SwooshLo, transform.position);
	}

	public void BashRumbleEffect()
	{
		MasterAudio.PlaySound3DAtVector3(AudioParameters.BashRumble, transform.position);
	}

	public void HeroHurtEffect()
	{
		// A generic hit sound and the hero hurt sound play together at the same spot.
		MasterAudio.PlaySound3DAtVector3(AudioParameters.Hit, transform.position);
		MasterAudio.PlaySound3DAtVector3(AudioParameters.HeroHurt, transform.position);

	}

	public void HeroAttackNormalEffect()
	{
		MasterAudio.PlaySound3DAtVector3(AudioParameters.HeroAttackNormal, transform.position);
	}

	public void HeroAttackCriticalEffect()
	{
		MasterAudio.PlaySound3DAtVector3(AudioParameters.HeroAttackCritical, transform.position);
	}
}
