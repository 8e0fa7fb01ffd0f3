/*
 * Controls the paid refresh button of the limited shop. The gem price rises by 3 for each refresh
 * already used. Pressing the button with enough gems asks PlayFabManager to refresh the shop,
 * greys the button and starts a 2.2-second cooldown whose grey overlay drains before the button
 * returns. Once no refreshes remain, the button stays non-interactable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PlayFab;

public class UI_Shop_RefreshLimited : MonoBehaviour
{
    public TextMeshProUGUI itemPrice;

    public Text refreshHint_Text;

    public Button refresh_Button;
    public GameObject refresh_ButtonGrey;
    public Image refresh_ButtonGreyImage;

    public PlayFabShop limitedShopReference;

    private int currentPrice;

    /// <summary>
    /// Keeps a second cooldown coroutine from starting while one is already running.
    /// </summary>
    private bool isPressRefreshTimerRunning = false;

    private void OnEnable()
    {
        PlayFabManager.onAddLocalCurrencyCallback += updatePriceColor;
        PlayFabManager.onSubtractLocalCurrencyCallback += updatePriceColor;
        PlayFabManager.onVirtualCurrencyReceived += updatePriceColor;
        // Every enable begins with a cooldown; UpdateRefreshUI then sets interactability from the
        // refreshes left.
        setButton(false);
        UpdateRefreshUI();
    }

    private void OnDisable()
    {
        PlayFabManager.onAddLocalCurrencyCallback -= updatePriceColor;
        PlayFabManager.onSubtractLocalCurrencyCallback -= updatePriceColor;
        PlayFabManager.onVirtualCurrencyReceived -= updatePriceColor;
        // Coroutines stop when the GameObject is deactivated, so clearing the flag here lets the
        // next enable start a new timer.
        isPressRefreshTimerRunning = false;
    }

    public void setButton(bool _active)
    {
        refresh_ButtonGrey.gameObject.SetActive(!_active);
        if(!_active)
        {
            if(!isPressRefreshTimerRunning)
            {
                StartCoroutine(pressRefreshTimer());
            }
        }
        else
        {
            updatePriceColor();
        }
    }

    private IEnumerator pressRefreshTimer()
    {
        isPressRefreshTimerRunning = true;
        float timer = 2.2f; //seconds
        while(timer > 0)
        {
            // Fill falls from 1 to 0 over 2.2 seconds of scaled time; setButton(true) then hides
            // the overlay and reprices.
            refresh_ButtonGreyImage.fillAmount = timer/2.2f;
            timer -= Time.deltaTime;
            yield return null;
        }
        setButton(true);
        isPressRefreshTimerRunning = false;
    }

    public void updatePriceColor()
    {
        // Example: with a maximum of 5 refreshes and 3 left, two have been used, so the price is 3
        // + 3 × 2 = 9 gems.
        currentPrice = 3 + 3 * (GlobalSettings.MAX_REFRESH_LIMITED_TIMES - Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.refreshLimitedStoreTimesLeft);
        itemPrice.text = currentPrice.ToString();
        itemPrice.color = SingleInstance<UI_Global_PriceColorImage>.Instance.getColorFromCodePrice("GM", currentPrice);
        // On this button the gem text colour is replaced by black.
        if(itemPrice.color == SingleInstance<UI_Global_PriceColorImage>.Instance.gemTextColor)
        {
            itemPrice.color = Color.black;
        }
    }

    public void OnPressed()
    {
        if(Singleton<PlayFabManager>.Instance != null)
        {
            // Only the local gem balance is compared here; the refresh itself is requested through
            // refreshLimitedStore.
            if(Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gems] >= currentPrice)
            {
                limitedShopReference.clearChildrenAndDisplayPending();
                Deactivate();
                AnalyticsManager.storePurchaseEvent("LimitedRefresh", "GM", currentPrice);
                PlayFabManager.onSubtractCurrencyCallback += onSubtractCallback;
                Singleton<PlayFabManager>.Instance.refreshLimitedStore(false);
                setButton(false);
            }
            else
            {
                // With too few gems, the quick-buy panel opens with the current price.
                SingleInstance<UI_CanvasOverlay>.Instance.QuickbuyPanel.showPanel("GM", currentPrice);
            }
        }
    }

    public void onSubtractCallback(string code, int amount, bool successful)
    {
        if(successful)
        {
            UpdateRefreshUI();
            updatePriceColor();
        }
        // Removes itself whether or not the subtraction succeeded, so each subscription handles
        // exactly one reply.
        PlayFabManager.onSubtractCurrencyCallback -= onSubtractCallback;
    }

    private void UpdateRefreshUI()
    {
        int refreshTimes = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.refreshLimitedStoreTimesLeft;
        if(refreshHint_Text != null)
        {
            refreshHint_Text.text = Singleton<TextDatabase>.Instance.uielementData.refreshnow;
        }

        // Zero or fewer refreshes left disables the button.
        if (refreshTimes <= 0)
        {
            Deactivate();
        }
        else
        {
            Activate();
        }
    }

    private void Activate()
    {
        refresh_Button.interactable = true;
        UIToggleImageGreyScale greyScale = refresh_Button.GetComponent<UIToggleImageGreyScale>();
        if (greyScale != null)
        {
            greyScale.SetGreyScale(0f);
        }
    }

    private void Deactivate()
    {
        refresh_Button.interactable = false;
        UIToggleImageGreyScale greyScale = refresh_Button.GetComponent<UIToggleImageGreyScale>();
        if (greyScale != null)
        {
            greyScale.SetGreyScale(1f);
        }
    }
}
