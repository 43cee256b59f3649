using UnityEngine;
using static Example.Build;

namespace Example
{
	/// <summary>The high-score lists of the level start window and the results window, and the map levels' friend slots.</summary>
	static class Leaderboards
	{
		/// <summary>
		/// Lays out a window's high-score lists as its script (LevelStartUI or LevelFinishedUI, fields set by name)
		/// expects: a toggle (ungrouped: the script keeps one on) and a tab for the world and the friends lists, each
		/// list a scroll view (a panel) holding its grid, the friends tab's connect prompt, a hidden invite row that the
		/// script copies into the friends grid, the loading note, and the row prefabs. Names start with the prefix.
		/// </summary>
		public static void Lists(MonoBehaviour ui, GameObject scores, string prefix = "")
		{
			void Set(string field, object value) => ui.GetType().GetField(field)?.SetValue(ui, value);
			var t = scores.transform;
			var worldToggle = Toggle(prefix + "WorldToggle", t, ui, "scoresToggleWorld");
			var friendsToggle = Toggle(prefix + "FriendsToggle", t, ui, "scoresToggleFacebook");
			Set("toggleWorldScores", worldToggle);
			Set("toggleFacebookScores", friendsToggle);
			var world = Obj(prefix + "WorldScores", t);
			var friends = Obj(prefix + "FriendsScores", t);
			Set("WorldScoresWindow", world);
			Set("FacebookScoresWindow", friends);
			var worldList = Obj(prefix + "WorldList", world.transform);
			var friendsList = Obj(prefix + "FriendsList", friends.transform);
			Set("scoreListWorld", worldList);
			Set("scoreListFacebook", friendsList);
			var worldView = View(worldList.transform, out var worldGrid);
			var friendsView = View(friendsList.transform, out var friendsGrid);
			Set("scoresWorldScrollView", worldView);
			Set("scoresGridWorld", worldGrid);
			Set("scoresFacebookScrollView", friendsView);
			Set("scoresGridFacebook", friendsGrid);
			Set("scoresFacebookScrollCollider", friendsView.gameObject.AddComponent<BoxCollider>());

			var connect = Obj(prefix + "ConnectPrompt", friends.transform, false);
			Label(prefix + "ConnectText", connect.transform, "Connect with Facebook to see your friends' scores");
			Button(prefix + "ConnectFacebook", connect.transform, ui, "ConnectWithFacebookButtonClicked");
			Set("NoScoresConnectFBWindow", connect);
			var invite = Obj(prefix + "InviteFriendsRow", t, false);
			Button(prefix + "InviteFriends", invite.transform, ui, "InviteFriendsButtonClicked");
			Set("scoresInviteFriendsRowGameObject", invite);
			Set("loadingScores", Label(prefix + "LoadingScores", t, "loading scores...", false).gameObject);

			Set("scoresWorldRow", EngineHost.Prefab("ScoreRowWorld", go =>
			{
				var row = go.AddComponent<ScoreRowWorld>();
				Row(go.transform, out row.playerPosition, out row.playerName, out row.playerScore, out row.playerHighlight);
			}));
			Set("scoresFacebookRow", EngineHost.Prefab("ScoreRowFacebook", go =>
			{
				var row = go.AddComponent<ScoreRowFacebook>();
				row.playerTexture = Add<UITexture>("RowPicture", go.transform);
				Row(go.transform, out row.playerPosition, out row.playerName, out row.playerScore, out row.playerHighlight);
			}));
			Set("worldScoresDividerPrefab", EngineHost.Prefab("ScoresDivider", go => go.AddComponent<ScoresDivider>().label = Label("DividerText", go.transform)));
		}

		static UIScrollView View(Transform parent, out UIGrid grid)
		{
			var view = Add<UIScrollView>("ScrollView", parent);
			view.movement = UIScrollView.Movement.Vertical;
			view.gameObject.AddComponent<UIPanel>().baseClipRegion = new Vector4(0, -120, 500, 300);
			grid = Add<UIGrid>("Grid", view.transform);
			grid.arrangement = UIGrid.Arrangement.Vertical;
			grid.cellHeight = 60;
			return view;
		}

		static void Row(Transform row, out UILabel rank, out UILabel name, out UILabel score, out GameObject you)
		{
			rank = Label("RowRank", row);
			name = Label("RowName", row);
			score = Label("RowScore", row);
			you = Label("RowYou", row, "<- you").gameObject;
		}

		/// <summary>The settings window's Facebook test buttons.</summary>
		public static void DebugButtons(LevelMapGUI gui)
		{
			foreach (var (name, method) in new[] { ("FbMeAndFriendsButton", "fbCallMeAndFriendsOneCall"), ("FbFriendsButton", "fbCallFriends"), ("FbIdAndNameButton", "fbFriendIDAndName"), ("FbPermissionsButton", "fbTestPermissions") })
				Button(name, gui.settingsWindow.transform, gui, method);
		}

		/// <summary>A map level's slots for friends' pictures: a hidden renderer each, whose first child shows with the picture.</summary>
		public static void FriendSlots(string level, Transform parent)
		{
			var holder = Obj("FBFriendsHolder", parent);
			for (int i = 1; i <= 3; i++)
			{
				var slot = Add<SpriteRenderer>(level + "Friend" + i, holder.transform);
				slot.enabled = false;
				Label(level + "Friend" + i + "Picture", slot.transform, "friend's picture", false);
			}
		}
	}
}
