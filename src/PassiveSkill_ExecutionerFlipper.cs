/*
 * Lets a flipper "execute" a weakened zombie. When a flipper hit lands outside the cooldown on a
 * zombie whose HP fraction is at or below a threshold that grows with level, the hit's damage is
 * replaced by the maximum damage value and the kick force is overridden. Awake parents two axe
 * objects to the ship's flippers. An execution swings them to a fixed angle, then during the
 * cooldown Update moves their target back in one-second steps, and each frame eases the axes
 * toward that target. The timestamps start at -99 so neither the hit gate nor the cooldown blocks
 * anything at the start.
 */
using UnityEngine;

public class PassiveSkill_ExecutionerFlipper : PassiveSkill
{
    const float axeExecuteAngle = -179f;
    public AudioClip audio_execute;
    public AudioClip audio_execute2;

    [Header("Axe")]
    public GameObject left_Axe;
    public GameObject right_Axe;
    public ParticleSystem fx_left_Axe;
    public ParticleSystem fx_right_Axe;

    public float overrideKickZombieForce = 2500000f;
    public int baseCooldown = 20;
    public int cooldownReduction = -2;
    public float baseExecuteHpThreshold = 0.5f;
    public float executeHpThresholdIncrement = 0.1f;

    /// <summary>
    /// With the defaults, the cooldown drops by 2 seconds per level: 20 at level 1 and 12 at level
    /// 5.
    /// </summary>
    int Cooldown { get { return baseCooldown + (level - 1) * cooldownReduction; } }
    /// <summary>
    /// With the defaults, this is 0.5 at level 1 and 0.9 at level 5.
    /// </summary>
    float ExecuteHpTrehold { get { return baseExecuteHpThreshold + (level - 1) * executeHpThresholdIncrement; } }
    bool InCooldown { get { return (Time.time - lastExecuteTime < Cooldown); } }

    private float lastHitTime = -99f;
    private float lastExecuteTime = -99f;
    private float lastRotateAxeTime = -99f;
    private float left_Axe_initAngle = 0f;
    private float right_Axe_initAngle = 0f;
    private float currentSmooth = 10;
    public float axe_rotateSmooth = 10f;
    public float axe_rotateSmoothInCooldown = 50f;
    private Quaternion left_Axe_targetRot;
    private Quaternion right_Axe_targetRot;

    void OnEnable()
    {
        FlipperGameLogic.beforeFlipperHitZombie += BeforeFlipperHitZombie;
        left_Axe.SetActive(true);
        right_Axe.SetActive(true);
    }

    void OnDisable()
    {
        FlipperGameLogic.beforeFlipperHitZombie -= BeforeFlipperHitZombie;
        left_Axe.SetActive(false);
        right_Axe.SetActive(false);
    }

    void Awake()
    {
        left_Axe.transform.SetParent(SingleInstance<BattleController>.Instance.Ship.leftFlipper.transform);
        left_Axe.transform.localPosition = Vector3.zero;
        left_Axe.transform.localRotation = Quaternion.identity;
        left_Axe.transform.localScale = Vector3.one;
        // The local rotation was just reset to identity, so this reads 0. Both the rest pose and
        // the execute pose are measured from it.
        left_Axe_initAngle = left_Axe.transform.localRotation.eulerAngles.y;

        right_Axe.transform.SetParent(SingleInstance<BattleController>.Instance.Ship.rightFlipper.transform);
        right_Axe.transform.localPosition = Vector3.zero;
        right_Axe.transform.localRotation = Quaternion.identity;
        right_Axe.transform.localScale = Vector3.one;
        right_Axe_initAngle = right_Axe.transform.localRotation.eulerAngles.y;

        left_Axe_targetRot = left_Axe.transform.localRotation;
        right_Axe_targetRot = right_Axe.transform.localRotation;
    }

    private void Update()
    {
        if (InCooldown)
        {
            // The target is changed at most once per second, so during the cooldown the axes move
            // back in steps rather than continuously.
            if (Time.time - lastRotateAxeTime > 1f)
            {
                lastRotateAxeTime = Time.time;
                int cd = Cooldown;
                float t = Time.time - lastExecuteTime;
                // Example with cd 20: at t = 10 the amount is -90 and the target is init -269. At
                // t = 20 it is init -359, so over the cooldown the axe turns a further half circle
                // and ends almost back at rest.
                float amount = (-180f * t / cd);
                left_Axe_targetRot = Quaternion.Euler(0f, left_Axe_initAngle + axeExecuteAngle + amount, 0f);
                right_Axe_targetRot = Quaternion.Euler(0f, right_Axe_initAngle + axeExecuteAngle + amount, 0f);

                currentSmooth = axe_rotateSmoothInCooldown;
            }
        }
        else
        {
            // Outside the cooldown the target is the rest angle. currentSmooth keeps the last
            // value it was given, normally the cooldown smoothing.
            left_Axe_targetRot = Quaternion.Euler(0f, left_Axe_initAngle, 0f);
            right_Axe_targetRot = Quaternion.Euler(0f, right_Axe_initAngle, 0f);
        }

        // Quaternion.Lerp clamps its factor. With smooth 10 at 60 fps, about a sixth of the
        // remaining angle is covered each frame. A factor of 1 or more snaps the axe straight to
        // the target.
        left_Axe.transform.localRotation = Quaternion.Lerp(left_Axe.transform.localRotation, left_Axe_targetRot, currentSmooth * Time.deltaTime);
        right_Axe.transform.localRotation = Quaternion.Lerp(right_Axe.transform.localRotation, right_Axe_targetRot, currentSmooth * Time.deltaTime);
    }
    private void BeforeFlipperHitZombie(FlipperGameLogic flipper, GameObject zombie, ref CalculatedDamageData damageData, ref Vector3 kickZombieDirection, ref float kickZombieForce)
    {
        // Hits within half a second of the last accepted hit return before the timestamp is
        // updated, so a burst of contacts is judged once.
        if (Time.time - lastHitTime < 0.5f) return;
        lastHitTime = Time.time;

        IHealth health = zombie.GetComponent<IHealth>();
        // The float cast avoids integer division. For example, 90 of 200 HP is 0.45, which
        // executes at level 1 (threshold 0.5) when no cooldown is running.
        if (!InCooldown && health != null && (float)health.CurrentHP / health.MaxHP <= ExecuteHpTrehold)
        {
            lastExecuteTime = Time.time;

            // Setting the rotate time here holds off the first cooldown step for a second, so the
            // swing to the execute angle can play first.
            lastRotateAxeTime = Time.time;
            damageData.damage = CalculatedDamageData.Max.damage;
            kickZombieForce = overrideKickZombieForce;

            fx_left_Axe.Play();
            fx_right_Axe.Play();

            left_Axe_targetRot = Quaternion.Euler(0f, left_Axe_initAngle + axeExecuteAngle, 0f);
            right_Axe_targetRot = Quaternion.Euler(0f, right_Axe_initAngle + axeExecuteAngle, 0f);
            currentSmooth = axe_rotateSmooth;

            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_FX, audio_execute);
            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_FX, audio_execute2);
        }
    }
}
