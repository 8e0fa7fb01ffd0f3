/*
 * Tracks the current combo, raises static events when it grows or ends, and resets it on events
 * that break a streak, such as the hero taking damage, the main ball leaving bounds or retrieved,
 * and stage start or finish. Each reset also feeds quest progress and running statistics before
 * the value is zeroed. The handlers are attached in OnEnable and detached in OnDisable, so
 * disabling the component stops all combo tracking.
 */
using UnityEngine;

public class ComboManager : MonoBehaviour
{
    public delegate void ComboEvent(int currentCombo);

    public static event ComboEvent OnComboAdded;
    public static event ComboEvent OnComboStop;

    /// <summary>
    /// AddCombo never lets the combo go above this value.
    /// </summary>
    public int maxCombo = 999;

    private int currentCombo;

    public int CurrentCombo
    {
        get
        {
            return currentCombo;
        }
        set
        {
            currentCombo = value;
        }
    }

    public float EnergyRateMultiplier
    {
        get
        {
            // Integer arithmetic: a combo of 60 gives 220 / 100, which is 2.
            return (100 + currentCombo * 2) / 100;
        }
    }

    public float GoldRateMultiplier
    {
        get
        {
            // Integer division clamped to 1 through 8: a combo of 120 gives 2, and any combo of
            // 400 or more gives 8.
            return Mathf.Clamp(currentCombo / 50, 1f, 8f);
        }
    }

    public float averageCombo;
    public int mediumComboCount;
    public int highComboCount;
    private CustomAttribute extraAttackMultiplier;
    public int highestCombo;

    public CustomAttribute ExtraAttackMultiplier
    {
        get
        {
            // The base value is recomputed on every read: a combo of 25 gives 2 times
            // comboAdditionalDamage.
            extraAttackMultiplier.BaseValue = (currentCombo / 10) * GlobalSettings.comboAdditionalDamage;
            return extraAttackMultiplier;
        }
    }

    public float CurrentComboRewardMultiplier
    {
        get
        {
            // Only these exact counts give a bonus; a combo of 21 returns 1.
            if(currentCombo == 20)
            {
                return 5;
            }
            else if(currentCombo == 50)
            {
                return 20;
            }
            else if(currentCombo == 100)
            {
                return 50;
            }
            return 1;
        }
    }

    void OnEnable()
    {
        BattleController.OnBattleOver += BattleController_OnBattleOver;
        BattleController.OnStageStart += HandleOnLevelStart;
        BattleController.OnStageFinished += HandleOnLevelFinished;
        PinballGameLogic.OnBallOutOfBounds += OnBallOutOfBounds;
        PinballGameLogic.OnBallRetrieved += PinballGameLogic_OnBallRetrieved;
        DamagableHeroLogic.OnHeroDamaged += DamagableHeroLogic_OnHeroDamaged;
    }

    void OnDisable()
    {
        BattleController.OnBattleOver -= BattleController_OnBattleOver;
        BattleController.OnStageStart -= HandleOnLevelStart;
        BattleController.OnStageFinished -= HandleOnLevelFinished;
        PinballGameLogic.OnBallOutOfBounds -= OnBallOutOfBounds;
        PinballGameLogic.OnBallRetrieved -= PinballGameLogic_OnBallRetrieved;
        DamagableHeroLogic.OnHeroDamaged -= DamagableHeroLogic_OnHeroDamaged;
    }

    void Awake()
    {
        // The attribute is created here so that the ExtraAttackMultiplier getter has an instance
        // to update.
        extraAttackMultiplier = new CustomAttribute();
    }

    void OnBallOutOfBounds(PinballGameLogic pinball)
    {
        // Clone balls leaving the field do not break the combo; only the main ball does.
        if (!pinball.IsClone)
        {
            ResetCombo();
        }
    }

    void HandleOnFlipperHitBall(FlipperPhysicalLogic sender, PinballPhysicalLogic ball, ShipItemSlot slot)
    {
        ResetCombo();
    }

    void HandleOnLevelFinished(int curLevel)
    {
        ResetCombo();
    }

    void HandleOnLevelStart(int curLevel)
    {
        ResetCombo();
    }

    void BattleController_OnBattleOver(int arg1, bool arg2)
    {
        currentCombo = 0;
        ResetCombo();
        // Disabling runs OnDisable, which detaches every handler until the component is enabled
        // again.
        enabled = false;
    }

    void PinballGameLogic_OnBallRetrieved(PinballGameLogic obj)
    {
        ResetCombo();
    }

    void DamagableHeroLogic_OnHeroDamaged(Hero hero, CalculatedDamageData damageData)
    {
        ResetCombo();
    }

    public void AddCombo(int amount = 1)
    {
        currentCombo += amount;

        if(currentCombo > maxCombo)
        {
            currentCombo = maxCombo;
        }

        if(currentCombo > highestCombo)
        {
            // highestCombo is never lowered by resets, so it keeps the best combo seen.
            highestCombo = currentCombo;
        }

        if (OnComboAdded != null)
        {
            OnComboAdded(currentCombo);
        }
    }

    public void ResetCombo()
    {
        // Quests are advanced with the value that is ending, before it is cleared.
        Singleton<QuestPool>.Instance.advanceComboQuests(currentCombo);

        // A combo of 0 or 1 ends without raising OnComboStop.
        if (OnComboStop != null && currentCombo > 1)
        {
            OnComboStop(currentCombo);
        }

        if(averageCombo == 0)
        {
            averageCombo = currentCombo;
        }
        else
        {
            // Not a true mean: each new value weighs half, so an average of 10 followed by a combo
            // of 30 gives 20, and a reset at 0 halves it.
            averageCombo = (averageCombo + currentCombo) / 2f;
        }

        if (currentCombo >= 20 && currentCombo < 50)
        {
            mediumComboCount++;
        }

        if(currentCombo >= 50)
        {
            highComboCount++;
        }

        // Zeroing comes last so that quests, listeners and statistics all see the combo that just
        // ended.
        currentCombo = 0;
    }
}
