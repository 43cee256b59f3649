// Stand-in for the AdColony plug-in: once configured a rewarded video is always available; showing one prints a line and reports the reward.
using System;

public static class AdColony
{
	public static Action OnVideoStarted;
	public static Action<bool> OnVideoFinished;
	public static Action<bool, string, int> OnV4VCResult;
	public static Action<bool, string> OnAdAvailabilityChange;
	public static bool isConfigured;
	public static int videosShown;

	public static void Configure(string appVersion, string appId, params string[] zoneIds)
	{
		isConfigured = true;
		if (zoneIds != null) foreach (var z in zoneIds) OnAdAvailabilityChange?.Invoke(true, z);
	}
	public static bool IsV4VCAvailable(string zoneId) => isConfigured;
	/// <summary>Plays the video at once: started, finished, then the reward result (success, reward name, amount).</summary>
	public static void ShowV4VC(bool popup, string zoneId)
	{
		if (!isConfigured) return;
		videosShown++;
		Console.WriteLine("[ad] AdColony rewarded video shown (zone " + zoneId + ")");
		OnVideoStarted?.Invoke();
		OnVideoFinished?.Invoke(true);
		OnV4VCResult?.Invoke(true, "reward", 1);
	}
}
