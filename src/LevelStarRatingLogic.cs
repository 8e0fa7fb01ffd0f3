/*
 * Tracks battle events and turns them into letter ratings and scores when a battle is settled.
 * OnEnable resets every counter through Init and then subscribes to static hero, combo, pinball
 * and damage events, and the handlers add to private counters while the battle runs. SettleScore
 * reads totals from BattleController, applies survival-mode weights, fills the ratings in scores
 * and leaves the results in totalScore and survivalScore. Hero damage, hero deaths and ball drops
 * count only while the save's prologueLevel flag is set. Combos and direct hits count in any
 * level, and kill bonuses count only in survival mode.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelStarRatingLogic : MonoBehaviour {

    public const int STANDARD_SCORE_3 = 18000;
    public const int STANDARD_SCORE_2 = 13000;
    public const int STANDARD_SCORE_1 = 4000;
    /// <summary>
    /// Points per rating step in GetScoreFromRating: a rating whose integer value is 1 gives (5 -
    /// 1) * 1000 = 4000.
    /// </summary>
    private const int SCORE_PER_RATING = 1000;
    /// <summary>
    /// Levels with an id up to this value get two extra damage points of leeway in
    /// CalculateDamageTakenRating, except the ids in EASY_CONDITION_LVLID_EXCEPTIONS.
    /// </summary>
    private const int EASY_CONDITION_LVLID_THRESHOLD = 15;
    private static int[] EASY_CONDITION_LVLID_EXCEPTIONS = new int[] {8, 15};

    /// <summary>
    /// Weights for the SettleScore formulas. Init sets them, and in survival mode SettleScore
    /// multiplies k1, k2, k3 and k5 in place, so only Init brings them back.
    /// </summary>
    public float k1;
    public float k2;
    public float k3;
    public float k4;
    public float k5;
    public float k6;
    public float k7;
    public int k7a;
    public float k8;
    public float k9;

    /// <summary>
    /// Flat survival kill bonuses: kTomb is the most a fast tomb kill can earn, and kLeader and
    /// kBoss are added for each group leader or boss killed.
    /// </summary>
    public int kTomb;
    public int kLeader;
    public int kBoss;

    public float totalScore;

    public float survivalScore;
    public StarRatingCollectiveData scores;
    public StarRatingDynamicParameters parameters;

    public int savedNormalStar;
    public int savedEliteStar;
    public int savedChallengeStar;

    public int curNormalStar = 0;
    public int curEliteStar = 0;
    public int curChallengeStar = 0;

    private int deadTimes = 0;
    private float duration = 0f;
    private int damageTaken = 0;
    /// <summary>
    /// Combo lengths reported by OnComboStop, plus the running combo that SettleScore adds. Init
    /// creates a fresh list.
    /// </summary>
    private List<int> comboList;
    private int ballDrop = 0;
    private int directHitAmount = 0;

    private int score_fastKillingTomb = 0;
    private int score_killingLeader = 0;
    private int score_killingBoss = 0;

    #region Score Calculation

    /// <summary>
    /// Init runs before the subscriptions, so the counters start at zero each time the component is
    /// enabled.
    /// </summary>
    void OnEnable() {
        Init();
        DamagableHeroLogic.OnHeroDead += HandleHeroDead;
        DamagableHeroLogic.OnHeroDamaged += HandleOnHeroDamaged;
        ComboManager.OnComboStop += HandleCombo;
        PinballGameLogic.OnBallOutOfBounds += HandleBallDrop;
        PinballGameLogic.OnBallHitObject += PinballGameLogic_OnBallHitObject;
        DamagableLogic.OnDamagableObjectDie += DamagablePropLogic_OnDamagableObjectDie;
    }

    /// <summary>
    /// The events are static, so unsubscribing here stops them calling into a disabled or destroyed
    /// component.
    /// </summary>
    void OnDisable() {
        DamagableHeroLogic.OnHeroDead -= HandleHeroDead;
        DamagableHeroLogic.OnHeroDamaged -= HandleOnHeroDamaged;
        ComboManager.OnComboStop -= HandleCombo;
        PinballGameLogic.OnBallOutOfBounds -= HandleBallDrop;
        PinballGameLogic.OnBallHitObject -= PinballGameLogic_OnBallHitObject;
        DamagableLogic.OnDamagableObjectDie -= DamagablePropLogic_OnDamagableObjectDie;
    }

    private void HandleOnHeroDamaged(Hero hero, CalculatedDamageData damage)
    {
        // Current monster defeat and star rating only available in tutorial level
        if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.prologueLevel)
            return;

        // Any hit under 60 counts 1 point. Otherwise the share of current hp decides: 100 damage
        // against 400 hp is 0.25 and counts 2, while 150 (0.375) counts 3.
        float damagePercentage = damage.damage / hero.GetAttribute(AttributeType.hp).CurrentValue;
        if (damage.damage < 60) {
            damageTaken += 1;
        } else if (damagePercentage < 0.2f) {
            damageTaken += 1;
        } else if (damagePercentage < 0.3f) {
            damageTaken += 2;
        } else {
            damageTaken += 3;
        }
    }

    private void HandleHeroDead(Hero hero)
    {
        // Current monster defeat and star rating only available in tutorial level
        if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.prologueLevel)
            return;

        deadTimes ++;
    }

    private void HandleCombo(int count)
    {
        comboList.Add(count);
    }

    private void HandleBallDrop(PinballGameLogic pg)
    {
        // Current monster defeat and star rating only available in tutorial level
        if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.prologueLevel)
            return;

        // Drops of clone balls are not counted.
        if (!pg.IsClone)
            ballDrop ++;
    }

    private void PinballGameLogic_OnBallHitObject(PinballGameLogic pinball, GameObject target, Vector3 hitPosition, bool isDirectShoot)
    {
        if (isDirectShoot)
            directHitAmount ++;
    }

    private void DamagablePropLogic_OnDamagableObjectDie(DamagableLogic obj)
    {
        // Only enemy-layer deaths in survival mode earn bonuses, and one object can earn the tomb,
        // leader and boss bonuses together.
        if (obj != null && obj.gameObject != null && CustomMethods.HasLayer(obj.gameObject, GlobalSettings.enemyLayer)) {
            if (SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.survival) {
                TombLogic tomb = obj.GetComponent<TombLogic>();
                if (tomb != null) {
                    // The bonus shrinks linearly with the tomb's lifetime. Tier 2 gives a
                    // 10-second window, so a tomb broken at 4 seconds earns Lerp(0, 500, 0.6) =
                    // 300, and one broken at or after 10 seconds earns nothing.
                    int breaktime = 5 * tomb.Tier;
                    float lifetime = tomb.LifeTime;
                    if (lifetime < breaktime) {
                        int scoreGet = (int)Mathf.Lerp(0, kTomb, 1f - Mathf.Clamp01(lifetime / breaktime));
                        score_fastKillingTomb += scoreGet;
                        SingleInstance<PinballUtility>.Instance.PopupInWorldCanvas(
                            obj.transform.position + Vector3.up,
                            string.Format("+{0}", scoreGet),
                            Color.white,
                            55f
                        );
                    }
                }

                if (obj != null && obj.gameObject != null && obj.GetComponent<ZombieGroupLeader>() != null) {
                    score_killingLeader += kLeader;
                    SingleInstance<PinballUtility>.Instance.PopupInWorldCanvas(
                        obj.transform.position + Vector3.up,
                        string.Format("+{0}", kLeader),
                        Color.white,
                        55f
                    );
                }

                if (obj != null && obj.gameObject != null) {
                    ZombieLogic zombie = obj.GetComponent<ZombieLogic>();
                    if (zombie != null && zombie.isBoss) {
                        score_killingBoss += kBoss;
                        SingleInstance<PinballUtility>.Instance.PopupInWorldCanvas(
                            obj.transform.position + Vector3.up,
                            string.Format("+{0}", kBoss),
                            Color.white,
                            55f
                        );
                    }
                }


            }
        }
    }

    /// <summary>
    /// Resets the weights, counters, ratings and current star counts. It leaves parameters and the
    /// saved star counts as they are.
    /// </summary>
    public void Init()
    {
        k1 = 4000f;
        k2 = 4000f;
        k3 = 16000f;
        k4 = 0.5f;
        k5 = 15000f;
        k6 = 1f;
        k7 = 5f;
        k7a = 25;
        k8 = 10f;
        k9 = 10f;

        kTomb = 500;
        kLeader = 200;
        kBoss = 3000;

        scores = new StarRatingCollectiveData();
        comboList = new List<int>(30);
        deadTimes = 0;
        damageTaken = 0;
        ballDrop = 0;
        directHitAmount = 0;
        score_fastKillingTomb = 0;
        score_killingLeader = 0;
        score_killingBoss = 0;

        curNormalStar = 0;
        curEliteStar = 0;
        curChallengeStar = 0;
    }

    public void SettleScore()
    {
        // Level id 0 is used when there is no current level point, and 0 falls in the easy range
        // of both count-based ratings.
        int lvlId = Singleton<GlobalGameController>.Instance.currentLevelPointData == null ? 0 : Singleton<GlobalGameController>.Instance.currentLevelPointData.id;

        duration = SingleInstance<BattleController>.Instance.CurrentBattleTime;
        int zombieKilled = SingleInstance<BattleController>.Instance.ZombiesKilledAmount;
        int eliteKilled = SingleInstance<BattleController>.Instance.EliteKilledAmount;
        int masterKilled = SingleInstance<BattleController>.Instance.MasterKilledAmount;

        // The combo still running at settle time has not come through OnComboStop, so it is added
        // here when it is longer than 1.
        if (SingleInstance<BattleController>.Instance.comboManager.CurrentCombo > 1)
        {
            comboList.Add(SingleInstance<BattleController>.Instance.comboManager.CurrentCombo);
        }

        // A standard duration of zero or less falls back to 180 seconds.
        if (parameters.standardDuration <= 0f) {
            parameters.standardDuration = 180f;
        }

        if (SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.survival) {
            k1 *= 2f;
            k2 *= 5f;
            k3 *= 2f;
            k5 *= 2f;

            // Survival adds 100 seconds per unit of the tier's extra attribute multiplier, capped
            // at 600 seconds.
            parameters.standardDuration += Mathf.Min(600f, 100f * GlobalSettings.SurvivalModeZombieExtraAttributeMultiplier(Singleton<GlobalGameController>.Instance.currentSurvivalModeTier));
        }

        //*************************************************************************
        // Normal star Score calculation

        // Defeat: (1, 2, 3, 4, 5)
        float defeat = k1 / (deadTimes + 1);

        // Duration: (1, 2, 3, 4, 5)
        float timeTaken = parameters.standardDuration * k2 / (duration + 1f);

        // Damage Taken (Based on bounce) (1, 2, 3, 4, 5)
        float damege = k3 / (damageTaken + 2f);

        // combos
        float achieve = 0f;
        // Each combo adds k4 * count^2 * 100 / (count + 100). With k4 at 0.5, a 10-hit combo adds
        // about 45.5.
        for (int i = 0; i < comboList.Count; i++)
        {
            int count = comboList[i];
            float curve = 100f / (count + 100);
            achieve += k4 * count * count * curve;
        }

        // ball drop (1, 2, 3, 4, 5)
        float ballDep = k5 / (ballDrop + 3);

        //*************************************************************************
        // Additional survival star Score Calculation

        // kill zombie 
        float killEnemy = k6 * zombieKilled;

        // kill elite
        float killElite = k7 * eliteKilled;

        // kill master
        float killMaster = k7a * masterKilled;

        // direct hit score
        float directHitScore = k9 * directHitAmount;

        //*************************************************************************
        // Rating generation
        scores.rating_deadTimes = CalculateDeadtimeRating(deadTimes);
        // timeTaken equals k2 when the battle lasted standardDuration - 1 seconds. With 180 and
        // 4000, 179 seconds rates A, while 239 seconds gives 3000, a ratio of 0.75, which rates C.
        scores.rating_duration = CalculateRating(timeTaken, k2);
        scores.rating_damageTaken = CalculateRating(damege, k3 / 3f);

        // The combo ceiling grows with kills: 10 kills with k4 at 0.5 give min(25, 1000) + 50 =
        // 75, which is then divided by the stage count.
        float achieveMax = Mathf.Clamp(zombieKilled * zombieKilled * k4 * 0.5f, 0f, zombieKilled * 100) + zombieKilled * 5f;
        achieveMax /= SingleInstance<BattleController>.Instance.Stages.Count;
        scores.rating_combo = CalculateRating(achieve, achieveMax);

        scores.rating_ballDrop = CalculateRating(ballDep, k5 / 3f);
        // With no zombies killed the maximum is 0, so any direct hit gives an infinite ratio and
        // rates A, while no direct hits give NaN and rate E.
        scores.rating_directHit = CalculateRating(directHitAmount, 0.1f * zombieKilled);

        totalScore = defeat + timeTaken + damege + achieve + ballDep;
        // survivalScore leaves out the duration term and adds the kill counts, direct hits and
        // survival kill bonuses.
        survivalScore = defeat + damege + achieve + ballDep + killEnemy + killElite + killMaster + directHitScore + score_fastKillingTomb + score_killingLeader + score_killingBoss;

        // Star rating calculation
        scores.rating_damageTaken = CalculateDamageTakenRating(damageTaken, lvlId);
        // The damage and ball-drop ratings are rebuilt from raw counts and level id, replacing the
        // ratio-based values set above.
        scores.rating_ballDrop = CalculateBallDropRating(ballDrop, lvlId);

        defeat = GetScoreFromRating(scores.rating_deadTimes);
        timeTaken = GetScoreFromRating(scores.rating_duration);
        damege = GetScoreFromRating(scores.rating_damageTaken);
        ballDep = GetScoreFromRating(scores.rating_ballDrop);
        // totalScore comes from the dead-time, duration, damage and ball-drop ratings only, each
        // worth (5 - (int)rating) * 1000.
        totalScore = defeat + timeTaken + damege + ballDep;
    }

    private StarRatingCollectiveData.Rating CalculateDeadtimeRating(int _deadTimes)
    {
        // Zero deaths rate A, each further death drops one grade, and four or more rate E.
        if (_deadTimes == 0) return StarRatingCollectiveData.Rating.A;
        else if (_deadTimes == 1) return StarRatingCollectiveData.Rating.B;
        else if (_deadTimes == 2) return StarRatingCollectiveData.Rating.C;
        else if (_deadTimes == 3) return StarRatingCollectiveData.Rating.D;
        return StarRatingCollectiveData.Rating.E;
    }

    private StarRatingCollectiveData.Rating CalculateDamageTakenRating(int damage, int levelId)
    {
        int easyModule = 0;
        // Easy levels raise every threshold by 2. On level 3, 5 damage points rate B instead of C.
        if (levelId <= EASY_CONDITION_LVLID_THRESHOLD && CustomMethods.FindIndexInArray(EASY_CONDITION_LVLID_EXCEPTIONS, levelId) < 0) {
            easyModule = 2;
        }

        if (damage <= 2 + easyModule) return StarRatingCollectiveData.Rating.A;
        else if (damage <= 4 + easyModule) return StarRatingCollectiveData.Rating.B;
        else if (damage <= 6 + easyModule) return StarRatingCollectiveData.Rating.C;
        else if (damage <= 8 + easyModule) return StarRatingCollectiveData.Rating.D;
        return StarRatingCollectiveData.Rating.E;
    }

    private StarRatingCollectiveData.Rating CalculateBallDropRating(int ballDropTimes, int levelId)
    {
        int easyModule = 0;
        // The limit here is 16, not EASY_CONDITION_LVLID_THRESHOLD, so level 16 gets easy
        // ball-drop thresholds but normal damage thresholds. Levels 8 and 15 are excluded from
        // both.
        if (levelId <= 16 && CustomMethods.FindIndexInArray(EASY_CONDITION_LVLID_EXCEPTIONS, levelId) < 0) {
            easyModule = 2;
        }
        if (ballDropTimes <= 2 + easyModule) return StarRatingCollectiveData.Rating.A;
        else if (ballDropTimes <= 4 + easyModule) return StarRatingCollectiveData.Rating.B;
        else if (ballDropTimes <= 6 + easyModule) return StarRatingCollectiveData.Rating.C;
        else if (ballDropTimes <= 8 + easyModule) return StarRatingCollectiveData.Rating.D;
        return StarRatingCollectiveData.Rating.E;
    }

    private StarRatingCollectiveData.Rating CalculateRating(float realScore, float maxScore)
    {
        // Grades the ratio to maxScore. 0.85 rates B, exactly 0.9 also rates B because each test
        // is strict, and NaN fails every test and rates E.
        float percentage = realScore / maxScore;
        if (percentage > 0.9f) return StarRatingCollectiveData.Rating.A;
        else if (percentage > 0.8f) return StarRatingCollectiveData.Rating.B;
        else if (percentage > 0.6f) return StarRatingCollectiveData.Rating.C;
        else if (percentage > 0.4f) return StarRatingCollectiveData.Rating.D;
        return StarRatingCollectiveData.Rating.E;
    }

    private int GetScoreFromRating(StarRatingCollectiveData.Rating rating)
    {
        return (5 - (int)rating) * SCORE_PER_RATING;
    }
    #endregion
}
