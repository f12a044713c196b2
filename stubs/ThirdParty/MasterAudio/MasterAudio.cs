// Stand-in for Dark Tonic's Master Audio (not here): an audio device that plays nothing; sounds are the project's AudioParameters values.
using System;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    /// <summary>
    /// Plays nothing, unlike Master Audio: each play call returns a new result whose variation's
    /// Stop does nothing, and the stop and playlist calls have empty bodies.
    /// </summary>
    public class MasterAudio
    {
        private static readonly MasterAudio s_Instance = new MasterAudio();

        public static MasterAudio SafeInstance { get { return s_Instance; } }

        public static PlaySoundResult PlaySound3DAtVector3(Enum sType, Vector3 sourcePosition, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
        {
            return new PlaySoundResult();
        }

        public static PlaySoundResult PlaySound3DFollowTransform(Enum sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null, bool isChaining = false, bool isSingleSubscribedPlay = false)
        {
            return new PlaySoundResult();
        }

        public static void StopAllSoundsOfTransform(Transform sourceTrans)
        {
        }

        public static void StartPlaylist(string playlistName)
        {
        }
    }

    public class PlaySoundResult
    {
        public SoundGroupVariation ActingVariation = new SoundGroupVariation();
    }

    public class SoundGroupVariation
    {
        public void Stop()
        {
        }
    }
}
