/*
 * Gives the ship ice charges that absorb damage. A coroutine adds one charge every recharge
 * interval, up to a cap that grows with level. Each ship hit that has positive damage and a
 * non-null source consumes a charge and is zeroed, except hits whose source has a range-attack
 * component. From level 3 the source is also frozen, and at level 5 flipper hits on zombies gain
 * bonus damage per charge. Setup needs the battle controller, so it runs on enable if the
 * controller exists and otherwise on the battle-began event. Setup attaches ice objects to both
 * flippers, whose visible shard follows the charge count. The registered and initialized flags
 * keep repeated setup from subscribing or restarting twice until OnDisable clears them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class PassiveSkill_FrozenFlippers : PassiveSkill
{
    [Header("Level 1-5")]
    public int baseAbsorbAmount;
    public float absorbAmountPerLevel;

    public float baseTimeNeededForRecharge;
    public float timeNeededForRechargePerLevel;

    [Header("Level 3-5")]
    public float baseFrozenDuration;
    public float frozenDurationPerLevel;

    [Header("Level 5")]
    public float bonusDamagePerCharge;

    [Header("FX")]
    public GameObject flipperAttachmentLeft;
    public GameObject flipperAttachmentRight;
    public Material flipperFrostMaterial;
    public GameObject flipperLosesFX;
    public Vector3 flipperFXLossOffset;

    public override int Level
    {
        get
        {
            return base.Level;
        }
        set
        {
            base.Level = value;

            // For example, with 3 base charges, 0.5 per level and level 4, the cap is 3 +
            // floor(1.5) = 4. The derived values are only refreshed through this setter.
            calculatedAbsorbAmount = baseAbsorbAmount + Mathf.FloorToInt(absorbAmountPerLevel * (value - 1));
            calculatedTimeNeeded = baseTimeNeededForRecharge + timeNeededForRechargePerLevel * (value - 1);

            // Below level 3 the duration is set to 1. The freeze path in beforeShipSufferDamage
            // requires level 3, so it does not use that value.
            if (value >= 3)
                calculatedFrozenDuration = baseFrozenDuration + frozenDurationPerLevel * (value - 3);
            else calculatedFrozenDuration = 1;
        }
    }

    protected int currentCharges;

    protected int calculatedAbsorbAmount;
    protected float calculatedTimeNeeded;
    protected float calculatedFrozenDuration;

    protected FlipperPhysicalLogic fpl_left;
    protected FlipperPhysicalLogic fpl_right;

    protected GameObject leftFlipperFXInstance;
    protected GameObject rightFlipperFXInstance;

    protected ChangeMaterialLogic cml_left;
    protected ChangeMaterialLogic cml_right;

    private bool registered;
    private bool initialized;

    private Coroutine savedRechargeRoutine;

    private void OnEnable()
    {
        BattleController.OnBattleBegan += onBattleBegan;
        FlipperGameLogic.beforeFlipperHitZombie += beforeFlipperHitZombie;

        if (SingleInstance<BattleController>.Instance != null)
        {
            initFrozenFlippers();
        }
        else
        {
            if (savedRechargeRoutine != null) StopCoroutine(savedRechargeRoutine);
            savedRechargeRoutine = StartCoroutine(rechargeCoroutine());
        }
    }

    private void OnDisable()
    {
        BattleController.OnBattleBegan -= onBattleBegan;
        DamagableShip.beforeSufferDamage -= beforeShipSufferDamage;
        FlipperGameLogic.beforeFlipperHitZombie -= beforeFlipperHitZombie;

        // This also ends the recharge coroutine. Charges then drop to 0, and updateFlipperFX hides
        // the attachments and spawns the loss effect if they were visible.
        StopAllCoroutines();

        registered = false;
        initialized = false;

        currentCharges = 0;

        updateFlipperFX();
    }

    private IEnumerator rechargeCoroutine()
    {
        // The timer starts full, so the first charge comes one full interval after the coroutine
        // starts. Once the cap is reached, the timer keeps cycling, but the clamp in addCharge
        // holds the count.
        float timer = calculatedTimeNeeded;
        while (true)
        {
            if (timer <= 0)
            {
                addCharge();
                timer = calculatedTimeNeeded;
            }

            timer -= Time.deltaTime;
            yield return null;
        }
    }

    private void addCharge()
    {
        // If the cap is 0, the count can never rise above 0.
        currentCharges = Mathf.Clamp(currentCharges + 1, 0, calculatedAbsorbAmount);
        updateFlipperFX();
    }

    private void removeCharge()
    {
        currentCharges = Mathf.Clamp(currentCharges - 1, 0, calculatedAbsorbAmount);
        updateFlipperFX();
    }

    private void updateFlipperFX()
    {

        if (currentCharges <= 0)
        {
            //if any flipper attachment is still visible, spawn the destroy fx
            if (leftFlipperFXInstance.activeSelf || rightFlipperFXInstance.activeSelf)
            {
                // The loss effect is spawned at the ship position plus an offset, not at the
                // flippers.
                SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(flipperLosesFX,
                    SingleInstance<BattleController>.Instance.Ship.transform.position + flipperFXLossOffset, Quaternion.identity);
            }

            //always hide flipper attachments
            leftFlipperFXInstance.SetActive(false);
            rightFlipperFXInstance.SetActive(false);
        }
        else
        {
            //basic flipper fx activation
            leftFlipperFXInstance.SetActive(true);
            rightFlipperFXInstance.SetActive(true);

            //update ice shards
            updateIceChunks(leftFlipperFXInstance.transform);
            updateIceChunks(rightFlipperFXInstance.transform);
        }
    }

    private void updateIceChunks(Transform flipperFXTransform)
    {
        //if there are any charges left, show only the shard matching the charge count and the VFX children
        if (currentCharges > 0)
        {
            // The shard children must be ordered by charge count: index 0 for one charge, index 2
            // for three, and so on.
            foreach (Transform t in flipperFXTransform)
            {
                if (t.GetSiblingIndex() == currentCharges - 1 || t.name.Contains("VFX")) t.gameObject.SetActive(true);
                else t.gameObject.SetActive(false);
            }
        }
        //if no charges left, disable all shards
        else
        {
            foreach (Transform t in flipperFXTransform)
            {
                t.gameObject.SetActive(false);
            }
        }
    }


    private void onBattleBegan()
    {
        initFrozenFlippers();
    }

    private void initFrozenFlippers()
    {
        // A second call, such as from the battle-began event after setup already ran on enable,
        // returns here.
        if (initialized) return;

        if (!registered)
        {
            DamagableShip.beforeSufferDamage += beforeShipSufferDamage;
            registered = true;
        }

        // The flippers and attachments are looked up only once. After a disable and re-enable, the
        // existing attachment instances are reused.
        if (fpl_left == null || fpl_right == null)
        {
            fpl_left = SingleInstance<BattleController>.Instance.Ship.leftFlipper;
            fpl_right = SingleInstance<BattleController>.Instance.Ship.rightFlipper;

            cml_left = fpl_left.GetComponent<ChangeMaterialLogic>();
            cml_right = fpl_right.GetComponent<ChangeMaterialLogic>();

            GameObject go = Instantiate(flipperAttachmentLeft);
            leftFlipperFXInstance = go;
            go.transform.SetParent(fpl_left.transform);
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;

            go = Instantiate(flipperAttachmentRight);
            rightFlipperFXInstance = go;
            // SetParent keeps the world transform by default, so this pre-parent scale, mirrored
            // on z, is converted into the right flipper's local space. The left attachment keeps
            // its prefab scale.
            go.transform.localScale = new Vector3(0.01f, 0.01f, -0.01f);
            go.transform.SetParent(fpl_right.transform);
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
        }


        if (fpl_left != null && fpl_right != null)
        {
            // Setup always starts the battle with exactly one charge, replacing any earlier count.
            currentCharges = 1;
            updateFlipperFX();
        }

        savedRechargeRoutine = StartCoroutine(rechargeCoroutine());

        initialized = true;
    }

    private void beforeFlipperHitZombie(FlipperGameLogic flipper, GameObject zombie, ref CalculatedDamageData damageData, ref Vector3 kickZombieDirection, ref float kickZombieForce)
    {
        if (Level >= 5)
        {
            // The damage is added to itself together with the bonus, and no charge is spent.
            // Example: damage 100, bonus 0.5, element attack 20, 2 charges gives 100 + (int)(100 +
            // 20) = 220.
            damageData.damage += (int)(damageData.damage + bonusDamagePerCharge * owner.GetAttribute(CharacterAttributeName.ElementAttack).CurrentValue * currentCharges);
        }
    }

    private void beforeShipSufferDamage(DamagableShip ship, ref CalculatedDamageData damageData)
    {
        if (damageData.damage > 0 && currentCharges > 0 && damageData.source != null)
        {
            // Hits from a source with a range-attack component pass through at full damage without
            // spending a charge.
            if (damageData.source.GetComponent<BasicCharacterRangeAttack>() != null)
            {
                return;
            }
            // Before fetching an effect, this checks that the source can take IEffectable events.
            // Each freeze uses a fresh pooled frozen effect with the level's duration.
            if (Level >= 3 && ExecuteEvents.CanHandleEvent<IEffectable>(damageData.source))
            {
                BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.frozen, owner);
                effect.param.duration = calculatedFrozenDuration;
                effect.param.initDegree = 1;

                if (effect != null)
                    ExecuteEvents.Execute<IEffectable>(damageData.source, null, (x, y) => {
                        x.Add(effect);
                    });
            }

            // The damage is zeroed before the charge is removed. Spending the last charge hides
            // the attachments and spawns the loss effect.
            damageData.damage = 0;

            removeCharge();
        }
    }
}
