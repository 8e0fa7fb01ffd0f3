/*
 * Fills one row of a skill's level list: a localized level label, that level's description run
 * through the skill card panel's color replacer and then its attribute replacer, a count of
 * diamonds, and a background color that alternates by level.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_SkillDescriptionItem : MonoBehaviour
{
    public Text levelText;
    public Text descriptionText;
    public Color colorOn;
    public Color colorOff;
    public Image bgImage;
    public Transform levelDiamonds;

    public void setSkill(SkillMetaData smd, int level)
    {
        levelText.text = string.Format("{0} {1}", Singleton<TextDatabase>.Instance.uielementData.lv, level);
        descriptionText.text = SingleInstance<UI_SkillCardPanel>.Instance.skillDescriptionAttributeReplacer(SingleInstance<UI_SkillCardPanel>.Instance.skillDescriptionColorReplacer(smd.Description(level)));
        setLevel(level);
        // Even levels use colorOn and odd levels colorOff, so rows built for levels 1, 2 and 3
        // read off, on, off.
        if (level % 2 == 0)
        {
            bgImage.color = colorOn;
        }
        else
        {
            bgImage.color = colorOff;
        }
    }
    public void setLevel(int level)
    {
        levelDiamonds.gameObject.SetActive(true); //activate
        foreach (Transform diamond in levelDiamonds)
        {
            // Sibling indices start at zero, so level 3 shows diamonds 0 to 2 and hides the rest,
            // and level 0 hides them all.
            if ((diamond.GetSiblingIndex() + 1) <= level)
            {
                diamond.gameObject.SetActive(true);
            }
            else
            {
                diamond.gameObject.SetActive(false);
            }
        }
    }
}
