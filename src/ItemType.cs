/// <summary>
/// Kinds of rewards, currencies and catalog items. The catalog custom data "type" and reward names
/// are parsed by name; the random kinds carry their range in the name, e.g. randomHeroCharacter_1_1.
/// unset marks a reward not filled in, none a day without a reward, NONE a spreadsheet cell
/// without one.
/// </summary>
public enum ItemType
{
    unset,
    gold,
    gems,
    vitality,
    survivalTicket,
    weeklyTicket,
    dailyScore,
    questScore,
    realMoney,
    skillDust,
    xpPotion,
    powerupStone,
    soulStone,
    badge,
    costume,
    gacha,
    HeroCharacter,
    randomHeroStone,
    randomHeroStone_Owned,
    randomHeroStone_Upgradeable,
    randomHeroCharacter_1_1,
    none,
    NONE
}
