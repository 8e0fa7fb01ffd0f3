/*
 * Runs a timed "execution" mode for the ball's next flight. Casting pulls the main ball back,
 * locks hero switching and resets an HP budget. The first ball fired from the cannon becomes the
 * tracked ball, and its z-axis force multiplier is halved. Each enemy with IHealth that the
 * tracked ball hits fires a laser visual and is then either executed outright or given capped
 * damage, and both outcomes draw down the shared budget. The mode ends when the budget drops to 1
 * or less, or when the tracked ball touches a flipper or disappears; CastSkillOver then detaches
 * the event handlers and restores the ball, animation and effects.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class UltimateSkill_LaserPistol : UltimateSkill
{
    #region var
    [Header( "Laser Pistol" )]
    public int baseMaxExecutableHp = 4000;
    public int maxExecutableHpIncrement = 4000;
    public float damageMultiplierToMaxExecuteHp = 0.3f;
    public float extraDamageMultiplierToBoss = 0.5f;
    public float laser_shootDuration = 0.1f;
    public float laser_keepDuration = 0.05f;
    public float laser_explosionDuration = 1f;
    public float laser_deadBodyShrinkSpeed = 0.95f;
    public AudioClip audio_shoot, audio_laserImpact;

    [Header( "VFX" )]
    public LineRenderer laserLineRenderer;
    public GameObject fx_laserStart, fx_laserHit, fx_laserHitExplosion;
    public EffectableObjectColorMod colorMod_execution;

    private HeroAlienSpellCaster heroAlienSpellCaster;
    private Coroutine shootLaserCoroutine;

    private int guaranteedExecutionAmount;
    private int maxGuaranteedExecutionAmount = 1;
    private int currentExecutableHp;

    private PinballGameLogic currentPinball;
    CalculatedDamageData damageData;

    /// <summary>
    /// The budget grows linearly with level: with the defaults, level 3 gives 4000 + 4000 * 2 =
    /// 12000.
    /// </summary>
    int MaxExecutableHp { get { return ( baseMaxExecutableHp + maxExecutableHpIncrement * ( level - 1 ) ); } }
    #endregion

    #region unity callback
    void Awake()
    {
        // The beam stays hidden until ShootLaserToTarget enables it for a shot.
        laserLineRenderer.enabled = false;

        if( fx_laserStart != null )
        {
            fx_laserStart.gameObject.SetActive( false );
        }
    }
    #endregion

    #region inherit
    public override void SetOwner( Character _owner )
    {
        base.SetOwner( _owner );

        heroAlienSpellCaster = _owner.MyGameObject.GetComponent<HeroAlienSpellCaster>();
        // Parenting to the caster's shootPoint keeps the muzzle effect on the hero as it turns.
        fx_laserStart.transform.SetParent( heroAlienSpellCaster.shootPoint );
        fx_laserStart.transform.localPosition = Vector3.zero;
    }

    public override void CastSkillBegan( GameObject target, Vector3 position )
    {
        // These resets run on every cast, even while already active, so a recast refills the
        // budget and the single guaranteed execution.
        currentPinball = null;
        currentExecutableHp = MaxExecutableHp;
        guaranteedExecutionAmount = maxGuaranteedExecutionAmount;

        //bring back ball
        SingleInstance<BattleController>.Instance.RetrieveBall( SingleInstance<BattleController>.Instance.MainBall, true, true );
        SingleInstance<BattleController>.Instance.canSwitchHero = false;
        if( fx_laserStart != null )
        {
            fx_laserStart.gameObject.SetActive( true );
        }

        // Handlers are subscribed only on the first activation, so a recast while active adds no
        // duplicate subscriptions.
        if( !isActive )
        {
            base.CastSkillBegan( target, position );

            FlipperPhysicalLogic.OnFlipperTouchBall += FlipperPhysicalLogic_OnFlipperTouchBall;
            CannonLogic.OnCannonReleased += CannonLogic_OnCannonReleased;
            PinballGameLogic.OnBallDisappear += PinballGameLogic_OnBallDisappear;
            PinballGameLogic.OnBallHitObject += PinballGameLogic_OnBallHitObject;
        }
    }

    private void CannonLogic_OnCannonReleased( GameObject pinballGo )
    {
        // Only the first cannon release after a cast is tracked; later balls are ignored until the
        // next cast clears currentPinball.
        if( currentPinball == null )
        {
            currentPinball = pinballGo.GetComponent<PinballGameLogic>();
            // The halved value is put back to 1 in CastSkillOver.
            currentPinball.GetComponent<PinballPhysicalLogic>().zAxisFocreMultiplier = 0.5f;
        }
    }

    public override void CastSkillOver()
    {
        // Handlers are removed before the isActive check, so every call detaches them, whichever
        // event triggered the end.
        FlipperPhysicalLogic.OnFlipperTouchBall -= FlipperPhysicalLogic_OnFlipperTouchBall;
        PinballGameLogic.OnBallDisappear -= PinballGameLogic_OnBallDisappear;
        PinballGameLogic.OnBallHitObject -= PinballGameLogic_OnBallHitObject;
        CannonLogic.OnCannonReleased -= CannonLogic_OnCannonReleased;

        if( isActive )
        {
            base.CastSkillOver();

            SingleInstance<BattleController>.Instance.canSwitchHero = true;
            // Returns the caster to its normal idle animation after the aiming turns.
            ExecuteEvents.Execute<CharacterAnim>( heroAlienSpellCaster.gameObject, null, ( x, y ) => x.OnAnimIdle( IdleAnimWay.normal ) );
            if( currentPinball != null )
            {
                currentPinball.GetComponent<PinballPhysicalLogic>().zAxisFocreMultiplier = 1f;
            }
            currentPinball = null;
            laserLineRenderer.enabled = false;
            if( fx_laserStart != null )
            {
                fx_laserStart.gameObject.SetActive( false );
            }
        }
    }

    IEnumerator ShootLaserToTarget( GameObject target )
    {
        // Zeroing y keeps the turn to yaw only, so the hero never tilts toward a lower or higher
        // target.
        Vector3 dir = target.transform.position - heroAlienSpellCaster.transform.position;
        dir.y = 0;
        Quaternion lookRot = Quaternion.LookRotation( dir, Vector3.up );
        // The beam aims one unit above the target's root rather than at its feet.
        Vector3 targetPosition = target.transform.position + Vector3.up;

        // Turns the hero a step each frame with a Lerp factor of 30 * deltaTime (about 0.5 at 60
        // fps) until it is within 2 degrees of facing the target.
        yield return new WaitUntil( () =>
         {
             if( Quaternion.Angle( lookRot, heroAlienSpellCaster.transform.rotation ) < 2f )
             {
                 return true;
             }
             heroAlienSpellCaster.transform.rotation = Quaternion.Lerp( heroAlienSpellCaster.transform.rotation, lookRot, 30f * Time.deltaTime );
             return false;
         } );

        AudioManager.PlayAudio( Singleton<AudioManager>.Instance.audioSource_FX, audio_shoot, false );
        laserLineRenderer.enabled = true;
        laserLineRenderer.SetPosition( 0, heroAlienSpellCaster.shootPoint.position );

        float timer = 0;
        Vector3 endPos = heroAlienSpellCaster.shootPoint.position;
        // The beam tip moves from the shoot point to the target over laser_shootDuration; the
        // fraction timer / duration stays below 1 inside the loop.
        while( timer < laser_shootDuration )
        {
            endPos = Vector3.Lerp( heroAlienSpellCaster.shootPoint.position, targetPosition, timer / laser_shootDuration );
            laserLineRenderer.SetPosition( 1, endPos );
            timer += Time.deltaTime;
            yield return null;
        }
        AudioManager.PlayAudio( Singleton<AudioManager>.Instance.audioSource_FX, audio_laserImpact, false );
        // Snaps the tip to the exact target because the loop's last step stops short of it.
        laserLineRenderer.SetPosition( 1, targetPosition );
        SingleInstance<BattleController>.Instance.gameObjectPool.Spawn( fx_laserHit, targetPosition );

        yield return new WaitForSeconds( laser_keepDuration );
        laserLineRenderer.enabled = false;
        // Clearing the handle lets the next hit start a new shot; hits during a shot still deal
        // damage but draw no extra beam.
        shootLaserCoroutine = null;
    }

    IEnumerator ExecuteTarget( GameObject target )
    {
        // Shrinks the target each frame for up to laser_explosionDuration seconds or until it is
        // gone; with 0.95 per frame, scale falls to about 0.36 after 20 frames.
        float timer = laser_explosionDuration;
        Vector3 targetPos = target.transform.position;
        targetPos.y += 0.5f;

        while( timer > 0 && target != null && target.activeSelf )
        {
            // Tracks the target while it lives, so the explosion spawns where it was last seen.
            targetPos.Set( target.transform.position.x, target.transform.position.y + 0.5f, target.transform.position.z );
            target.transform.localScale *= laser_deadBodyShrinkSpeed;
            timer -= Time.deltaTime;
            yield return null;
        }
        // The explosion spawns even when the target was disabled or destroyed before the timer ran
        // out.
        SingleInstance<BattleController>.Instance.gameObjectPool.Spawn( fx_laserHitExplosion, targetPos, fx_laserHitExplosion.transform.rotation );
    }

    void FlipperPhysicalLogic_OnFlipperTouchBall( FlipperPhysicalLogic sender, PinballPhysicalLogic ball, ShipItemSlot slot )
    {
        if( currentPinball != null && ball.gameObject == currentPinball.gameObject )
        {
            CastSkillOver();
        }
    }

    void PinballGameLogic_OnBallDisappear( PinballGameLogic pinball )
    {
        if( pinball == currentPinball )
        {
            CastSkillOver();
        }
    }

    private void PinballGameLogic_OnBallHitObject( PinballGameLogic pinball, GameObject target, Vector3 hitPosition, bool isDirectShoot )
    {
        // Only enemy-layer objects with IHealth count, and only when hit by the tracked ball.
        if( currentPinball != null && pinball == currentPinball && target.HasLayer( GlobalSettings.enemyLayer ) )
        {
            // A target without IHealth returns here, before the laser, so it gets neither a shot
            // nor damage.
            IHealth hp = target.GetComponent<IHealth>();
            if( hp == null )
            {
                return;
            }
            if( shootLaserCoroutine == null )
            {
                shootLaserCoroutine = StartCoroutine( ShootLaserToTarget( target ) );
            }

            ZombieLogic targetLogic = target.GetComponent<ZombieLogic>();
            bool isBoss = targetLogic != null && targetLogic.isBoss;
            // Non-bosses are executed if the budget exceeds their HP or a guarantee remains.
            // Example: budget 4000, guarantee 1, zombie HP 5000 is executed and the budget drops
            // by 1200 to 2800; a next zombie with HP 3000 takes min(2800, 1200) = 1200 damage,
            // leaving 1600.
            if( ( currentExecutableHp > hp.CurrentHP || guaranteedExecutionAmount > 0 ) && !isBoss )
            {
                // Every execution uses up the guarantee, even one the budget alone could pay for,
                // so the count can go below zero.
                guaranteedExecutionAmount--;
                // A target that needed the guarantee costs a flat 30% of the max budget; an
                // affordable one costs its current HP.
                if( currentExecutableHp < hp.CurrentHP )
                {
                    currentExecutableHp -= (int)( MaxExecutableHp * damageMultiplierToMaxExecuteHp );
                }
                else
                {
                    currentExecutableHp -= hp.CurrentHP;
                }

                ExecuteEvents.Execute<IOnAppyDamage>( target, null, ( x, y ) => x.OnApplyDamage( CalculatedDamageData.Max, true ) );
                ExecuteEvents.Execute<IChangeColorMod>( target, null, ( x, y ) => x.PushColorChange( colorMod_execution ) );
                StartCoroutine( ExecuteTarget( target ) );
            }
            else
            {
                // Damage per hit is capped by both the remaining budget and 30% of the max budget.
                int totalExecuteDamage = Mathf.Min( currentExecutableHp, (int)( MaxExecutableHp * damageMultiplierToMaxExecuteHp ) );
                damageData.damage = totalExecuteDamage;
                // A boss takes half damage with the default multiplier, but the budget still drops
                // by the full unhalved amount.
                if( isBoss )
                {
                    damageData.damage = (int)( damageData.damage * extraDamageMultiplierToBoss );
                }
                ExecuteEvents.Execute<IOnAppyDamage>( target, null, ( x, y ) => x.OnApplyDamage( damageData, true ) );
                currentExecutableHp -= totalExecuteDamage;
            }

            //due to the ball bouce back and forth between boss and zombie, the skill won't be cast off if the final hit is from current bouce forward.
            if( currentExecutableHp <= 1 )
            {
                // The budget is only refilled by a new cast, so reaching 1 or less here ends this
                // use.
                CastSkillOver();
            }
        }
    }
    #endregion
}
