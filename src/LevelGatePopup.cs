/*
 * Unlocks a level gate through friends' help or with coins, then calls the caller's unlock
 * callback. Display fills in star progress and the coin price and hides every avatar slot. If
 * Facebook is ready, it also checks received gate requests, and three or more distinct senders
 * unlock the gate at once. The Facebook button logs in if needed and then sends a help request,
 * while the purchase button hands the purchase to the currency manager. Both unlock paths save the
 * gate, dismiss the popup and then call onUnlock.
 */
using UnityEngine;
using System.Collections;

public class LevelGatePopup : SingletonPopup<LevelGatePopup>
{
    public delegate void UnlockedDelegate();

    public UIPanel facebookButtonPanel;
    public Collider facebookButtonCollider;
    public UITexture[] facebookAvatars;
    public UILabel starProgress;
    public UILabel coinCost;
    
    private PuzzlePackage package;
    private int level;
    private UnlockedDelegate onUnlock;

    public static void Display(PuzzlePackage package, int level, int starsRequired, UnlockedDelegate onUnlock)
    {
        LevelGatePopup popup = SingletonPopup<LevelGatePopup>.Display("UI/LevelGate", false);
        popup.package = package;
        popup.level = level;
        popup.onUnlock = onUnlock;
        // Progress reads the total saved stars of the scene manager's current package against
        // starsRequired, e.g. 14/20.
        popup.starProgress.text = SaveData.GetTotalStars(SingletonMonoBehaviour<SceneManager>.Instance.CurrentPackage) + "/" + starsRequired;
        popup.coinCost.text = SingletonMonoBehaviour<GameParameters>.Instance.GetIntValue(GameParameters.Key.CostForLevelGate).ToString();

        // Every avatar slot starts hidden; each is shown only when a friend's picture finishes
        // loading.
        foreach (UITexture facebookAvatar in popup.facebookAvatars)
        {
            NGUITools.SetActive(facebookAvatar.gameObject, false);
        }

        // Without a ready Facebook session no requests are checked, so only the buttons can open
        // the gate.
        if (SingletonMonoBehaviour<FacebookManager>.Instance.State == FacebookManager.FacebookState.ReadyAndIdle)
        {
            popup.GetFacebookAvatars();
        }

        SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Level Gate Popup - Displayed", "Level = " + level);
    }

    private void GetFacebookAvatars()
    {
        // Holds one request per distinct sender; its size is the number of friends who have
        // helped.
        BetterList<FacebookAppRequest> friendsWithRequests = new BetterList<FacebookAppRequest>();
        foreach (FacebookAppRequest request in SingletonMonoBehaviour<FacebookManager>.Instance.AppRequests)
        {
            if (request.Data == "RECEIVED_GATE")
            {
                // Declared inside the loop so each picture callback captures its own slot index,
                // not the final count.
                int currentIndex = friendsWithRequests.size;
                bool friendFound = false;
                // A later request from the same sender is skipped, so duplicates neither take a
                // slot nor count toward the three.
                foreach (FacebookAppRequest friendWithRequest in friendsWithRequests)
                {
                    if (friendWithRequest.From.Id == request.From.Id)
                    {
                        friendFound = true;
                        break;
                    }
                }
                if (friendFound)
                {
                    continue;
                }

                // Only the first three distinct senders get a picture, which assumes
                // facebookAvatars has at least three slots; later senders still count. Example:
                // requests from A, A, B, C fill slots 0, 1 and 2 with A, B and C.
                if(currentIndex < 3)
                {
                    request.From.LoadPicture((picture) =>
                    {
                        NGUITools.SetActive(facebookAvatars[currentIndex].gameObject, true);
                        facebookAvatars[currentIndex].mainTexture = picture;
                    });
                }

                friendsWithRequests.Add(request);
            }
        }

        // Three distinct senders unlock the gate right away, while the popup is still opening.
        if (friendsWithRequests.size >= 3)
        {
            SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Level Gate Popup - Acquired Facebook Friends");
            ProcessGateRequests();
        }
    }

    private void ProcessGateRequests()
    {
        // Every received gate request is deleted, duplicates included, so none can count toward
        // another gate.
        foreach (FacebookAppRequest request in SingletonMonoBehaviour<FacebookManager>.Instance.AppRequests)
        {
            if (request.Data == "RECEIVED_GATE")
            {
                SingletonMonoBehaviour<FacebookManager>.Instance.DeleteAppRequest(request, null);
            }
        }

        SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Level Gate Popup - Unlocked via Facebook");
        SaveData.SaveHighestGate(package, level);
        // The popup is dismissed before onUnlock runs.
        DismissPanel();

        if (onUnlock != null)
        {
            onUnlock();
        }
    }

    private void FacebookClicked()
    {
        SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Level Gate Popup - Facebook Clicked", "Level = " + level);

        // When the session is not authorized, the help request is sent only from the login
        // callback.
        if (SingletonMonoBehaviour<FacebookManager>.Instance.State == FacebookManager.FacebookState.NotAuthorized)
        {
            SingletonMonoBehaviour<FacebookManager>.Instance.Login(
                delegate()
                {
                    SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Level Gate Popup - Logged Into Facebook");
                    StartCoroutine(SendHelpRequest());
                });
        }
        else
        {
            StartCoroutine(SendHelpRequest());
        }
    }

    private IEnumerator SendHelpRequest()
    {
        // Polls every 0.1 seconds, so the request goes out only once Facebook reports ready and
        // idle, after login or other work has finished.
        while (SingletonMonoBehaviour<FacebookManager>.Instance.State != FacebookManager.FacebookState.ReadyAndIdle)
        {
            yield return new WaitForSeconds(0.1f);
        }

        // Sent with data REQUESTING_GATE, while the gate check above counts requests whose data is
        // RECEIVED_GATE.
        SingletonMonoBehaviour<FacebookManager>.Instance.SendAppRequest(SingletonMonoBehaviour<FacebookManager>.Instance.CurrentUser.Name + " needs your help!", null, "REQUESTING_GATE", "Your friend needs help!");
    }

    private void PurchaseClicked()
    {
        SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Level Gate Popup - Purchase Clicked", "Level = " + level);

        // The unlock happens only inside the currency manager's callback; nothing here changes
        // unless it calls back.
        SingletonMonoBehaviour<CurrencyManager>.Instance.BuyGate(package, level, delegate()
            {
                SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Level Gate Popup - Unlocked via Coins");

                SaveData.SaveHighestGate(package, level);
                DismissPanel();

                if (onUnlock != null)
                {
                    onUnlock();
                }
            });
    }

    private void DismissPanel()
    {
        SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Level Gate Popup - Dismissed", "Level = " + level);
        SingletonPopup<LevelGatePopup>.Dismiss();
    }
}
