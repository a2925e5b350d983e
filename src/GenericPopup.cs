/*
 * Displays one shared popup in one of two modes. In the confirmation mode it shows confirm and
 * cancel buttons, and in the message mode it shows a single close button. Both show methods fill
 * in the labels, switch the buttons, store the caller's callbacks and choose whether the coin
 * balance is visible. Each click handler logs an event with the title and message, dismisses the
 * popup and then runs the callback for that button, if one is set.
 */
using System;
using UnityEngine;

public class GenericPopup : SingletonPopup<GenericPopup>
{
	public delegate void ConfirmDelegate();
	public delegate void CancelDelegate();
	public delegate void CloseDelegate();
	
	public UILabel titleLabel;
	public UILabel messageLabel;
	
	public GameObject confirmButton;
	public GameObject cancelButton;
	public GameObject closeButton;
	
	/// <summary>
	/// Set again on every show call; each one is null when the matching button is hidden.
	/// </summary>
	private ConfirmDelegate onConfirm;
	private CancelDelegate onCancel;
	private CloseDelegate onClose;
	public GameObject coinBalance;
	
	private void OnConfirmClick()
	{
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Generic Popup - Confirm Clicked", new string[]{"Title = " + titleLabel.text, "Message = " + messageLabel.text});
		SingletonPopup<GenericPopup>.Dismiss();
		if (onConfirm != null) onConfirm();
	}
	
	private void OnCancelClick()
	{
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Generic Popup - Cancel Clicked", new string[]{"Title = " + titleLabel.text, "Message = " + messageLabel.text});
		SingletonPopup<GenericPopup>.Dismiss();
		if (onCancel != null) onCancel();
	}
	
	private void OnCloseClick()
	{
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Generic Popup - Close Clicked", new string[]{"Title = " + titleLabel.text, "Message = " + messageLabel.text});
		SingletonPopup<GenericPopup>.Dismiss();
		if (onClose != null) onClose();
	}
	
	/// <summary>
	/// Runs both onCancel and onClose. A confirmation popup has onClose set to null and a message
	/// popup has onCancel set to null, so in practice only the callback of the current mode runs.
	/// </summary>
	private void OnBuyClick()
	{
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Generic Popup - Coin Balance Clicked", new string[]{"Title = " + titleLabel.text, "Message = " + messageLabel.text, "Coins = " + SingletonMonoBehaviour<CurrencyManager>.Instance.Balance.ToString()});
		SingletonPopup<GenericPopup>.Dismiss();
		if (onCancel != null) onCancel();
		if (onClose != null) onClose();
	}
	
	/// <summary>
	/// Uppercases the title. It assigns every button's visibility and every callback on each call,
	/// so nothing depends on what an earlier call left on the returned popup.
	/// </summary>
	public static GenericPopup ShowConfirmation(string title, string message, ConfirmDelegate onConfirm, CancelDelegate onCancel = null, bool showCoinBalance = true)
	{
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Generic Popup - Displayed", new string[]{"Title = " + title, "Message = " + message});
		GenericPopup popup = SingletonPopup<GenericPopup>.Display("UI/GenericPopup", false);
		popup.titleLabel.text = title.ToUpper();
		popup.messageLabel.text = message;
		NGUITools.SetActive(popup.confirmButton, true);
		popup.onConfirm = onConfirm;
		NGUITools.SetActive(popup.cancelButton, true);
		popup.onCancel = onCancel;
		NGUITools.SetActive(popup.closeButton, false);
		popup.onClose = null;
		NGUITools.SetActive(popup.coinBalance, showCoinBalance);
		
		return popup;
	}
	
	/// <summary>
	/// Mirrors ShowConfirmation, but shows only the close button and clears the confirm and cancel
	/// callbacks.
	/// </summary>
	public static GenericPopup ShowMessage(string title, string message, CloseDelegate onClose = null, bool showCoinBalance = true)
	{
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Generic Popup - Displayed", new string[]{"Title = " + title, "Message = " + message});
		GenericPopup popup = SingletonPopup<GenericPopup>.Display("UI/GenericPopup", false);
		popup.titleLabel.text = title.ToUpper();
		popup.messageLabel.text = message;
		NGUITools.SetActive(popup.confirmButton, false);
		popup.onConfirm = null;
		NGUITools.SetActive(popup.cancelButton, false);
		popup.onCancel = null;
		NGUITools.SetActive(popup.closeButton, true);
		popup.onClose = onClose;
		NGUITools.SetActive(popup.coinBalance, showCoinBalance);
		
		return popup;
	}
}
