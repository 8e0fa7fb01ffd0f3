/*
 * Holds a cooldownReduction read from param_1, defaulting to 1. It also holds a handler that acts
 * on every critical hit to a zombie: it pushes back LastUseSkillTime on the current skill of each
 * hero in the player's sequence. Start and End switch the base activation state and add or remove
 * the handler, behind the isActivated guard.
 */
using UnityEngine;

public class TalentPassive_AccelerateSkillCooldown_Crit : TalentPassive
{
    public float cooldownReduction = 1;

    public TalentPassive_AccelerateSkillCooldown_Crit(Talent.SerializedData _data)
    {
        data = _data;
        if (!float.TryParse(data.param_1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out cooldownReduction))
        {
            cooldownReduction = 1;
        }
    }

    public override string GetDescription()
    {
        return string.Format(base.GetDescription(), data.param_1);
    }

    public override void Start(Hero hero)
    {
        if (isActivated)
        {
            return;
        }
        base.Start(hero);
        DamagableZombieLogic.OnZombieDamaged += DamagableZombieLogic_OnZombieDamaged;
    }

    public override void End(Hero hero)
    {
        if (!isActivated)
        {
            return;
        }
        base.End(hero);
        DamagableZombieLogic.OnZombieDamaged -= DamagableZombieLogic_OnZombieDamaged;
    }

    private void DamagableZombieLogic_OnZombieDamaged(DamagableZombieLogic zombie, CalculatedDamageData damageData)
    {
        if (damageData.isCritical)
        {
            for (int i = 0; i < GlobalGameController.Instance.CurrentPlayer.heroSequence.heros.Count; i++)
            {
                // Moving LastUseSkillTime earlier by cooldownReduction makes each skill's cooldown
                // count as that much further along. With 1, a skill last used at time 10 is
                // treated as used at 9.
                GlobalGameController.Instance.CurrentPlayer.heroSequence.heros[i].MyGameObject.GetComponent<HeroSpellCaster>().CurrentSkill.LastUseSkillTime -= cooldownReduction;
            }
        }
    }
}
