/// <summary>
/// Quest on battle effects of one name (any when none): kill counts enemies that die under the
/// effect, apply counts effects put on targets, count asks for a target holding that many effects
/// at once.
/// </summary>
[System.Serializable]
public class BattleEffectQuest : Quest
{
    public enum countType
    {
        kill,
        apply,
        count,
    }

    public BattleEffectName effectName = BattleEffectName.none;
    public countType type = countType.apply;

    public void count(int amount, BattleEffectName effect, countType countedType)
    {
        if (countedType != type || (effectName != BattleEffectName.none && effect != effectName))
        {
            return;
        }
        if (type == countType.count)
        {
            // The best count reached so far is the progress.
            progress = System.Math.Max(progress, System.Math.Min(targetAmount, amount));
        }
        else
        {
            advance(amount);
        }
    }

    protected override string ConditionKey
    {
        get { return "quest_BattleEffectQuest_" + type + (effectName != BattleEffectName.none ? "_" + effectName : string.Empty); }
    }
}
