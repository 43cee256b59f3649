using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Example.Build;

namespace Example
{
	/// <summary>
	/// The designer's tools: the debugging switches of the inspector (GAME_DEBUG), the memory overlay on the Tools
	/// object, the FPS counter of the level scene, and the LevelPartTools scene with the level tools' buttons.
	/// </summary>
	static class DesignerScenes
	{
		/// <summary>Whether GAME_DEBUG (words split by spaces or commas) names the switch.</summary>
		static bool On(string name) => (Environment.GetEnvironmentVariable("GAME_DEBUG") ?? "").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Contains(name);

		/// <summary>The Tools object's reload switches, and the memory overlay, which lives across scenes with it.</summary>
		public static void OnTools(Tools tools)
		{
			tools.forceReloadAllFromServer = On("forceReloadAllFromServer");
			tools.forceSpecificLevelReloadFromServer = On("forceSpecificLevelReloadFromServer");
			var memory = Add<DebugMemoryOnGUI>("DebugMemory", tools.transform);
			memory.run = On("memory");
			memory.sysmemLabel = Label("SystemMemory", memory.transform);
			memory.graphicsLabel = Label("GraphicsMemory", memory.transform);
		}

		/// <summary>The level scene's FPS counter: its readout panel, and its values and OK button in the FPS settings window.</summary>
		public static void Fps(LevelController controller, LevelSceneGUI gui)
		{
			var fps = controller.fpsCounter = Add<FPSCounter>("FPSCounter", gui.transform);
			fps.showFPSUI = On("fps");
			fps.changeToDynamicFPS = true;
			fps.levelSceneGUI = gui;
			fps.positiveColor = Color.green;
			fps.negativeColor = Color.red;
			fps.panelGameObject = Obj("FPSPanel", gui.transform);
			fps.currentFPSLabel = Label("CurrentFPS", fps.panelGameObject.transform);
			var window = gui.fpsSettingsWindow.transform;
			fps.targetFPSLabel = Label("TargetFPS", window, "60");
			fps.pauseLimitLabel = Label("PauseLimit", window, "30");
			fps.pauseTimeLabel = Label("PauseTime", window, "5");
			var ok = window.Find("FPSWindowOk").GetComponent<UIButton>();
			ok.onClick.Clear();
			ok.onClick.Add(new EventDelegate(fps, "OKButtonPressed"));
		}

		/// <summary>
		/// The level designer's scene: LevelPartTools over a draft level part whose "CoinSpot" objects the designer means to
		/// replace with the coin prefab, the level the designer set to save, and the tools' buttons; with the levels'
		/// save button of the LevelsManager on the Tools object when it is there.
		/// </summary>
		public static void LevelPartToolsScene()
		{
			var tool = Add<LevelPartTools>("LevelPartTools");
			tool.goalPrefab = Resources.Load<GameObject>("Goal");
			tool.gameObjectsPrefix = "CoinSpot";
			tool.prefabToReplaceWith = Resources.Load<GameObject>("NinjaCoin");
			var draft = Obj("DraftPart", tool.transform);
			Obj("Ground", draft.transform).At(10, 0).Box(20, 1);
			for (int i = 1; i <= 3; i++) Obj("CoinSpot" + i, draft.transform).At(5 * i, 2);

			var level = tool.generatedLevel = new DRANERIXLevel { levelNumber = 5, distanceGoal = 36, minDistanceBetweenObstacles = 4, shaderColorForArea = Color.white, lightColor = Color.white, lightIntensity = 1,
				powerUpsStart = new DRANERIXLevel.PowerupEnum[0], fluffiesToSave = new[] { 4, 5, 6 }, fluffiesToSavePotionsReq = new[] { 1, 3, 5 }, dnaMinimum = 2, dnaMaximum = 6, dnaInChest = 10 };
			level.setLevelpartsFromParse(new[] { "L1_1xNC_PTF", "L1_2xDNF_PTS", "L1_4", "L1_3xPTF_NC", "L1_1xPTS_NC" });

			var window = Obj("LevelToolsWindow");
			var inspector = window.AddComponent<LevelPartToolsInspector>();
			inspector.tool = tool;
			inspector.statusLabel = Label("SaveStatus", window.transform);
			inspector.childrenLabel = Label("Children", window.transform);
			inspector.prefabsLabel = Label("LevelPartPrefabs", window.transform);
			foreach (var method in new[] { "SetAllPrefabsToActive", "FindChildren", "ReplaceGameobjectsWithPrefab", "SaveGeneratedLevelToParse" })
				Button(method, window.transform, inspector, method);
			if (Tools.instance != null) Button("SaveLevelsToParse", window.transform, Tools.instance.levelsManager, "saveLevelsToParse");
		}
	}

	/// <summary>
	/// The LevelPartTools inspector (the editor's custom inspector): each button calls the tool's method with the values
	/// set on the tool; the window shows the tool's save status, the objects the last look found, and what is hidden in
	/// the level part prefabs.
	/// </summary>
	public class LevelPartToolsInspector : MonoBehaviour
	{
		public LevelPartTools tool;
		public UILabel statusLabel, childrenLabel, prefabsLabel;

		void Update() => statusLabel.text = tool.saveToParseStatus;

		public void SetAllPrefabsToActive()
		{
			tool.SetAllPrefabsToActive();
			var hidden = Resources.LoadAll<GameObject>("LevelParts").SelectMany(p => p.GetComponentsInChildren<Transform>(true)).Where(t => !t.gameObject.activeSelf).Select(t => t.name).ToList();
			prefabsLabel.text = "hidden in LevelParts: " + (hidden.Count == 0 ? "none" : string.Join(", ", hidden));
		}

		public void FindChildren()
		{
			var children = new List<GameObject>();
			tool.findAllChildrenOfParent(children, tool.gameObject);
			childrenLabel.text = string.Join(", ", children.Select(c => c.name));
		}

		public void ReplaceGameobjectsWithPrefab() => tool.ReplaceGameobjectsWithPrefab(tool.gameObjectsPrefix, (GameObject)tool.prefabToReplaceWith, tool.replaceScale, tool.replaceRotaion, tool.setScaleToIdentity, tool.setRotationToIdentity);

		public void SaveGeneratedLevelToParse() => tool.saveGeneratedLevelToParse();
	}
}
