// Stand-in for Dark Tonic's Master Audio: plays nothing, keeps group, bus, playlist and master volumes and records what was asked to play.
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;

// The scripts name MasterAudio and PlaySoundResult both with and without `using DarkTonic.MasterAudio;`,
// so these two live in the global namespace and the namespace holds the variation type.
public class MasterAudio : MonoBehaviour
{
	/// <summary>Every sound name asked to play, in order (read by tests and the host).</summary>
	public static readonly List<string> played = new List<string>();
	/// <summary>Volume of each sound group that a script has faded; a group not listed is at 1.</summary>
	public static readonly Dictionary<string, float> groupVolumes = new Dictionary<string, float>();
	public static readonly Dictionary<string, float> busVolumes = new Dictionary<string, float>();
	public static float playlistVolume = 1f;
	public static bool isPaused, isMixerPaused;
	public static float MasterVolumeLevel { get; set; } = 1f;

	public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
	{
		played.Add(sType);
		return new PlaySoundResult { SoundPlayed = true, ActingVariation = new SoundGroupVariation { soundGroupName = sType } };
	}
	public static bool PlaySoundAndForget(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
	{
		played.Add(sType);
		return true;
	}
	/// <summary>The stand-in's mixer has a group for every sound name.</summary>
	public static bool SoundGroupExists(string sType) => !string.IsNullOrEmpty(sType);
	public static void StopAllOfSound(string sType) { }
	public static void FadeOutAllOfSound(string sType, float fadeTime) { }
	public static void StopEverything() { }
	public static void PauseEverything() => isPaused = true;
	public static void UnpauseEverything() => isPaused = false;
	public static void PauseMixer() => isMixerPaused = true;
	public static void UnpauseMixer() => isMixerPaused = false;
	/// <summary>Fades finish at once.</summary>
	public static void FadeSoundGroupToVolume(string sType, float newVolume, float fadeTime) => groupVolumes[sType] = newVolume;
	public static void FadeBusToVolume(string busName, float newVolume, float fadeTime, Action completionCallback = null)
	{
		busVolumes[busName] = newVolume;
		completionCallback?.Invoke();
	}
	public static void FadeAllPlaylistsToVolume(float targetVolume, float fadeTime) => playlistVolume = targetVolume;

	/// <summary>Host: forgets what was played and every volume (tests start clean).</summary>
	public static void HostReset()
	{
		played.Clear(); groupVolumes.Clear(); busVolumes.Clear();
		playlistVolume = 1f; MasterVolumeLevel = 1f; isPaused = isMixerPaused = false;
	}
}

public class PlaySoundResult
{
	public bool SoundPlayed;
	public SoundGroupVariation ActingVariation;
}

namespace DarkTonic.MasterAudio
{
	/// <summary>The one variation that a PlaySound call started.</summary>
	public class SoundGroupVariation
	{
		public string soundGroupName;
		public bool fadedOut;
		public void FadeOutNow(float fadeTime) => fadedOut = true;
	}
}
