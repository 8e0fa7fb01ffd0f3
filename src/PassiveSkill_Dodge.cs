/*
 * Gives the ship a level-based chance to ignore incoming damage entirely and shows a dodge message
 * on the current hero. From level 3, a dodge also puts a timestop effect on the enemy that dealt
 * the hit. The check runs through the ship's before-damage event while the component is enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PassiveSkill_Dodge : PassiveSkill {
    [Header("Lvl 3+ Add Timestop Effect")]
    public bool addTimeStopEffect = false;
    private BattleInfo battleInfo;
    private BattleEffect.BasicParam timestopParam;

    public float baseDodgeChance = 0.07f;
    public float dodgeChanceIncrement = 0.04f;

    public float baseTimestopDuration = 5f;
    public float timestopDurationIncrement = 1f;

    private float DodgeChance {
        get {
            // With the default fields, level 1 gives 0.07 and level 5 gives 0.23.
            return baseDodgeChance + (level - 1) * dodgeChanceIncrement;
        }
    }
    private float TimeStopDuratino {
        get {
            // With the default fields, level 1 gives 5 s and level 3 gives 7 s.
            return baseTimestopDuration + (level - 1) * timestopDurationIncrement;
        }
    }

    public override int Level {
        get {
            return base.Level;
        }

        set {
            base.Level = value;
            if (level >= 3) {
                addTimeStopEffect = true;
            }
        }
    }

    private void OnEnable () {
        DamagableShip.beforeSufferDamage += BeforeShipSufferDamage;
    }

    private void OnDisable () {
        DamagableShip.beforeSufferDamage -= BeforeShipSufferDamage;
    }

    private void Awake () {
        // The message is built once and reused for every dodge.
        battleInfo.text = Singleton<TextDatabase>.Instance.uielementData.dodge;
        battleInfo.color = Color.white;
        battleInfo.size = 55f;
    }

    private void BeforeShipSufferDamage (DamagableShip ship, ref CalculatedDamageData damageData) {
        float randomValue = Random.Range(0f, 1f);
        if (randomValue <= DodgeChance) {
            if (addTimeStopEffect) {
                // Timestop needs a source on the enemy layer that can take effects; hits from
                // other sources are still dodged, just without timestop.
                if (damageData.source != null && CustomMethods.HasLayer(damageData.source, GlobalSettings.enemyLayer) && ExecuteEvents.CanHandleEvent<IEffectable>(damageData.source)) {
                    timestopParam.duration = TimeStopDuratino;
                    BattleEffect battleEffectTimeStop = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.timestop, timestopParam, Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);

                    if (battleEffectTimeStop != null) {
                        ExecuteEvents.Execute<IEffectable>(damageData.source, null, (receiver, eventData) => {
                            receiver.Add(battleEffectTimeStop);
                        });
                    }
                }

            }
            // damageData is passed by ref, so setting it to 0 here changes what the ship takes.
            damageData.damage = 0;
            InfoQueue info = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject.GetComponent<InfoQueue>();
            if (info != null) {
                info.Enqueue(battleInfo);
            }
        }
    }
}
