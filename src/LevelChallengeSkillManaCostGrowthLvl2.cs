/*
 * Works like its base mana cost growth challenge, but with its own type and manaCostGrowth set to
 * 5.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class LevelChallengeSkillManaCostGrowthLvl2 : LevelChallengeSkillManaCostGrowth
{
    public LevelChallengeSkillManaCostGrowthLvl2() : base()
    {
        type = LevelChallengeMod.Type.skillManaCostGrowthLvl2;
        manaCostGrowth = 5;
    }
}
