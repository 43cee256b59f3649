// Stand-in for Prime31's AdMob plug-in: an interstitial is always ready; showing one prints a line.
using System;

namespace Prime31
{
	public static class AdMob
	{
		public static event Action interstitialReceivedAdEvent;
		public static int interstitialsShown;

		public static bool isInterstitalReady() => true;
		public static void requestInterstital(string androidAdUnitId, string iosAdUnitId) => interstitialReceivedAdEvent?.Invoke();
		public static void displayInterstital()
		{
			interstitialsShown++;
			Console.WriteLine("[ad] AdMob interstitial shown");
		}
	}
}
