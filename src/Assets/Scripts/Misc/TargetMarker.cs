/*
 * Switches a marker from its latent particle effect to its immediate one, either at once or after
 * a delay run as a coroutine.
 */
using UnityEngine;
using System.Collections;

public class TargetMarker : MonoBehaviour {
    public ParticleSystem latentParticleSystem;
    public ParticleSystem immediateParticleSystem;

    void Awake() {
        latentParticleSystem.Play();
        immediateParticleSystem.Stop();
    }

    public void ChangeState() {
        immediateParticleSystem.Play();
        latentParticleSystem.Stop();
    }

    public void ChangeState(float delay) {
        StartCoroutine(ChangeStateDelayed(delay));
    }

    /// <summary>
    /// WaitForSeconds counts scaled game time, and the coroutine ends early if the GameObject is
    /// deactivated or destroyed.
    /// </summary>
    IEnumerator ChangeStateDelayed(float delay) {
        yield return new WaitForSeconds(delay);
        ChangeState();
    }
}
