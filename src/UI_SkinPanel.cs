/*
 * Each init rebuilds the list: it destroys the old entries, then creates one text for each costume
 * whose HeroId matches the hero.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The skins (costumes) of a hero: their names, greyed when not unlocked yet.
/// </summary>
public class UI_SkinPanel : UI_Panel
{
    public Text skinTextPrefab;
    public Transform content;

    public List<Costume> costumes = new List<Costume>();

    public void init(Hero hero)
    {
        foreach (Transform child in content)
        {
            Destroy(child.gameObject);
        }
        // The list is replaced rather than added to, so it holds only this hero's costumes.
        costumes = Singleton<ItemPool>.Instance.CostumeList.FindAll(c => c.HeroId == hero.ID);
        foreach (Costume costume in costumes)
        {
            Text entry = Instantiate(skinTextPrefab, content);
            entry.text = costume.GetDisplayName();
            entry.color = costume.IsUnlocked ? Color.white : Color.grey;
        }
    }
}
