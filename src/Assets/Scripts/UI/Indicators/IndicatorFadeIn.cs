/*
 * Scales the object from the curve's start value up to its original scale over fadeInDuration
 * seconds, every time it is enabled.
 */
using UnityEngine;

using System.Collections;

public class IndicatorFadeIn : MonoBehaviour
{
    Vector3 origScale;

    public AnimationCurve fadeInCurve = AnimationCurve.Linear(0, 0, 1, 1);
    public float fadeInDuration = 0.25f;

    void Awake()
    {
        origScale = transform.localScale;
    }

    void OnEnable()
    {
        StartCoroutine(FadeIn());
    }

    IEnumerator FadeIn()
    {
        float elapsed = 0;
        while (elapsed < fadeInDuration)
        {
            // With the defaults of 0.25 s and a linear curve, 0.125 s elapsed gives t = 0.5 and
            // therefore half scale.
            float t = Mathf.Clamp01(elapsed / fadeInDuration);
            float scale = fadeInCurve.Evaluate(t);
            transform.localScale = origScale * scale;


            yield return null;
            elapsed += Time.deltaTime;
        }

        // Sets the exact original scale at the end, because the loop exits before it evaluates t =
        // 1.
        transform.localScale = origScale;
    }
}
