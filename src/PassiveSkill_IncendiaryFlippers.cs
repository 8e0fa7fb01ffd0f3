/*
 * Sets the flippers on fire and makes each flipper hit burn the zombie it strikes. On enable it
 * subscribes to battle start and to the flipper-hit event, and it sets up at once if a battle
 * controller already exists. Setup parents a flame attachment to each flipper and adds a fire
 * material, and a flag keeps it from running twice until OnDisable undoes it. Each hit adds a burn
 * effect and a flame attachment to the zombie, and from level 3 it also raises the hit's damage,
 * more so against Nature zombies at level 5.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class PassiveSkill_IncendiaryFlippers : PassiveSkill
{
    [Header("Level 1-5")]
    public float baseBurningDuration;
    public float burningDurationIncreasePerLevel;
    [Header("Level 3-5")]
    public float baseFlipperDamageBonusScale;
    public float flipperDamageBonusScalePerLevel;
    [Header("Level 5")]
    public float bonusDamageToNatureElem;
    [Header("FX")]
    public GameObject flipperAttachment;
    public GameObject zombieAttachment;
    public Material flipperFireMaterial;
    protected float calculatedBurningDuration;
    protected float calculatedFlipperBonus;
    protected FlipperPhysicalLogic fpl_left;
    protected FlipperPhysicalLogic fpl_right;
    protected GameObject fxInstanceLeft;
    protected GameObject fxInstanceRight;
    protected ChangeMaterialLogic cml_left;
    protected ChangeMaterialLogic cml_right;
    private bool initialized;

    public override int Level
    {
        get
        {
            return base.Level;
        }
        set
        {
            base.Level = value;
            // For example, base 3, per-level 1 and level 4 give 6 seconds of burning.
            calculatedBurningDuration = baseBurningDuration + burningDurationIncreasePerLevel * (value - 1);
            if (value >= 3)
            {
                // Only the per-level term is scaled by the element attack, not the base. For example,
                // base 5, per-level 2, level 5 and element attack 10 give 5 + 2 * 2 * 10 = 45.
                calculatedFlipperBonus = baseFlipperDamageBonusScale + flipperDamageBonusScalePerLevel * (value - 3) * owner.GetAttribute(CharacterAttributeName.ElementAttack).CurrentValue;
            }
            else
            {
                calculatedFlipperBonus = 0f;
            }
        }
    }

    private void OnEnable()
    {
        BattleController.OnBattleBegan += new Action(onBattleBegan);
        FlipperGameLogic.beforeFlipperHitZombie += new FlipperGameLogic.BeforeFlipperHitZombie(beforeFlipperHitZombie);
        if (SingleInstance<BattleController>.Instance != null)
        {
            initIncendiaryFlippers();
        }
    }

    private void OnDisable()
    {
        // Removing with a new delegate works because delegates compare equal by target and method.
        BattleController.OnBattleBegan -= new Action(onBattleBegan);
        FlipperGameLogic.beforeFlipperHitZombie -= new FlipperGameLogic.BeforeFlipperHitZombie(beforeFlipperHitZombie);
        Destroy(fxInstanceLeft);
        Destroy(fxInstanceRight);
        cml_left.removeMaterial(flipperFireMaterial);
        cml_right.removeMaterial(flipperFireMaterial);
        initialized = false;
        // Clearing fpl_left makes the next setup take the full branch again, rebuilding the
        // attachments and materials that were just removed.
        fpl_left = null;
    }

    private void onBattleBegan()
    {
        initIncendiaryFlippers();
    }

    public void initIncendiaryFlippers()
    {
        // Guards against a second setup when both OnEnable and the battle start event call this.
        if (initialized)
        {
            return;
        }
        if (fpl_left == null || fpl_right == null)
        {
            fpl_left = SingleInstance<BattleController>.Instance.Ship.leftFlipper;
            fpl_right = SingleInstance<BattleController>.Instance.Ship.rightFlipper;
            cml_left = fpl_left.GetComponent<ChangeMaterialLogic>();
            cml_right = fpl_right.GetComponent<ChangeMaterialLogic>();
            GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(flipperAttachment);
            // Reset to the flipper's origin after parenting, so the attachment moves with the
            // flipper.
            gameObject.transform.SetParent(fpl_left.transform);
            gameObject.transform.localScale = Vector3.one;
            gameObject.transform.localPosition = Vector3.zero;
            gameObject.transform.localRotation = Quaternion.identity;
            fxInstanceLeft = gameObject;
            gameObject = UnityEngine.Object.Instantiate<GameObject>(flipperAttachment);
            gameObject.transform.SetParent(fpl_right.transform);
            gameObject.transform.localScale = Vector3.one;
            gameObject.transform.localPosition = Vector3.zero;
            gameObject.transform.localRotation = Quaternion.identity;
            fxInstanceRight = gameObject;
            cml_left.addMaterial(flipperFireMaterial);
            cml_right.addMaterial(flipperFireMaterial);
        }
        initialized = true;
    }

    private void beforeFlipperHitZombie(FlipperGameLogic flipper, GameObject zombie, ref CalculatedDamageData damageData, ref Vector3 kickZombieDirection, ref float kickZombieForce)
    {
        if (ExecuteEvents.CanHandleEvent<IEffectable>(zombie))
        {
            BattleEffect battleEffect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.burn, owner);
            battleEffect.param.duration = calculatedBurningDuration;
            battleEffect.param.initDegree = 1f;
            if (battleEffect != null)
            {
                ExecuteEvents.Execute<IEffectable>(zombie, null, (x, y) => x.Add(battleEffect, false));
            }
        }
        // Searches the zombie's direct children for one named like the prefab and adds a flame
        // only if none is found.
        if (zombie.transform.Find(zombieAttachment.name) == null)
        {
            GameObject gameObject = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(zombieAttachment, zombie.transform.position + Vector3.up, Quaternion.identity);
            gameObject.transform.SetParent(zombie.transform);
            // Placed one unit above the zombie's origin in its local space once it is parented.
            gameObject.transform.localPosition = Vector3.up;
        }
        if (Level >= 3)
        {
            // For example, 30 damage plus a bonus of 45 gives 75; damageData is passed by ref, so
            // the change reaches the caller.
            damageData.damage = (int)(damageData.damage + calculatedFlipperBonus);
            if (Level >= 5 && zombie.GetComponent<ZombieLogic>().ZombieInstance.Element == ElementType.Nature)
            {
                // Scales the total that already includes the flat bonus; with a bonus of 0.5, 75
                // becomes 75 + 37 = 112.
                damageData.damage += (int)(damageData.damage * bonusDamageToNatureElem);
            }
        }
    }
}
