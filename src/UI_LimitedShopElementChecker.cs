/*
 * Turns a limited-shop block into a sold-out notice. When the shop reports that "LimitedStore" has
 * loaded and the layout group holds no item children, it hides the clock, price group and refresh
 * button, shows the all-purchased text and fixes the block's layout height at 200. It listens only
 * while enabled, and nothing in this class reverses those changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_LimitedShopElementChecker : MonoBehaviour
{
    public GameObject clock;
    public GameObject priceGroup;
    public GameObject refreshButton;
    public GameObject allItemsPurchasedText;
    public Transform layoutGroup;

    private void OnEnable()
    {
        PlayFabShop.onStoreCompletedLoading += checkItems;
    }

    private void OnDisable()
    {
        PlayFabShop.onStoreCompletedLoading -= checkItems;
    }

    void checkItems(string storeID)
    {
        if (storeID == "LimitedStore" && layoutGroup.childCount == 0)
        {
            clock.SetActive(false);
            priceGroup.SetActive(false);
            refreshButton.SetActive(false);
            allItemsPurchasedText.SetActive(true);

            GetComponent<LayoutElement>().minHeight = 200;
            GetComponent<LayoutElement>().preferredHeight = 200;
        }

    }
}
