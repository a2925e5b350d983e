/*
 * Singleton popup loaded from the UI/To Be Continued resource path, with a handler that only
 * dismisses it.
 */
using UnityEngine;

public class ToBeContinuedPopup : SingletonPopup<ToBeContinuedPopup> {
	
	public static void Display() {
        ToBeContinuedPopup.Display("UI/To Be Continued", false);
	}

	/// <summary>
	/// Dismisses this popup.
	/// </summary>
	void DismissPanel() {
		SingletonPopup<ToBeContinuedPopup>.Dismiss();
	} // void DismissPanel() 

} // public class ToBeContinuedPopup : SingletonPopup<ToBeContinuedPopup> 
