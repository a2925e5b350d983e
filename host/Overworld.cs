using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Hosting;
using static Host.Build;

namespace Host
{
	/// <summary>
	/// "Overworld": the world map of the current package (its own UI root and main camera, which
	/// MapBoardInput casts touches through), the top bar (lives, coins, store, menu, Facebook,
	/// event button), the level panel and leaderboard, and Get More Lives under the GUI camera.
	/// Also what `show`, `click` and `drag` need on the map (Show, Click, Drag).
	/// </summary>
	public static class Overworld
	{
		public static void Register()
		{
			Engine.RegisterScene("Overworld", Scene);
			MapPages.Register();
		}

		static void Scene()
		{
			GameObject popups, screen;
			GuiRoot(out popups, out screen);
			Scenes.Audio();

			PopupMenu popupMenu = Go("PopupMenu", screen).AddComponent<PopupMenu>();
			popupMenu.getMoreLivesPopup = GetMoreLivesPanel(popups);
			Map();

			LifeCounter lives = Go("LifeCounter", screen).AddComponent<LifeCounter>();
			lives.popupMenu = popupMenu;
			lives.livesLabel = Label("Lives", lives.gameObject);
			lives.timerLabel = Label("LifeTimer", lives.gameObject);
			lives.quantityPulseSprite = Go("LifePulse", lives.gameObject).AddComponent<UISprite>();
			Popups.CoinBalance(screen, null, "OnBuyClick");
			Go("Store", screen).AddComponent<StoreButton>();
			MapMenu(screen);

			FacebookDisplay requests = Go("Requests", screen).AddComponent<FacebookDisplay>();
			requests.popupMenu = popupMenu;
			requests.quantityLabel = Label("RequestCount", Go("Badge", requests.gameObject));
			FacebookRefresher refresher = Go("Refresh", screen).AddComponent<FacebookRefresher>();
			refresher.background = Go("RefreshBackground", refresher.gameObject);
			refresher.spinner = Go("Spinner", refresher.gameObject);
			refresher.tween = Tween<TweenSpin>(refresher.spinner, 1f, null, null);
			refresher.tween.style = UITweener.Style.Loop;
			refresher.tween.spinRate = new Vector3(0f, 0f, -360f);

			GameObject eventButton = Button("EventButton", screen, null, "ClickedButton");
			eventButton.AddComponent<SpriteRenderer>();
			eventButton.AddComponent<BoxCollider>();
			eventButton.AddComponent<EventButtonController>();
			eventButton.transform.localPosition = new Vector3(260f, 420f, 0f);

			LocationPanel(screen, popups, popupMenu);
			Leaderboard(screen);
		}

		/// <summary>UI Root (Map) &gt; MapCamera &gt; MapBoardInput &gt; [BoardCollider, WorldMap &gt; PlayerMarker]; WorldMap adds the pages.</summary>
		static void Map()
		{
			GameObject root = Go("UI Root (Map)");
			root.layer = LayerMask.NameToLayer("Map");
			root.AddComponent<UIRoot>().manualHeight = 960;
			GameObject cam = Go("MapCamera", root);
			cam.tag = "MainCamera";
			cam.AddComponent<Camera>().orthographicSize = 480f;

			GameObject input = Go("MapBoardInput", cam);
			MapBoardInput board = input.AddComponent<MapBoardInput>();
			// The board spans the master map's pages; the limits keep the map within its pages
			// and half a page past either edge (where WorldMap.HardEdge stops a drag).
			float width = MapPages.MasterPages * MapPage.MAP_WIDTH;
			GameObject boardCollider = Go("BoardCollider", input);
			boardCollider.transform.localScale = new Vector3(width, MapPage.MAP_HEIGHT, 1f);
			board.boardCollider = boardCollider.AddComponent<BoxCollider>();
			board.leftLimit = MapPage.MAP_WIDTH - width / 2f;
			board.rightLimit = MapPage.MAP_WIDTH / 2f;

			GameObject mapObject = Go("WorldMap", input);
			WorldMap map = mapObject.AddComponent<WorldMap>();
			map.rootMapTween = Tween<TweenPosition>(mapObject, 2f, mapObject, "OnShifted");
			board.worldMap = map;

			GameObject markerObject = Go("PlayerMarker", mapObject);
			PlayerMarker marker = markerObject.AddComponent<PlayerMarker>();
			marker.defaultPicture = Go("DefaultPicture", markerObject);
			marker.facebookTexture = Go("FacebookPicture", markerObject, false).AddComponent<UITexture>();
			Tween<TweenPosition>(markerObject, 2f, null, null);
			Button("Avatar", markerObject, markerObject, "PlayerAvatarClicked");
			map.playerMarker = markerObject;
		}

		/// <summary>The lives panel (refill with coins, ask friends, notifications), of the map and of the level's results.</summary>
		public static GetMoreLives GetMoreLivesPanel(GameObject popups, string name = "GetMoreLives")
		{
			GameObject go = Go(name, popups, false);
			go.AddComponent<OverlayPopupPanel>();
			GetMoreLives panel = go.AddComponent<GetMoreLives>();
			panel.titleLabel = Label("LivesTitle", go);
			GameObject timer = Go("NextLife", go);
			Label("NextLifeText", timer, "Next life in");
			panel.timerLabel = Label("NextLifeTimer", timer);
			panel.timerObjects = new[] { timer };
			panel.askFriendsButton = Button("AskForLives", go, go, "AskFriendsClicked");
			panel.getMoreLivesButton = Button("RefillLives", go, go, "GetMoreLivesClicked");
			panel.coinLabel = Label("RefillCost", panel.getMoreLivesButton);
			panel.coinBalance = Popups.CoinBalance(go, null, "OnBuyClick");
			panel.notificationToggleSprite = Button("Notifications", go, go, "NotificationClicked").AddComponent<UISprite>();
			Button("CloseLives", go, go, "Dismiss");
			return panel;
		}

		static void MapMenu(GameObject screen)
		{
			MapMenu menu = Menu(screen, null);
			Button("Exit", menu.dropMenu, menu.gameObject, "ExitToMainMenu");
			menu.helpPanel = TitleScene.HelpPanel(screen);
		}

		/// <summary>The drop menu of the map and the level: sound, music and help (sent to helpTarget, or the menu).</summary>
		public static MapMenu Menu(GameObject parent, GameObject helpTarget)
		{
			GameObject go = Go("MapMenu", parent);
			MapMenu menu = go.AddComponent<MapMenu>();
			Button("Menu", go, go, "ToggleDropMenu");
			menu.overlay = Button("CloseMenu", go, go, "ToggleDropMenu", false);
			menu.dropMenu = Go("DropMenu", go, false);
			Button("Sound", menu.dropMenu, go, "MuteSound");
			menu.soundCheckmark = Label("SoundOff", menu.dropMenu, "sound off").gameObject;
			Button("Music", menu.dropMenu, go, "MuteMusic");
			menu.musicCheckmark = Label("MusicOff", menu.dropMenu, "music off").gameObject;
			Button("Help", menu.dropMenu, helpTarget ?? go, "ToggleHelp");
			return menu;
		}

		/// <summary>"LocationPanel" (found by name, so always active) and its panel, shown over the map.</summary>
		static void LocationPanel(GameObject screen, GameObject popups, PopupMenu popupMenu)
		{
			GameObject go = Go("LocationPanel", screen);
			MapLocationInfo info = go.AddComponent<MapLocationInfo>();
			info.popupMenu = popupMenu;
			GameObject panel = Go("LevelPanel", popups, false);
			panel.AddComponent<OverlayPopupPanel>();
			info.panel = panel;
			info.levelLabel = Label("LevelTitle", panel);
			info.star1 = Label("Star1", panel, "*").gameObject;
			info.star2 = Label("Star2", panel, "*").gameObject;
			info.star3 = Label("Star3", panel, "*").gameObject;
			info.starTarget = Go("StarTarget", panel);
			info.starTargetValue = Label("TargetScore", info.starTarget);
			info.facebookTarget = Go("FriendTarget", panel);
			info.facebookTargetValue = Label("FriendScore", info.facebookTarget);
			info.facebookTargetAvatar = Go("FriendAvatar", info.facebookTarget).AddComponent<UITexture>();
			info.powerUpTitle = Label("PowerUpsTitle", panel, "POWER-UPS").gameObject;
			info.powerUpObject1 = Go("Sniper", panel);
			info.powerUpQty1 = Label("SniperCount", info.powerUpObject1);
			info.powerUpAdd1 = Button("BuySniper", info.powerUpObject1, go, "PowerUpClicked1");
			info.powerUpObject2 = Go("Grenade", panel);
			info.powerUpQty2 = Label("GrenadeCount", info.powerUpObject2);
			info.powerUpAdd2 = Button("BuyGrenade", info.powerUpObject2, go, "PowerUpClicked2");
			info.powerUpObject3 = Go("Bodyguard", panel);
			info.powerUpQty3 = Label("BodyguardCount", info.powerUpObject3);
			info.powerUpAdd3 = Button("BuyBodyguard", info.powerUpObject3, go, "PowerUpClicked3");
			Button("PlayLevel", panel, go, "PlayLevel");
			Button("CloseLevel", panel, go, "DismissPanel");
		}

		/// <summary>The friends' leaderboard, waiting below the screen (y -685) until the level panel (or the level's results) slides it up.</summary>
		public static void Leaderboard(GameObject screen)
		{
			GameObject go = Go("LeaderboardPanel", screen, false);
			LeaderboardPanel panel = go.AddComponent<LeaderboardPanel>();
			GameObject scroll = Go("LeaderboardScroll", go);
			scroll.AddComponent<UIPanel>();
			panel.dragPanel = scroll.AddComponent<UIDraggablePanel>();
			panel.gridRoot = Go("LeaderboardGrid", scroll).AddComponent<UIGrid>();
			panel.gridRoot.cellWidth = 120f;
			Button("Me", go, go, "OnClickMe");
			Button("NumberOne", go, go, "OnClickNumberOne");

			GameObject cell = Engine.CreatePrefab("LeaderboardCell");
			LeaderboardCell leaderboardCell = cell.AddComponent<LeaderboardCell>();
			leaderboardCell.rankLabel = Label("Rank", cell);
			leaderboardCell.nameLabel = Label("Name", cell);
			leaderboardCell.scoreLabel = Label("Score", cell);
			leaderboardCell.avatarTexture = Go("Avatar", cell).AddComponent<UITexture>();
			leaderboardCell.giftButton = Button("Gift", cell, cell, "OnClickGift").AddComponent<UISprite>();
			panel.cellPrefab = cell;
			go.transform.localPosition = new Vector3(0f, -685f, 0f);
		}

		/// <summary>
		/// The map for `show`: the map's scroll, each node's state and stars, the marker's level, the
		/// avatar, the event button, the leaderboard's gift buttons, the friends shown on the gate and
		/// the lives popup's bell.
		/// </summary>
		public static string Show()
		{
			WorldMap map = Object.FindObjectOfType<WorldMap>();
			if (map == null)
			{
				return "";
			}
			StringBuilder sb = new StringBuilder();
			sb.Append("map x: ").Append(Mathf.RoundToInt(map.transform.localPosition.x)).Append('\n');
			List<string> nodes = new List<string>();
			MapNode markerNode = null;
			Vector3 marker = map.playerMarker.transform.position;
			List<MapNode> all = new List<MapNode>(map.GetComponentsInChildren<MapNode>(true));
			all.Sort((a, b) => a.levelID.CompareTo(b.levelID));
			foreach (MapNode node in all)
			{
				string text = (node is EndNode ? "end" : node.levelID.ToString()) + " " + node.State.ToString().ToLower();
				LevelNode level = node as LevelNode;
				if (level != null && level.star1 != null)
				{
					text += new string('*', (level.star1.activeSelf ? 1 : 0) + (level.star2.activeSelf ? 1 : 0) + (level.star3.activeSelf ? 1 : 0));
				}
				nodes.Add(text);
				if (markerNode == null || Distance(node, marker) < Distance(markerNode, marker))
				{
					markerNode = node;
				}
			}
			sb.Append("nodes: ").Append(string.Join(", ", nodes)).Append('\n');
			if (markerNode != null)
			{
				sb.Append("marker: ").Append(markerNode is EndNode ? "end" : "level " + markerNode.levelID);
				sb.Append(map.playerMarker.GetComponent<TweenPosition>().enabled ? " (moving)" : "").Append('\n');
			}
			PlayerMarker avatar = map.playerMarker.GetComponent<PlayerMarker>();
			if (avatar.facebookTexture.gameObject.activeSelf)
			{
				sb.Append("avatar: Facebook picture\n");
			}
			EventButtonController eventButton = Object.FindObjectOfType<EventButtonController>();
			if (eventButton != null && eventButton.GetComponent<SpriteRenderer>().enabled)
			{
				sb.Append("event button: ").Append(eventButton.GetComponent<SpriteRenderer>().sprite.name).Append('\n');
			}
			LeaderboardPanel leaderboard = Object.FindObjectOfType<LeaderboardPanel>();
			foreach (LeaderboardCell cell in leaderboard != null ? leaderboard.GetComponentsInChildren<LeaderboardCell>() : new LeaderboardCell[0])
			{
				if (cell.giftButton.gameObject.activeInHierarchy)
				{
					sb.Append("gift to ").Append(cell.nameLabel.text).Append(": ").Append(cell.giftButton.spriteName == "icon_checkmark" ? "sent" : "ready").Append('\n');
				}
			}
			LevelGatePopup gate = Object.FindObjectOfType<LevelGatePopup>();
			if (gate != null)
			{
				int helpers = 0;
				foreach (UITexture helper in gate.facebookAvatars)
				{
					helpers += helper.gameObject.activeSelf ? 1 : 0;
				}
				sb.Append("gate helpers: ").Append(helpers).Append('\n');
			}
			GameObject bell = GameObject.Find("Notifications");
			if (bell != null && bell.GetComponent<UISprite>() != null)
			{
				sb.Append("notifications: ").Append(bell.GetComponent<UISprite>().spriteName == "icon_bell" ? "on" : "off").Append('\n');
			}
			return sb.ToString();
		}

		static float Distance(MapNode node, Vector3 position)
		{
			Vector3 d = node.transform.position - position;
			return d.x * d.x + d.y * d.y;
		}

		/// <summary>
		/// `click` for what has no button of its own name: a map node by its name ("Level 3",
		/// "End"), a tap on its node button; and "NAME#N", the Nth active button of that name (the
		/// cells of a list share their buttons' names). Null when there is no such thing.
		/// </summary>
		public static string Click(string name)
		{
			GameObject button = null;
			int hash = name.LastIndexOf('#');
			int n;
			if (hash > 0 && int.TryParse(name.Substring(hash + 1), out n))
			{
				foreach (GameObject go in Session.ActiveObjects())
				{
					if (go.name == name.Substring(0, hash) && go.GetComponent<UIButtonMessage>() != null && --n == 0)
					{
						button = go;
					}
				}
			}
			else
			{
				WorldMap map = Object.FindObjectOfType<WorldMap>();
				foreach (MapNode node in map != null ? map.GetComponentsInChildren<MapNode>() : new MapNode[0])
				{
					if (node.name == name)
					{
						button = node.animator.gameObject;
					}
				}
			}
			if (button == null)
			{
				return null;
			}
			button.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
			Engine.Step();
			return "";
		}

		/// <summary>`drag DX`: a finger down mid-screen, moved DX pixels across in steps of 40 a frame, then up.</summary>
		public static string Drag(float dx)
		{
			MapBoardInput input = MapBoardInput.TouchPanel;
			if (input == null)
			{
				return "no map\n";
			}
			Vector2 at = new Vector2(Screen.width / 2f, Screen.height / 2f);
			FingerGestures.Finger finger = FingerGesturesInput.FingerDown(at, "OnFingerDown", input.gameObject);
			Engine.Step();
			int steps = Mathf.Max(1, Mathf.CeilToInt(Mathf.Abs(dx) / 40f));
			for (int i = 1; i <= steps; i++)
			{
				FingerGesturesInput.FingerMove(finger, at + new Vector2(dx * i / steps, 0f), "OnFingerMove", input.gameObject);
				Engine.Step();
			}
			FingerGesturesInput.FingerUp(finger, "OnFingerUp", input.gameObject);
			Engine.Step();
			return "";
		}
	}
}
