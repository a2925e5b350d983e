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

		/// <summary>The coin counter: a label kept by CoinBalance, itself a button.</summary>
		public static GameObject CoinBalance(GameObject parent, GameObject target, string functionName)
		{
			GameObject go = Button("CoinBalance", parent, target, functionName);
			go.AddComponent<CoinBalance>().coinLabel = Label("Coins", go);
			return go;
		}
	}
}
