/*
 * Store bundle card that adds a flavour line and a main picture after the base setup has filled
 * the shared parts of the card.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PlayFab.ClientModels;


public class UI_BundleItem_Flavored : UI_BundleItem {

    public TextMeshProUGUI flavorText;
    public Image bundleImage;

    public override void init(StoreItem sItem, UI_BundlePanel bundlePanel) {
        base.init(sItem, bundlePanel);

        flavorText.text = getValue(getKey("Flavor"));

        Sprite bundle = Singleton<GlobalGameController>.Instance.GetIcon(bundleMainImageString());
        if (bundle != null) {
            bundleImage.sprite = bundle;
            // Pivot is in pixels, so doubling it gives the sprite's full size when the pivot is
            // centred.
            bundleImage.rectTransform.sizeDelta = new Vector2(bundle.pivot.x * 2f, bundle.pivot.y * 2f);
        }
    }
}
