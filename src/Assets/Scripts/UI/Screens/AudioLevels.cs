/*
 * Stores the music and effects levels in PlayerPrefs under two keys; each setter saves at once,
 * and a level never set reads as 1.
 */
using UnityEngine;

public static class AudioLevels
{
    private const string MusicKey = "audio_music_level";
    private const string FxKey = "audio_fx_level";

    public static float GetMusicLevel()
    {
        return PlayerPrefs.GetFloat(MusicKey, 1f);
    }

    public static void SetMusicLevel(float level)
    {
        PlayerPrefs.SetFloat(MusicKey, level);
        PlayerPrefs.Save();
    }

    public static float GetFxLevel()
    {
        return PlayerPrefs.GetFloat(FxKey, 1f);
    }

    public static void SetFxLevel(float level)
    {
        PlayerPrefs.SetFloat(FxKey, level);
        PlayerPrefs.Save();
    }
}
