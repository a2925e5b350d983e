using UnityEngine;
using UnityEngine.Hosting;
using static Host.Build;

namespace Host
{
	/// <summary>The popup prefabs under "UI/...".</summary>
	public static class Popups
	{
		public static void Register()
		{
			Prefab("UI/GenericPopup", GenericPopupPrefab());
			Prefab("UI/LevelGate", LevelGatePrefab());
			Prefab("UI/BuyCoinsPopup", BuyCoinsPrefab());
			Prefab("UI/BuyPowerupsPopup", BuyPowerUpPrefab());
			Prefab("UI/To Be Continued", ToBeContinuedPrefab());
			Prefab("UI/FacebookRequestsPopup", RequestsPrefab());
			Prefab("UI/LoadingOverlay", LoadingOverlayPrefab());
		}

		static GameObject GenericPopupPrefab()
		{
			GameObject go = Engine.CreatePrefab("GenericPopup");
			GenericPopup popup = go.AddComponent<GenericPopup>();
			popup.titleLabel = Label("Title", go);
			popup.messageLabel = Label("Message", go);
			popup.confirmButton = Button("Confirm", go, go, "OnConfirmClick");
			popup.cancelButton = Button("Cancel", go, go, "OnCancelClick");
			popup.closeButton = Button("Close", go, go, "OnCloseClick");
			popup.coinBalance = CoinBalance(go, go, "OnBuyClick");
			return go;
		}

		/// <summary>The star gate: stars against those required, the coin price, three friends' avatars.</summary>
		static GameObject LevelGatePrefab()
		{
			GameObject go = Engine.CreatePrefab("LevelGate");
			LevelGatePopup popup = go.AddComponent<LevelGatePopup>();
			Label("GateTitle", go, "GATE LOCKED");
			popup.starProgress = Label("GateStars", go);
			popup.coinCost = Label("GateCost", go);
			popup.facebookAvatars = new UITexture[3];
			for (int i = 0; i < 3; i++)
			{
				popup.facebookAvatars[i] = Go("Helper " + (i + 1), go).AddComponent<UITexture>();
			}
			Button("AskGateHelp", go, go, "FacebookClicked");
			Button("UnlockGate", go, go, "PurchaseClicked");
			Button("CloseGate", go, go, "DismissPanel");
			return go;
		}

		/// <summary>The coin store: a button for each coin pack with its coins, price and bonus.</summary>
		static GameObject BuyCoinsPrefab()
		{
			GameObject go = Engine.CreatePrefab("BuyCoinsPopup");
			BuyCoinsPopup popup = go.AddComponent<BuyCoinsPopup>();
			Label("StoreTitle", go, "GET COINS");
			popup.buyCoinButtons = new BuyCoinsButton[4];
			for (int i = 0; i < 4; i++)
			{
				GameObject pack = Button("Pack" + (i + 1), go, null, "OnPurchaseClick");
				BuyCoinsButton button = pack.AddComponent<BuyCoinsButton>();
				button.coinLabel = Label("PackCoins", pack);
				button.costLabel = Label("PackPrice", pack);
				button.saveLabel = Label("PackBonus", pack);
				popup.buyCoinButtons[i] = button;
			}
			Button("CloseStore", go, go, "CloseClicked");
			return go;
		}

		/// <summary>A power-up to buy with coins (on the map) or to use (in a level).</summary>
		static GameObject BuyPowerUpPrefab()
		{
			GameObject go = Engine.CreatePrefab("BuyPowerupsPopup");
			BuyPowerUpPopup popup = go.AddComponent<BuyPowerUpPopup>();
			popup.titleLabel = Label("PowerUpTitle", go);
			popup.descriptionLabel = Label("PowerUpText", go);
			popup.iconSprite = Go("PowerUpIcon", go).AddComponent<UISprite>();
			popup.quantityLabel = Label("PowerUpCount", go);
			popup.purchaseRoot = Go("Purchase", go);
			popup.costLabel = Label("PowerUpCost", popup.purchaseRoot);
			Button("BuyPowerUp", popup.purchaseRoot, go, "BuyClicked");
			popup.useRoot = Go("Use", go);
			Button("UsePowerUp", popup.useRoot, go, "BuyClicked");
			popup.handObject = Go("Hand", go, false);
			Button("ClosePowerUp", go, go, "CloseClicked");
			return go;
		}

		static GameObject ToBeContinuedPrefab()
		{
			GameObject go = Engine.CreatePrefab("To Be Continued");
			go.AddComponent<ToBeContinuedPopup>();
			Label("ContinuedText", go, "TO BE CONTINUED...");
			Button("CloseContinued", go, go, "DismissPanel");
			return go;
		}

		/// <summary>The Facebook requests inbox: a list of cells, each with its reply button.</summary>
		static GameObject RequestsPrefab()
		{
			GameObject go = Engine.CreatePrefab("FacebookRequestsPopup");
			FacebookRequestsPopup popup = go.AddComponent<FacebookRequestsPopup>();
			popup.titleLabel = Label("RequestsTitle", go, "REQUESTS");
			GameObject list = Go("RequestList", go);
			list.AddComponent<UIPanel>();
			popup.listDraggablePanel = list.AddComponent<UIDraggablePanel>();
			popup.listGrid = Go("RequestGrid", list).AddComponent<UIGrid>();
			popup.listGrid.maxPerLine = 1;
			popup.listGrid.cellHeight = 100f;

			GameObject cell = Engine.CreatePrefab("RequestCell");
			FacebookRequestCell requestCell = cell.AddComponent<FacebookRequestCell>();
			requestCell.avatarTexture = Go("RequestAvatar", cell).AddComponent<UITexture>();
			requestCell.titleLabel = Label("RequestTitle", cell);
			requestCell.messageLabel = Label("RequestMessage", cell);
			requestCell.buttonObject = Button("Reply", cell, cell, "OnButtonClick", false);
			requestCell.buttonLabel = Label("ReplyText", requestCell.buttonObject);
			popup.listCellPrefab = cell;

			Button("CloseRequests", go, go, "CloseClicked");
			return go;
		}

		static GameObject LoadingOverlayPrefab()
		{
			GameObject go = Engine.CreatePrefab("LoadingOverlay");
			go.AddComponent<LoadingOverlay>();
			Label("LoadingText", go, "LOADING...");
			return go;
		}

		/// <summary>The coin counter: a label kept by CoinBalance, itself a button.</summary>
		public static GameObject CoinBalance(GameObject parent, GameObject target, string functionName)
		{
			GameObject go = Button("CoinBalance", parent, target, functionName);
			go.AddComponent<CoinBalance>().coinLabel = Label("Coins", go);
			return go;
		}
	}
}
