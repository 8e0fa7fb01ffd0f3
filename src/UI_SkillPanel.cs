/*
 * Each show method stores the hero and genre, opens the panel and rebuilds the list, so the list
 * follows the last filter given.
 */
using UnityEngine;

/// <summary>
/// The skill cards the player owns of one genre (ball modifier, ultimate or passive) that fit the
/// hero being edited; OnSkillChanged lists them again after a change.
/// </summary>
public class UI_SkillPanel : UI_Panel
{
    public UI_SkillButton_Inventory skillButtonPrefab;
    public Transform content;

    public Hero CurrentHero;
    private SkillMetaData.Genre currentGenre;

    public void showPanelBallMod(Hero hero)
    {
        Show(hero, SkillMetaData.Genre.ballModifier);
    }

    public void showPanelSkill(Hero hero)
    {
        Show(hero, SkillMetaData.Genre.ultimate);
    }

    public void showPanelPassive(Hero hero)
    {
        Show(hero, SkillMetaData.Genre.passive);
    }

    void Show(Hero hero, SkillMetaData.Genre genre)
    {
        CurrentHero = hero;
        currentGenre = genre;
        showPanel();
        // Called after the hero and genre are stored, so the rebuild uses the new filter.
        OnSkillChanged();
    }

    public void OnSkillChanged()
    {
        foreach (Transform child in content)
        {
            Destroy(child.gameObject);
        }
        foreach (SkillMetaData.ProgressData owned in Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.skillData.ownedSkills)
        {
            SkillMetaData skill = Singleton<SkillPool>.Instance.GetSkill(owned.id);
            // A null CurrentHero skips the hero check, so every owned skill of the genre is
            // listed, and ids the pool does not know are skipped.
            if (skill == null || skill.SkillGenre != currentGenre || (CurrentHero != null && !skill.IsValidForHero(CurrentHero)))
            {
                continue;
            }
            // The owned level is set on the clone rather than on the object the pool returned.
            skill = skill.Clone();
            skill.Level = owned.level;
            Instantiate(skillButtonPrefab, content).setSkill(skill);
        }
    }
}
