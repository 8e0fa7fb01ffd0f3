/*
 * Rehit talent that raises a rehit modifier's maximum hit count while it runs. It may also turn
 * the first rehit into a critical hit, spawning a slash effect at the target. Start adds the extra
 * hits and loads the effect prefab once, Die takes the hits away again, and Clear drops the prefab
 * so a later Start reloads it. Params come from param_1 to param_3, and each has a default that is
 * restored on a failed parse.
 */
using UnityEngine;

public class TalentBallMod_Rehit_TripleHit : TalentBallMod_Rehit {

    public int additionalMaxHitNum = 1;
    public float fatalHealthThreshold = 0.2f;
    public float fatalDamageMultiplier = 2f;

    public string fx_slash_path = "Prefabs/Particles/Particle_LightningSlash";

    private GameObject fx_slash_prefab;

    public TalentBallMod_Rehit_TripleHit(Talent.SerializedData _data)
    {
        this.data = _data;

        if (!int.TryParse(data.param_1, out additionalMaxHitNum)) {
            additionalMaxHitNum = 1;
        }

        if (!float.TryParse(data.param_2, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out fatalHealthThreshold)) {
            fatalHealthThreshold = 1f;
        }

        if (!float.TryParse(data.param_3, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out fatalDamageMultiplier)) {
            fatalDamageMultiplier = 2f;
        }
    }

    public override string GetDescription()
    {
        string desc = data.descriptionRaw;

        if (!Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(data.className + "_d", out desc)) {
            desc = data.descriptionRaw;
        }

        try {
            // Shows the total hit count: the default extra of 1 displays 3.
            return string.Format(desc, additionalMaxHitNum + 2);
        } catch (System.FormatException) {
            return desc;
        }
    }

    public override void Start(BallModifier ballMod)
    {
        base.Start(ballMod);

        if (ballMod is BallModifier_Rehit) {
            ((BallModifier_Rehit)ballMod).maxRehitNum += additionalMaxHitNum;
        }

        if (fx_slash_prefab == null) {
            fx_slash_prefab = Resources.Load<GameObject>(fx_slash_path);
        }
    }


    public override void Die(BallModifier ballMod)
    {
        if (ballMod == null) {
            return;
        }

        base.Die(ballMod);

        if (ballMod is BallModifier_Rehit) {
            ((BallModifier_Rehit)ballMod).maxRehitNum -= additionalMaxHitNum;
        }
    }

    public override void Clear()
    {
        base.Clear();

        fx_slash_prefab = null;
    }

    public override void DecorateDamage(BallModifier_Rehit ballMod, ref CalculatedDamageData damageData, Transform target)
    {
        base.DecorateDamage(ballMod, ref damageData, target);

        // Random.Range with ints excludes 11, so it gives 1 to 10, and values 1 to 4 give a 40%
        // chance on the first rehit of a hit that is not already critical.
        if (ballMod.IsRehitting && ballMod.CurRehitNum == 1 && !damageData.isCritical && UnityEngine.Random.Range(1, 11) < 5 ) {
            damageData.isCritical = true;
            // Scales by the owner's criticalDamage value and truncates: 100 damage at 1.5 becomes
            // 150.
            damageData.damage = (int)(damageData.damage * ballMod.GetOwner().GetAttribute(AttributeType.criticalDamage).CurrentValue);
            if (fx_slash_prefab != null) {
                Vector3 direction;

                Vector3 delta = target.position - ballMod.MyBall.transform.position;
                direction = delta.normalized;
                // The direction is flattened to the ground plane so the slash stays upright.
                direction.y = 0;

                Vector3 pos = target.position;
                // The effect spawns one unit above the target.
                pos.Set(pos.x, pos.y + 1, pos.z);

                Quaternion rotation = Quaternion.LookRotation(direction, Vector3.up);
                SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_slash_prefab, pos, rotation);
            }
        }
    }
}
