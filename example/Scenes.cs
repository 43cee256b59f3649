/*
 * Sets up the world before the engine starts. RegisterAll maps each scene name to the method that
 * builds it, names physics layers 8 to 20, sets the layer collision matrix, registers the level
 * and power-up prefabs, and gives LevelController an execution order. LoadingScene builds the
 * Tools object with the ad system and level manager, and wires the fade panel, loading windows,
 * labels and input blocker into FadeInOutController and LoadingUI by hand.
 */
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
			EngineHost.RegisterScene("MapScene", MapScenes.Map);
			EngineHost.RegisterScene("IntroScene", MapScenes.Intro);
			EngineHost.RegisterScene("LevelScene", LevelScene.Build);
			EngineHost.RegisterScene("AdAlgorithmTest", () => Obj("TestingAdAlgoritm").AddComponent<TestingAdAlgoritm>());
			EngineHost.RegisterScene("LevelPartTools", DesignerScenes.LevelPartToolsScene);
			// These numbers are the ones the collision rules below rely on: 13 is Enemy, 16
			// CollectableRigid and 20 EnemyDetector.
			foreach (var (layer, name) in new[] { (8, "Character"), (9, "SprintChar"), (10, "Ground"), (11, "SuperGround"), (12, "SuperUnderGround"), (13, "Enemy"), (14, "Obstacle"), (15, "CollectableFloating"), (16, "CollectableRigid"), (17, "Acid"), (18, "Checkpoint"), (19, "EnemyPassing"), (20, "EnemyDetector") })
				LayerMask.Define(layer, name);
			// The layer collision matrix: the ninja's enemy detector touches enemies only, and rigid pickups pass through each other.
			for (int layer = 0; layer < 32; layer++) if (layer != 13) Physics2D.IgnoreLayerCollision(20, layer);
			Physics2D.IgnoreLayerCollision(16, 16);
			LevelScene.RegisterPrefabs();
			PowerupsAndParts.RegisterPrefabs();
			// LevelController gets execution order 100 in the engine's ordering table.
			EngineHost.executionOrder[typeof(LevelController)] = 100;
		}

		/// <summary>Build index 0: Tools with the level manager, and the loading overlays that live across scenes.</summary>
		static void LoadingScene()
		{
			var tools = Obj("Tools");
			tools.AddComponent<AdSystem>();
			var levelsManager = tools.AddComponent<LevelsManager>();
			var toolsScript = tools.AddComponent<Tools>();
			// The LevelsManager is assigned to Tools directly, since both sit on the same object.
			toolsScript.levelsManager = levelsManager;
			DesignerScenes.OnTools(toolsScript);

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
			// The input blocker's collider starts disabled.
			blocker.enabled = false;
			loading.inputBlocker = blocker;
		}

		static void BetweenLevelsScene()
		{
			// This scene holds only the BetweenLevels component.
			Obj("BetweenLevels").AddComponent<BetweenLevels>();
		}
	}
}
