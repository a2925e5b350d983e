/*
 * Opens the popup and lays an Android inline web view over the whole screen width below an
 * 80-pixel top strip; closing removes both.
 */
using UnityEngine;

public class WebViewPopup : SingletonPopup<WebViewPopup>
{
    public static void Display(string url)
    {
        SingletonPopup<WebViewPopup>.Display("UI/WebViewPopup", false);

        int x = 0;
        int y = 80;
        int width = Screen.width;
        int height = Screen.height - 80;
        EtceteraAndroid.inlineWebViewShow(url, x, y, width, height);
    }

    private void CloseClicked()
    {
        EtceteraAndroid.inlineWebViewClose();
        WebViewPopup.Dismiss();
    }
}
