using UnityEngine;
using UnityEngine.Hosting;
using static Host.Build;

namespace Host
{
	/// <summary>
	/// "LevelScene": the objectives with their cells, panels and power-ups, the GameModule with its board spawn,
	/// the board's layers; and the prefabs a level loads (input, camera, slots, tiles, effects, game data, puzzles).
	/// </summary>
	public static class LevelScene
	{
		public static void Register()
		{
			Engine.RegisterScene("LevelScene", Build);
			GameObject input = Engine.CreatePrefab("M3Input");
			input.AddComponent<M3Input>();
			input.AddComponent<ScreenRaycaster>();
			Prefab("M3Input", input);
			GameObject camera = Engine.CreatePrefab("M3Camera");
			camera.AddComponent<Camera>().orthographicSize = Engine.ScreenHeight / 2f;
			camera.AddComponent<M3Camera>();
			Prefab("M3Camera", camera);
			GameObject slot = Engine.CreatePrefab("M3Slot");
			slot.AddComponent<SpriteRenderer>();
			slot.AddComponent<M3Slot>();
			Prefab("M3Slot", slot);
			Prefab("M3BoardAnimation", BoardAnimationPrefab());
			Prefab("BackTile", BackTilePrefab());
			GameObject attach = Engine.CreatePrefab("AttachTile");
			attach.AddComponent<SpriteRenderer>();
			attach.AddComponent<AttachTile>();
			Prefab("AttachTile", attach);
			GameObject bar = Engine.CreatePrefab("BossHealthBar");
			BossHealthBar health = bar.AddComponent<BossHealthBar>();
			health.outlineSprite = Go("Outline", bar).AddComponent<UISprite>();
			health.backgroundSprite = Go("Background", bar).AddComponent<UISprite>();
			health.foregroundSprite = Go("Health", bar).AddComponent<UISprite>();
			Prefab("BossHealthBar", bar);
			GameObject blackout = Engine.CreatePrefab("BlackoutTile");
			blackout.AddComponent<SpriteRenderer>();
			blackout.AddComponent<TutorialTile>();
			Prefab("BlackoutTile", blackout);
			GameObject doodad = Engine.CreatePrefab("TutorialDoodad");
			GameObject arrow = Go("Arrow", doodad);
			arrow.AddComponent<SpriteRenderer>();
			doodad.AddComponent<TutorialDoodad>().tweenPosition = Tween<TweenPosition>(arrow, 0.5f, null, null);
			doodad.GetComponent<TutorialDoodad>().tweenPosition.style = UITweener.Style.PingPong;
			doodad.GetComponent<TutorialDoodad>().tweenPosition.enabled = true;
			Prefab("TutorialPieces/TutorialDoodad", doodad);
			GameObject effect = Engine.CreatePrefab("M3SlotEffect");
			effect.AddComponent<ParticleSystem>();
			effect.AddComponent<Renderer>();
			effect.AddComponent<M3SlotEffect>();
			Prefab("M3SlotEffect", effect);
			Prefab("M3GameData", Engine.CreatePrefab("M3GameData").AddComponent<M3GameData>().gameObject);
			GameObject sprites = Engine.CreatePrefab("M3SpriteData");
			sprites.AddComponent<M3SpriteData>().spriteAnimator = M3Slot.GetAnimationController("SlotAnimations");
			Prefab("M3SpriteData", sprites);
			GameObject text = Engine.CreatePrefab("ObjectiveTextIndicator");
			Label("Text", text);
			Prefab("UI/GameUI/ObjectiveTextIndicator", text);
			Puzzles.Register();
		}

		static GameObject BoardAnimationPrefab()
		{
			GameObject go = Engine.CreatePrefab("M3BoardAnimation");
			BoardAnimation animation = go.AddComponent<BoardAnimation>();
			GameObject effect = Go("Effect", go);
			animation.sprite = effect.AddComponent<SpriteRenderer>();
			animation.animator = effect.AddComponent<Animator>();
			animation.aeAnimator = effect.AddComponent<AEAnimator>();
			return go;
		}

		static GameObject BackTilePrefab()
		{
			GameObject go = Engine.CreatePrefab("BackTile");
			BackTile tile = go.AddComponent<BackTile>();
			foreach (string part in new[] { "lineTop", "lineBottom", "lineLeft", "lineRight", "cornerTopLeft", "cornerTopRight", "cornerBottomLeft", "cornerBottomRight" })
			{
				Puzzles.Set(tile, part, Go(part, go).AddComponent<SpriteRenderer>());
			}
			return go;
		}

		public static void Build()
		{
			GameObject popups, screen;
			GuiRoot(out popups, out screen);
			Scenes.Audio();
			UITexture background = Go("Background Display", screen).AddComponent<UITexture>();
			// The objectives come first: ObjectiveController.Start sets Main before GameModule.Start loads the level.
			ObjectiveController objectives = Objectives(screen, popups);
			GameObject module = Go("GameModule");
			GameModule game = module.AddComponent<GameModule>();
			game.objectives = objectives.gameObject;
			game.boardSpawn = Go("BoardSpawn", module);
			game.underLayer = Go("UnderLayer", module).AddComponent<BoardSublayer>();
			game.backgroundArt = background;
			Go("BoardAnimations", module).AddComponent<BoardAnimationController>();

			GameObject indicators = Go("BoardIndicatorLayer");
			Go("Camera", indicators).AddComponent<Camera>().orthographicSize = Engine.ScreenHeight / 2f;
			BoardIndicatorLayer layer = indicators.AddComponent<BoardIndicatorLayer>();
			layer.textIndicatorPrefab = Engine.CreatePrefab("ScoreText");
			layer.textIndicatorPrefab.AddComponent<UILabel>();
			layer.spriteIndicatorPrefab = Engine.CreatePrefab("Indicator");
			layer.spriteIndicatorPrefab.AddComponent<SpriteRenderer>();
			layer.grenadeSprite = Resources.Load<Sprite>("Art/pu_grenade");
			layer.bodyguardSprite = Resources.Load<Sprite>("Art/pu_asurvivor");
		}

		static ObjectiveController Objectives(GameObject screen, GameObject popups)
		{
			GameObject go = Go("Objectives", screen);
			ObjectiveController oc = go.AddComponent<ObjectiveController>();
			oc.levelTitle = Label("LevelTitle", go);
			oc.limitTitle = Label("LimitTitle", go);
			oc.limitLabel = Label("Limit", go);
			oc.scoreLabel = Label("Score", go, "0");
			oc.progressBar = Go("ProgressBar", go).AddComponent<UISprite>();
			GameObject[] anchors = new GameObject[3];
			SpriteAnimator[] shines = new SpriteAnimator[3];
			for (int i = 0; i < 3; i++)
			{
				anchors[i] = Go("StarAnchor" + (i + 1), oc.progressBar.gameObject);
				anchors[i].AddComponent<UIAnchor>();
				anchors[i].AddComponent<Animator>();
				shines[i] = Shine(anchors[i]);
			}
			oc.star1_anchor = anchors[0];
			oc.star2_anchor = anchors[1];
			oc.star3_anchor = anchors[2];
			oc.starShine1 = shines[0];
			oc.starShine2 = shines[1];
			oc.starShine3 = shines[2];
			oc.objectiveCells = new Objective[3];
			for (int i = 0; i < 3; i++)
			{
				oc.objectiveCells[i] = Cell(go, "Objective" + (i + 1));
			}

			// The sticker that slides in with the level's objective.
			GameObject crisis = Go("CrisisPanel", go, false);
			CrisisPanel sticker = crisis.AddComponent<CrisisPanel>();
			sticker.titleLabel = Label("StickerTitle", crisis);
			sticker.sticker = Go("Sticker", crisis).AddComponent<UITexture>();
			sticker.slideOut = Tween<TweenPosition>(crisis, 0.5f, crisis, "OnSlideOut");
			sticker.slideReturn = Tween<TweenPosition>(crisis, 0.5f, crisis, "OnSlideReturn");
			Button("StickerOk", crisis, crisis, "Dismiss");
			oc.crisisPanel = sticker;

			// The board's power-ups: each button is its own container, with the buy mark or the count owned.
			string[] names = { "SniperShot", "Grenade", "Bodyguard" };
			string[] clicks = { "HammerClicked", "GrenadeClicked", "BodyguardClicked" };
			GameObject[] buttons = new GameObject[3], buy = new GameObject[3], owned = new GameObject[3];
			UILabel[] counts = new UILabel[3];
			for (int i = 0; i < 3; i++)
			{
				buttons[i] = Button(names[i], go, go, clicks[i]);
				buttons[i].AddComponent<UISprite>();
				buttons[i].AddComponent<UISpriteAnimation>().enabled = false;
				buy[i] = Go(names[i] + "Buy", buttons[i]);
				owned[i] = Go(names[i] + "Owned", buttons[i]);
				counts[i] = Label(names[i] + "Count", owned[i]);
			}
			oc.powerUpObject1 = oc.powerUpContainer1 = buttons[0];
			oc.powerUpObject2 = oc.powerUpContainer2 = buttons[1];
			oc.powerUpObject3 = oc.powerUpContainer3 = buttons[2];
			oc.powerUpBuy1 = buy[0];
			oc.powerUpBuy2 = buy[1];
			oc.powerUpBuy3 = buy[2];
			oc.powerUpOwned1 = owned[0];
			oc.powerUpOwned2 = owned[1];
			oc.powerUpOwned3 = owned[2];
			oc.powerUpQty1 = counts[0];
			oc.powerUpQty2 = counts[1];
			oc.powerUpQty3 = counts[2];
			oc.hammerTutorialText = Label("SniperHint", go, "Tap a tile to shoot it.").gameObject;
			oc.bodyguardTutorialText = Label("BodyguardHint", go, "Tap a tile to place the bodyguard.").gameObject;
			oc.blackoutOverlay = Button("CancelPowerUp", go, go, "BlackoutClicked", false);
			oc.topBlackoutOverlay = Go("TopBlackout", go, false);
			oc.bottomBlackoutOverlay = Go("BottomBlackout", go, false);
			oc.hammerTutorialText.SetActive(false);
			oc.bodyguardTutorialText.SetActive(false);

			// The tutorial: the story overlay, the guy who speaks, the power-up lessons.
			oc.storyOverlay = Button("StoryNext", go, go, "OnStoryOverlayClick", false);
			oc.tutorialGuy = Button("TutorialGuy", go, go, "DismissGuy", false);
			oc.tutorialAvatar = Go("Avatar", oc.tutorialGuy).AddComponent<Animator>();
			oc.speechBubble = Go("SpeechBubble", oc.tutorialGuy).AddComponent<UISprite>();
			oc.speechLabel = Label("Speech", oc.speechBubble.gameObject);
			oc.hammerTutorial = Label("SniperLesson", go, "Tap the sniper shot!").gameObject;
			oc.grenadeTutorial = Label("GrenadeLesson", go, "Tap the grenade!").gameObject;
			oc.protectorTutorial = Label("BodyguardLesson", go, "Tap the bodyguard!").gameObject;
			oc.hammerTutorial.SetActive(false);
			oc.grenadeTutorial.SetActive(false);
			oc.protectorTutorial.SetActive(false);

			// Banners: a survivor lost, no moves left (the board reshuffles).
			GameObject banner = Go("FailBanner", go);
			Tween<TweenPosition>(banner, 0.5f, null, null).to = new Vector3(0f, 200f, 0f);
			oc.failBanner = banner;
			oc.noMovesPopup = Label("NoMoves", go, "No more moves! Shuffling...").gameObject;
			oc.noMovesPopup.SetActive(false);

			// Zombie madness: the sign slides out and back, then the bonus cascade starts.
			GameObject madness = Go("ZombieMadness", go);
			ZombieMadness zombieMadness = madness.AddComponent<ZombieMadness>();
			GameObject sign = Go("MadnessSign", madness);
			zombieMadness.animator = sign.AddComponent<Animator>();
			zombieMadness.slideOut = Tween<TweenPosition>(sign, 1f, madness, "OnSlideOut");
			zombieMadness.slideReturn = Tween<TweenPosition>(sign, 1f, madness, "OnSlideReturn");
			oc.zombieMadness = zombieMadness;

			// The combo word: shown while its tweens run (the animator holds the word two seconds).
			GameObject combo = Go("ComboWords", go);
			ComboWords words = combo.AddComponent<ComboWords>();
			GameObject word = Go("ComboWord", combo, false);
			word.AddComponent<SpriteRenderer>();
			words.spriteAnimator = word.AddComponent<Animator>();
			words.spriteAnimator.speed = 0.25f;
			words.tweenScale = Tween<TweenScale>(word, 2f, null, null);
			words.tweenPosition = Tween<TweenPosition>(word, 2f, null, null);
			words.tweenAlpha = Tween<TweenSpriteAlpha>(word, 2f, combo, "OnFinish");
			oc.comboWords = words;

			oc.mapMenu = Overworld.Menu(go, oc.gameObject);
			Button("QuitLevel", oc.mapMenu.dropMenu, oc.gameObject, "ToggleOptions");
			oc.helpPanel = oc.mapMenu.helpPanel = TitleScene.HelpPanel(popups);
			oc.optionsPanel = Go("OptionsPanel", popups, false);
			oc.optionsPanel.AddComponent<OptionsPanel>();
			Label("QuitMessage", oc.optionsPanel, "Quit this level? It counts as a loss.");
			Button("QuitConfirm", oc.optionsPanel, oc.optionsPanel, "QuitConfirm");
			Button("KeepPlaying", oc.optionsPanel, go, "ToggleOptions");
			oc.preResultsPanel = PreResults(popups);
			oc.resultsPanel = Results(popups, oc);
			Overworld.Leaderboard(screen);
			return oc;
		}

		/// <summary>The star sheen: a sprite animator that plays its one frame once.</summary>
		static SpriteAnimator Shine(GameObject parent)
		{
			GameObject go = Go("Shine", parent);
			go.AddComponent<SpriteRenderer>();
			SpriteAnimator shine = go.AddComponent<SpriteAnimator>();
			Puzzles.Set(shine, "frames", new[] { Resources.Load<Sprite>("Art/star_shine") });
			Puzzles.Set(shine, "playOnAwake", false);
			Puzzles.Set(shine, "loop", false);
			return shine;
		}

		/// <summary>An objective cell: its icon (sprite, animator, after-effects animator) and its label.</summary>
		static Objective Cell(GameObject parent, string name)
		{
			GameObject go = Go(name + "Cell", parent, false);
			Objective cell = go.AddComponent<Objective>();
			cell.sprite = go.AddComponent<SpriteRenderer>();
			cell.animator = go.AddComponent<Animator>();
			cell.aeAnimator = go.AddComponent<AEAnimator>();
			cell.label = Label(name, go);
			return cell;
		}

		/// <summary>Out of moves, time or against fire: continue with coins, free after a video, or end.</summary>
		static PreResultsPanel PreResults(GameObject popups)
		{
			GameObject go = Go("PreResultsPanel", popups, false);
			PreResultsPanel panel = go.AddComponent<PreResultsPanel>();
			go.AddComponent<OverlayPopupPanel>();
			panel.titleLabel = Label("PreResultsTitle", go);
			GameObject free = Button("FreeMoves", go, go, "FreeMoves");
			panel.freeMovesButton = free.AddComponent<UIButton>();
			panel.freeMovesLabel = Label("FreeMovesText", free);
			GameObject buyMoves = Button("BuyMoves", go, go, "PlayOn");
			panel.buyMovesLabel = Label("BuyMovesText", buyMoves);
			panel.buyCostLabel = Label("BuyMovesCost", buyMoves);
			Button("EndGame", go, go, "EndGame");
			Popups.CoinBalance(go, null, "OnBuyClick");
			return panel;
		}

		/// <summary>The results: won or failed, score and stars, the unmet objective, the loot, retry, map, share, rate.</summary>
		static GameObject Results(GameObject popups, ObjectiveController oc)
		{
			GameObject go = Go("ResultsPanel", popups, false);
			ResultsPanel results = go.AddComponent<ResultsPanel>();
			go.AddComponent<OverlayPopupPanel>();
			results.successObject = Go("Success", go, false);
			Label("SuccessTitle", results.successObject, "LEVEL COMPLETE!");
			Button("Continue", results.successObject, go, "ReturnToMapSuccess");
			results.failObject = Go("Failed", go, false);
			Label("FailedTitle", results.failObject, "LEVEL FAILED");
			Button("Map", results.failObject, go, "ReturnToMap");
			results.levelLabel = Label("ResultLevel", go);
			results.scoreLabel = Label("FinalScore", go);
			results.needLabel = Label("Need", go);
			GameObject[] stars = new GameObject[3];
			for (int i = 0; i < 3; i++)
			{
				stars[i] = Label("Star" + (i + 1), go, "*").gameObject;
				stars[i].AddComponent<Animator>();
				stars[i].SetActive(false);
			}
			results.star1 = stars[0];
			results.star2 = stars[1];
			results.star3 = stars[2];
			results.objectiveCell = Cell(go, "Unmet");
			results.objectiveCell.gameObject.SetActive(true);
			Button("Retry", go, go, "Retry");
			results.rateButton = Button("Rate", go, go, "Rate");
			results.shareButton = Button("Share", go, go, "Share");
			results.lootLabel = Label("LootMessage", go);
			results.noLivesPopup = Overworld.GetMoreLivesPanel(go, "NoLivesPopup").gameObject;
			Popups.CoinBalance(go, null, "OnBuyClick");

			GameObject lootGo = Go("LootPanel", go);
			LootPanel loot = lootGo.AddComponent<LootPanel>();
			loot.animator = Go("LootCrate", lootGo, false).AddComponent<Animator>();
			loot.itemSprite = Go("LootItem", lootGo, false).AddComponent<UISprite>();
			loot.lootCoinPrefab = Engine.CreatePrefab("LootCoin");
			loot.lootCoinPrefab.AddComponent<UISprite>();
			loot.lootCoinPrefab.AddComponent<LootCoinAnimation>().endRadius = 50f;
			loot.iconSprites = new[] { PowerUps.SPRITE_HAMMER, PowerUps.SPRITE_GRENADE, PowerUps.SPRITE_REINFORCE };
			loot.lootAvailableLabel = Label("LootAvailable", lootGo, "Earn three stars for a reward!");
			loot.lootAvailableLabel.gameObject.SetActive(false);
			loot.powerUpAnimationBackground = Go("RewardButton", lootGo).AddComponent<UISpriteAnimation>();
			loot.powerUpAnimationBackground.gameObject.AddComponent<UISprite>();
			loot.powerUpAnimationBubble = Go("RewardBubble", lootGo).AddComponent<UISprite>();
			loot.powerUpAnimationCount = Label("RewardCount", lootGo);
			results.lootPanel = oc.lootPanel = loot;
			return go;
		}
	}
}
