/*
 * Plays the startup logo sequence and then closes every panel through UIManager. Start waits
 * initialDelay, then runs Crossfade and Jingle side by side. Jingle starts the "Jingle" playlist
 * after jingleDelay. Crossfade fades the company logo out and the game logo in, switches on the
 * shine and star, fades the game logo out and calls CloseAll. With the default values the jingle
 * starts 1.5 s in, and CloseAll comes after about 8.5 s plus frame time.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

public class LogoScreenUI : UIPanel
{
    [SerializeField] private Image companyLogo;                 // Company logo
    [SerializeField] private Image gameLogo;                    // Studio & game logo
    [SerializeField] private GameObject logoShine;              // Game logo shine
    [SerializeField] private GameObject logoStar;               // Star for in game logo

    [SerializeField] private float initialDelay = 0.5f;
    [SerializeField] private float crossfadeDelay = 3.0f;
    [SerializeField] private float crossfadeDuration = 1.0f;
    [SerializeField] private float gameLogoFadeout = 1.0f;
    [SerializeField] private float gameLogoFadeoutDelay = 1.0f;
    [SerializeField] private float gameLogoShineDelay = 1.0f;
    [SerializeField] private float gameLogoStarDelay = 1.0f;
    [SerializeField] private float jingleDelay = 1.0f;

    #region MonoBehaviour Callbacks

    IEnumerator Start()
    {
        if (!companyLogo) {
            Debug.LogError("No company logo assigned!");
        }

        if (!gameLogo) {
            Debug.LogError("No game logo assigned!");
        }

        yield return new WaitForSeconds(initialDelay);

        // Neither coroutine is waited on, so Start ends here while both keep running.
        StartCoroutine(Crossfade());
        StartCoroutine(Jingle());
    }

    IEnumerator Jingle()
    {
        yield return new WaitForSeconds(jingleDelay);
        if (MasterAudio.SafeInstance != null)
            MasterAudio.StartPlaylist("Jingle");
    }

    IEnumerator Crossfade()
    {
        // Initial delay
        yield return new WaitForSeconds(crossfadeDelay);

        // Crossfade
        float elapsed = 0.0f;

        while (true)
        {
            // The end check comes before drawing, so the frame that reaches crossfadeDuration
            // never writes t = 1; the lines after the loop set the final state.
            if (elapsed >= crossfadeDuration)
            {
                break;
            }

            float t = Mathf.Clamp01(elapsed / crossfadeDuration);
            // Both logos share one Color, with the company logo at alpha 1 - t and the game logo
            // at alpha t, so at t = 0.25 they are 0.75 and 0.25.
            Color alpha = Color.white;
            alpha.a = 1.0f - t;

            companyLogo.color = alpha;
            alpha.a = t;
            gameLogo.color = alpha;

            yield return null;

            elapsed += Time.deltaTime;
        }

        // Ensure lerped values
        companyLogo.enabled = false;
        gameLogo.color = Color.white;

        // Shine
        yield return new WaitForSeconds(gameLogoShineDelay);
        logoShine.SetActive(true);

        yield return new WaitForSeconds(gameLogoStarDelay);
        logoStar.SetActive(true);

        // Fade out
        yield return new WaitForSeconds(gameLogoFadeoutDelay);

        elapsed = 0.0f;

        while (true)
        {
            // As in the crossfade, the last frame never reaches alpha 0, so the logo is disabled
            // after the loop instead.
            if (elapsed >= gameLogoFadeout)
            {
                break;
            }

            float t = Mathf.Clamp01(elapsed / gameLogoFadeout);
            Color alpha = Color.white;
            alpha.a = 1.0f - t;

            gameLogo.color = alpha;

            yield return null;

            elapsed += Time.deltaTime;
        }

        // Ensure lerped values
        gameLogo.enabled = false;

        UIManager.CloseAll();
    }

    #endregion

    #region UIPanel
    public override void Close(CloseActionArgs args)
    {
        if (CloseCallback != null)
        {
            CloseCallback(args);
        }

        Destroy(gameObject);
    }
    #endregion
}
