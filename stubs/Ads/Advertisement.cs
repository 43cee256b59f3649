// Stand-in for Unity Ads (UnityEngine.Advertisements): once initialized an ad is always ready; showing one prints a line and reports Finished.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback;
	}

	public static class Advertisement
	{
		public static bool isInitialized { get; private set; }
		public static int adsShown;

		public static void Initialize(string gameId, bool testMode = false) => isInitialized = true;
		public static bool IsReady(string zoneId = null) => isInitialized;
		public static void Show(string zoneId = null, ShowOptions options = null)
		{
			if (!isInitialized) { options?.resultCallback?.Invoke(ShowResult.Failed); return; }
			adsShown++;
			Console.WriteLine("[ad] Unity Ads video shown" + (zoneId != null ? " (zone " + zoneId + ")" : ""));
			options?.resultCallback?.Invoke(ShowResult.Finished);
		}
	}
}
