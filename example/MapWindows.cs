using System.Linq;
using UnityEngine;
using static Example.Build;

namespace Example
{
	/// <summary>
	/// The map's other windows: the backyard (seen through the fluffy camera), the nick dialog, the backyard and castle
	/// tutorials, and the settings' credits, reset and redeem buttons. Pictures are labels, so that the screen shows them.
	/// </summary>
	static class MapWindows
	{
		public static void Build(LevelMapGUI gui, MapController controller)
		{
			var ui = gui.transform.parent;
			OnClick(gui.backyardButton, gui, "backyardButtonClicked");
			OnClick(gui.mapButton, gui, "mapButtonClicked");
			controller.backyardController = Backyard(gui);

			var settings = gui.settingsWindow.transform;
			gui.nameChangeButton.onClick.Add(new EventDelegate(gui, "changeNickButtonClicked"));
			var credits = Button("CreditsButton", settings, gui, "creditsButtonClicked").gameObject.AddComponent<UIEventTrigger>();
			credits.onPress.Add(new EventDelegate(gui, "OnPressCredits"));
			credits.onRelease.Add(new EventDelegate(gui, "OnReleaseCredits"));
			Button("ResetGameButton", settings, gui, "resetGameButtonClicked");
			Button("RedeemCodeButton", settings, gui, "redeemCodeButtonClicked");

			gui.inputDialogController = NickDialog(ui);
			gui.backyardTutorial = Tutorial("BackyardTutorial", ui, "The fluffies you save live in the backyard. Tap the sign to visit them!");
			gui.castleTutorial = Tutorial("CastleTutorial", ui, "A castle! Silver keys from the levels open it.");
		}

		/// <summary>The backyard: one fluffy of each kind that the levels hold, and the speech bubble over them.</summary>
		static BackyardController Backyard(LevelMapGUI gui)
		{
			var yard = Add<BackyardController>("Backyard", gui.fluffyCamera.transform);
			yard.fluffiesParent = Obj("Fluffies", yard.transform);
			foreach (int id in Enumerable.Range(1, 9))
			{
				var fluffy = Object.Instantiate(Resources.Load<GameObject>("Fluffies/Fluffy" + id));
				fluffy.name = "Fluffy" + id;
				fluffy.transform.SetParent(yard.fluffiesParent.transform, false);
				fluffy.transform.localPosition = new Vector3(2 * id, 0, 0);
				var fluffyBehaviour = fluffy.GetComponent<FluffyBehaviour>();
				Label(fluffy.name + "Happy", fluffyBehaviour.happyObjects[0].transform, "happy");
				Label(fluffy.name + "Sad", fluffyBehaviour.sadObjects[0].transform, "sad");
				Label(fluffy.name + "Shadow", fluffyBehaviour.shadowObjects[0].transform, "shadow");
			}
			yard.questionMarkPrefab = EngineHost.Prefab("Backyard/QuestionMark", go => go.AddComponent<TextMesh>().text = "?");
			yard.fluffyTextPrefab = EngineHost.Prefab("Backyard/FluffyText", go => { go.AddComponent<TextMesh>(); go.AddComponent<MeshRenderer>(); });

			var speech = yard.fluffySpeechSystem = gui.fluffySpeech = Add<FluffySpeechSystem>("FluffySpeech", yard.transform);
			speech.speechBubbleStandard = Obj("SpeechBubble", speech.transform);
			speech.textMesh = Add<TextMesh>("SpeechText", speech.speechBubbleStandard.transform);
			speech.speechForSavedFluffies = new[] { (2, "Thank you for saving us!"), (6, "Many of us are safe now. Please find the others!"), (12, "We are all saved. You are our hero!") }
				.Select(s => new FluffySpeechSystem.SpeechForSavedFluffies { savedFluffies = s.Item1, text = s.Item2 }).ToArray();
			return yard;
		}

		/// <summary>The nick dialog: a message, the input field (its text shows in a label), OK and cancel.</summary>
		static InputDialogController NickDialog(Transform ui)
		{
			var dialog = Add<InputDialogController>("NickDialog", ui);
			var window = dialog.window = Obj("NickDialogWindow", dialog.transform);
			dialog.windowTween = Tween<TweenScale>(window.transform, 0.2f);
			dialog.messageLabel = Label("NickDialogMessage", window.transform);
			var input = dialog.inputField = Add<UIInput>("NickInput", window.transform);
			input.label = Label("NickInputText", input.transform);
			input.onSubmit.Add(new EventDelegate(dialog, "OnSubmit"));
			dialog.inputFieldTween = Tween<TweenPosition>(input);
			dialog.okButton = Button("NickOkButton", window.transform, dialog, "okButtonClicked");
			Button("NickCancelButton", window.transform, dialog, "negativeexitOKButtonClicked");
			return dialog;
		}

		/// <summary>A tutorial window: its text, the target it points at, and a close button.</summary>
		static TutorialScript Tutorial(string name, Transform ui, string text)
		{
			var tutorial = Add<TutorialScript>(name, ui);
			tutorial.window = Obj(name + "Window", tutorial.transform, false);
			Label(name + "Text", tutorial.window.transform, text);
			Button(name + "Target", tutorial.window.transform, tutorial, "targetClicked");
			Button(name + "Close", tutorial.window.transform, tutorial, "closeClicked");
			return tutorial;
		}
	}
}
