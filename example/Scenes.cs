using System;
using UnityEngine;
using static Example.Build;

namespace Example
{
	/// <summary>Builds each scene that the scripts load, in build order, from the game's own components.</summary>
	public static class Scenes
	{
		public static void RegisterAll()
		{
			EngineHost.RegisterScene("LoadingScene", LoadingScene);
			EngineHost.RegisterScene("BetweenLevels", BetweenLevelsScene);
		}

		/// <summary>Build index 0: Tools with the level manager, and the loading overlays that live across scenes.</summary>
		static void LoadingScene()
		{
			var tools = Obj("Tools");
			var levelsManager = tools.AddComponent<LevelsManager>();
			var toolsScript = tools.AddComponent<Tools>();
			toolsScript.levelsManager = levelsManager;

			var ui = Obj("LoadingUI", tools.transform);
			var fadePanel = Add<UIPanel>("FadePanel", ui.transform);
			var fade = ui.AddComponent<FadeInOutController>();
			fade.blackPanel = fadePanel;
			fade.loadingAnimation = Obj("LoadingAnimation", fadePanel.transform, false);
			var loading = ui.AddComponent<LoadingUI>();
			loading.fadeInOutPanel = fadePanel;
			loading.fadeController = fade;
			loading.smallLoadingWindow = Obj("SmallLoadingWindow", ui.transform, false);
			loading.smallLoadingLabel = Label("SmallLoadingLabel", loading.smallLoadingWindow.transform);
			loading.largeLoadingWindow = Obj("LargeLoadingWindow", ui.transform, false);
			loading.largeLoadingLabel = Label("LargeLoadingLabel", loading.largeLoadingWindow.transform);
			var blocker = Obj("InputBlocker", ui.transform).AddComponent<BoxCollider>();
			blocker.enabled = false;
			loading.inputBlocker = blocker;
		}

		static void BetweenLevelsScene()
		{
			Obj("BetweenLevels").AddComponent<BetweenLevels>();
		}
	}
}
