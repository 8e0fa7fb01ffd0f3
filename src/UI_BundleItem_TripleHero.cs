/*
 * Store card that shows three heroes side by side. The heroes are fixed pool IDs and are not read
 * from the store item. Each heroBar is a serialisable group set up in the inspector, and it shows
 * one hero's element, stars and localised name.
 */
using UnityEngine;
using PlayFab.ClientModels;
using UnityEngine.UI;
using TMPro;
using System;

public class UI_BundleItem_TripleHero : UI_BundleItem {
    
    public heroBar section1;
    public heroBar section2;
    public heroBar section3;

	public override void init(StoreItem sItem, UI_BundlePanel bundlePanel)
	{
        base.init(sItem, bundlePanel);
		section1.init(Singleton<HeroPool>.Instance.GetHero(10004));
		section2.init(Singleton<HeroPool>.Instance.GetHero(10008));
		section3.init(Singleton<HeroPool>.Instance.GetHero(10006));
	}

    [Serializable]
    public class heroBar {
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

        public void init(Hero h){
            setElement(h.Element);
            setStars(h.Star);
			string heroNameTemp = "";
			// Same key rule as the single hero card: the name's lowercased letters look up the
			// text, and otherwise the raw name is shown.
			if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(CustomMethods.KeepAlphabeticalAndTransToLower(h.Name), out heroNameTemp)) {
				heroName.text = heroNameTemp;

			} else {
				heroName.text = h.Name;
			}
        }

		public void setElement (ElementType eType) {
			// Every child of the element group is hidden first, and only the four listed types
			// turn one back on.
			foreach (Transform element in elementGroup) {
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
				// Star children whose sibling index is below the star count are shown, so a 2-star
				// hero shows the first two.
				if (star.GetSiblingIndex() < amount) {
					star.gameObject.SetActive(true);
				} else {
					star.gameObject.SetActive(false);
				}
			}
		}

    }


   
}
