/*
 * Store card for a bundle with one hero. After the base setup it reads the hero ID from the item
 * and looks the hero up in the pool. It then fills the element icon, the star row, the localised
 * name and the main picture; an unknown hero removes the card.
 */
using UnityEngine;
using TMPro;
using PlayFab.ClientModels;
using UnityEngine.UI;

public class UI_BundleItem_SingleHero : UI_BundleItem {

    public TextMeshProUGUI heroName;
    public Image bundleImage;

    [Header("Groups")]
    public Transform starGroup;
    public Transform elementGroup;


    [Header("ElementObjects")]
    public GameObject fireElement;
    public GameObject waterElement;
    public GameObject electricElement;
    public GameObject natureElement;


    public override void init(StoreItem sItem, UI_BundlePanel bundlePanel) {
        base.init(sItem, bundlePanel);


        string heroStr = getValue("HeroID");
        int heroID = 0;
        // A missing or non-numeric HeroID falls back to 0, which then goes through the same pool
        // lookup as any other ID.
        if(!int.TryParse(heroStr, out heroID)){
            heroID = 0;
        }



        Hero thisHero = Singleton<HeroPool>.Instance.GetHero(heroID);
        if (thisHero == null) {
            // The return is needed because Destroy only takes effect at the end of the frame, so
            // the code below would still run on the card.
            Destroy(gameObject);
            Debug.LogError("Recieved an invalid heroID, destroying the bundle so player can't see it");
            return;
        }

        setElement(thisHero.Element);
        setStars(thisHero.Star);

        //heroName
		string heroSystemName = CustomMethods.KeepAlphabeticalAndTransToLower(thisHero.Name);
        string heroNameTemp = "";
        // The hero's name, cut down to its lowercased letters, forms the text key; with no entry
        // for that key, the raw name is shown.
        if(Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(heroSystemName, out heroNameTemp)){
            heroName.text = heroNameTemp;

        } else {
            heroName.text = thisHero.Name;
        }


        Sprite bundle = Singleton<GlobalGameController>.Instance.GetIcon(bundleMainImageString());
        if (bundle != null) {
            bundleImage.sprite = bundle;
            bundleImage.rectTransform.sizeDelta = new Vector2(bundle.pivot.x * 2f, bundle.pivot.y * 2f);
        }
    }

    public void setElement(ElementType eType) {
        // All children are hidden first, so an element type without its own object leaves none
        // shown.
        foreach(Transform element in elementGroup){
            element.gameObject.SetActive(false);
        }
        if (eType == ElementType.Fire) {
            fireElement.SetActive(true);
        }
        if (eType == ElementType.Water) {
            waterElement.SetActive(true);
        }
        if (eType == ElementType.Electricity) {
            electricElement.SetActive(true);
        }
        if (eType == ElementType.Nature) {
            natureElement.SetActive(true);
        }
    }

    public void setStars(int amount){
		foreach (Transform star in starGroup) {
            // Stars are shown by position: with amount 3 and five star children, the first three
            // are shown and the rest are hidden.
            if (star.GetSiblingIndex() < amount) {
                star.gameObject.SetActive(true);
            } else {
                star.gameObject.SetActive(false);
            }
        }
	}


}
