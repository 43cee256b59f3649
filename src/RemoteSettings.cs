using UnityEngine;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Tunables that the backend may change: the defaults below hold until load() finds a
/// "RemoteSettings" row on the backend with a value under the field's name.
/// </summary>
public static class RemoteSettings {

	public static ObscuredInt extraLifeCost = 50;
	/// <summary>
	/// How many normal levels the player may play; 0 allows all loaded levels.
	/// </summary>
	public static ObscuredInt levelsAvailable = 0;
	/// <summary>
	/// Version of the levels on the backend, and the version of the levels bundled in
	/// Resources/levelsdata.json.
	/// </summary>
	public static ObscuredInt levelVersion = 1;
	public static ObscuredInt levelVersionJson = 1;
	public static ObscuredBool parseEcoMode = false;
	public static ObscuredFloat fullScreenAdIntervalMinutes = 3f;
	public static ObscuredInt videoAdsPerRun = 1;
	public static ObscuredInt levelBeforeFirstAd = 3;
	public static ObscuredFloat AdProbUnityAds = 50f;
	public static ObscuredFloat AdProbAdColony = 50f;

	public static IEnumerator load() {
		Task inTask = null;
		yield return Tools.instance.StartCoroutine(H.callParseFunction(tok => { var t = Parse.ParseObject.GetQuery("RemoteSettings").FindAsync(tok); inTask = t; return t; }, 5f, 5f));
		if (!H.isTaskCompleted(inTask)) {
			yield break;
		}
		Parse.ParseObject row = ((Task<System.Collections.Generic.IEnumerable<Parse.ParseObject>>)inTask).Result.FirstOrDefault();
		if (row == null) {
			yield break;
		}
		if (row.ContainsKey("extraLifeCost")) extraLifeCost = row.Get<int>("extraLifeCost");
		if (row.ContainsKey("levelsAvailable")) levelsAvailable = row.Get<int>("levelsAvailable");
		if (row.ContainsKey("levelVersion")) levelVersion = row.Get<int>("levelVersion");
		if (row.ContainsKey("parseEcoMode")) parseEcoMode = row.Get<bool>("parseEcoMode");
		if (row.ContainsKey("fullScreenAdIntervalMinutes")) fullScreenAdIntervalMinutes = row.Get<float>("fullScreenAdIntervalMinutes");
		if (row.ContainsKey("videoAdsPerRun")) videoAdsPerRun = row.Get<int>("videoAdsPerRun");
		if (row.ContainsKey("levelBeforeFirstAd")) levelBeforeFirstAd = row.Get<int>("levelBeforeFirstAd");
		if (row.ContainsKey("AdProbUnityAds")) AdProbUnityAds = row.Get<float>("AdProbUnityAds");
		if (row.ContainsKey("AdProbAdColony")) AdProbAdColony = row.Get<float>("AdProbAdColony");
	}
}
