/*
 * Puts the owner's ball into a timed slash mode. CastSkillBegan starts or extends the timer and
 * subscribes to the static PinballGameLogic hit and miss events. SkillCoroutine counts the timer
 * down, keeps the ball effect on the ball, and then calls CastSkillOver, which hides the effect
 * and unsubscribes. Each direct hit by the owner's ball on an enemy spawns a slash effect. The hit
 * either kills the target and extends the timer, or, if the target's MaxHP reaches the threshold,
 * deals the threshold as damage; a missed direct shot ends the mode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class UltimateSkill_Laijutsu : UltimateSkill
{
    [Header("Laijutsu")]
    public GameObject fx_slash;
    public GameObject fx_ball;
    public int baseLargeZombieHpThreshold = 500;
    public int largeZombieHpTresholdIncrement = 500;
    /// <summary>
    /// Example: with the defaults, level 1 gives 500 and level 3 gives 500 + 2 * 500 = 1500.
    /// </summary>
    int LargeZombieHpTreshold { get { return baseLargeZombieHpThreshold + (level - 1) * largeZombieHpTresholdIncrement; } }

    public int extraDurationPerKill= 2;
    public int maxExtraDuration= 20;
    private GameObject fx_ball_instance;
    private CalculatedDamageData damageToLargeZombie;
    int energyCharged = 1;
    PinballGameLogic pinball;
    /// <summary>
    /// Seconds of extension granted during this cast, checked against maxExtraDuration.
    /// </summary>
    int extraDurationCount = 0;
    /// <summary>
    /// Expected to be "Target"
    /// </summary>
    /// <param name="target"></param>
    public override void CastSkillBegan(GameObject target, Vector3 position)
    {
        if (!isActive)
        {
            extraDurationCount = 0;
            pinball = owner.MyGameObject.GetComponent<HeroLogic>().MyBall;
            timer = Duration;

            base.CastSkillBegan(target, position);
            // The effect object is made once and then re-enabled on later casts.
            if (fx_ball_instance == null&&fx_ball!=null)
            {
                fx_ball_instance = GameObject.Instantiate(fx_ball);
            }
            else if(fx_ball_instance!=null)
            {
                fx_ball_instance.SetActive(true);
            }
            // These events are static and fire for every ball, so the handlers compare the ball
            // with pinball, and CastSkillOver must remove them.
            PinballGameLogic.OnBallHitObject += PinballGameLogic_OnBallHitObject;
            PinballGameLogic.OnBallMissDirectShoot += PinballGameLogic_OnBallMissDirectShoot;
        }
        else
        {
            // Recasting while active adds a full Duration to the remaining time instead of
            // restarting it.
            timer += Duration;
        }
    }
    protected override IEnumerator SkillCoroutine()
    {
        yield return null;
        yield return new WaitUntil(() =>
        {
            if (timer < 0)
            {
                return true;
            }
            timer -= Time.deltaTime;
            if (fx_ball_instance != null)
            {
                fx_ball_instance.transform.position = pinball.transform.position;
            }
            return false;
        });
        CastSkillOver();
    }
    public override void CastSkillOver()
    {
            base.CastSkillOver();
        if (fx_ball_instance != null)
        {
            fx_ball_instance.SetActive(false);
        }
        PinballGameLogic.OnBallHitObject -= PinballGameLogic_OnBallHitObject;
        PinballGameLogic.OnBallMissDirectShoot -= PinballGameLogic_OnBallMissDirectShoot;
    }
    
    private void PinballGameLogic_OnBallHitObject(PinballGameLogic _pinball, GameObject target, Vector3 hitPosition, bool isDirectShoot)
    {
        if (!isDirectShoot)
            return;
        if(pinball==_pinball)
        {
            if (CustomMethods.HasLayer(target, GlobalSettings.enemyLayer))
            {
                var comp = target.GetComponent<IHealth>();

                //create slash fx instance L2                
                var dir = target.transform.position - pinball.transform.position;
                dir.y = 0;
                SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_slash, target.transform.position + Vector3.up, 
                    Quaternion.LookRotation(dir, Vector3.up));

                // Example at level 1: an enemy with 800 MaxHP takes 500 damage, while one with 300
                // MaxHP takes CalculatedDamageData.Max.
                if (comp.MaxHP >= LargeZombieHpTreshold)//L1
                {
                    damageToLargeZombie.damage = LargeZombieHpTreshold;
                    ExecuteEvents.Execute<IOnAppyDamage>(target,
                        null,
                        (x, y) => x.OnApplyDamage(damageToLargeZombie, true));
                }
                else
                {
                    // With the defaults, each small kill adds 2 seconds until 20 have been added,
                    // so at most 10 kills extend the mode. The check runs before the addition, so
                    // an increment that does not divide the cap can pass it once.
                    if (extraDurationCount < maxExtraDuration)
                    {
                        timer += extraDurationPerKill;
                        extraDurationCount += extraDurationPerKill;
                    }
                    ExecuteEvents.Execute<IOnAppyDamage>(target,
                        null,
                        (x, y) => x.OnApplyDamage(CalculatedDamageData.Max, true));
                }                
            }
        }
    }
    private void PinballGameLogic_OnBallMissDirectShoot(PinballGameLogic _pinball)
    {
        if (pinball == _pinball)
        {
            // A missed direct shot by the owner's ball ends the mode at once, even with time left.
            CastSkillOver();
        }
    }
}
