/*
 * Drops a meteor on the main ball each time the combo count reaches a multiple of a level-based
 * threshold. From level 3 the meteor gets a bounce, and at max level one more meteor falls on a
 * living zombie. Each meteor starts above and beside its target, flies there with a move
 * animation, and explodes on arrival through the bomb interface. Its element damage multiplier
 * grows with level.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PassiveSkill_UFO : PassiveSkill {

    public int baseRequiredComboNum = 30;
    public int requiredComboNumReducePerLevel = -3;
    public float meteorFlyDuration = 0.25f;
    public GameObject fx_meteor_prefab;
    public float baseDamageMultiplier = 0.5f;
    public float damageMultiplierIncrement = 0.15f;

    private int meteorBounceAmount;
    private int extraMeteorAmount;

    #region - Damage -
    private float DamageMultiplier {
        get {
            // With the defaults, level 3 gives 0.5 + 2 × 0.15 = 0.8.
            return baseDamageMultiplier + (this.level - 1) * damageMultiplierIncrement;
        }
    }
    #endregion


    private void OnEnable() {
        ComboManager.OnComboAdded += ComboManager_OnComboAdded;
    }

    private void OnDisable() {
        ComboManager.OnComboAdded -= ComboManager_OnComboAdded;
    }


    private int requiredComboNum {
        get {
            // The level is capped at maxLevel. With the defaults (30 and -3), level 5 needs a
            // multiple of 18 combos.
            return this.baseRequiredComboNum + this.requiredComboNumReducePerLevel * (Mathf.Min(maxLevel, level) - 1);
        }
    }


    public override int Level {
        get { return base.Level; }
        set {
            base.Level = value;

            // These values are only ever set and never reset, so lowering Level does not take away
            // the bounce or the extra meteor.
            if (level >= 3) {
                meteorBounceAmount = 1;
            }

            if (level == maxLevel) {
                extraMeteorAmount = 1;
            }
        }
    }

    private void SpawnMeteor(Vector3 pos) {
        // The start point is 10 units up and 4 units along negative x from the target, so the
        // meteor falls at a slant.
        var meteorStartPos = pos + new Vector3(-4.0f, 10.0f, 0.0f);
        var go = Instantiate(this.fx_meteor_prefab, meteorStartPos, fx_meteor_prefab.transform.rotation);
        if (go != null) {
            var meteor = go.GetComponent<Meteor>();
            if (meteorBounceAmount > 0) {
                meteor.maxBounceAmount = meteorBounceAmount;     // extra bounce
            }
            meteor.SetActive(true);

            meteor.damageParam.elementMultiplier = this.DamageMultiplier;

            ExecuteEvents.Execute<IHasOwner<Character>>(go, null, (x, y) =>
            {
                // The owner is the current player's hero, so the explosion counts as the hero's
                // damage.
                x.SetOwner(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
            });



            var moveAnimation = meteor.GetComponent<MoveToAnimation>();
            if (moveAnimation == null) {
                moveAnimation = meteor.gameObject.AddComponent<MoveToAnimation>();
            }
            // The move ends in OnMeterorHitGround, which makes the meteor explode with no delay.
            moveAnimation.MoveTo(pos, meteorFlyDuration, EaseType.none, null, OnMeterorHitGround);
        }
    }


    private void ComboManager_OnComboAdded(int curCombo) {
        // Only exact multiples trigger. At a threshold of 24, combos 24 and 48 drop meteors and 25
        // does not.
        if (curCombo % requiredComboNum == 0) {
            if (fx_meteor_prefab != null) {
                var ballPos = SingleInstance<BattleController>.Instance.MainBall.transform.position;
                this.SpawnMeteor(ballPos);
                for (int i = 0; i < extraMeteorAmount; i++) {

                    for (int j = 0; j < SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count; j++) {
                        var zombiePos = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies[j].transform.position;
                        zombiePos.y = 0;
                        this.SpawnMeteor(zombiePos);
                        // The break ends the inner loop after its first pass, so each extra meteor
                        // lands on the first zombie in the list, at ground height. If the list is
                        // empty, no extra meteor falls.
                        break;
                    }
                }
            }
        }
    }

    private void OnMeterorHitGround(GameObject go) {
        ExecuteEvents.Execute<IBomb>(go, null, (x, y) =>
        {
            x.Explode(0f);
        });
    }
}
