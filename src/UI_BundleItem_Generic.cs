/*
 * Simplest store bundle card: after the base setup, it only swaps in the main picture from the
 * global icons, and keeps the prefab's image when no icon is found.
 */
using UnityEngine;
using PlayFab.ClientModels;
using UnityEngine.UI;
using TMPro;

public class UI_BundleItem_Generic : UI_BundleItem {

    public Image bundleImage;
    
    public override void init(StoreItem sItem, UI_BundlePanel bundlePanel) {
        base.init(sItem, bundlePanel);

        Sprite bundle = Singleton<GlobalGameController>.Instance.GetIcon(bundleMainImageString());
        if (bundle != null) {
            bundleImage.sprite = bundle;
            bundleImage.rectTransform.sizeDelta = new Vector2(bundle.pivot.x * 2f, bundle.pivot.y * 2f);
        }
    }
}
