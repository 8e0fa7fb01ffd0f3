/*
 * Wraps the hero's ball in a lightning saber for a set time. The saber, created from a prefab,
 * follows the ball every frame and is shown only while the ball is active and on the ground.
 * Recasting while active adds another Duration to the remaining timer. While active, any
 * clone-ball modifier stops spawning and its current clone is removed; spawning is turned back on
 * at the end. Levels set through the Level setter add duration and turn on the direct-shot pull of
 * nearby zombies (level 3+) and buff clearing (level 5+).
 */
using System.Collections;
using UnityEngine;

public class UltimateSkill_LightningSaber : UltimateSkill
{
    #region var
    [Header( "Lightning Saber" )]
    public int durationIncrement = 1;
    public float baseRadius = 4f;
    public float radiusIncrement = 0.5f;
    public float baseDamageMultiplier = 0.8f;
    public float damageIncrement = 0.15f;
    public float suckForce = 2000000f;
    public int baseSuckRadius = 2;
    public int suckRadiusIncrement = 1;

    [Header( "Lvl3+ Suck nearby enemies" )]
    public bool suckZombiesOnBullseye = false;
    [Header( "Lvl5+ Clear zombie buff" )]
    public bool canClearZombieBuffs = false;

    public GameObject saberPrefab;

    LightningSaber saberInstance;
    PinballGameLogic mainBall;
    PinballPhysicalLogic mainBallPhysics;

    BallModifier_Clone ballModTwin;

    /// <summary>
    /// Radius at level 5 with the defaults is 4 + 0.5 * 4 = 6.
    /// </summary>
    float saberModeRadius { get { return ( baseRadius + radiusIncrement * ( level - 1 ) ); } }
    /// <summary>
    /// Level 3 gives 0.8 + 0.15 * 2 = 1.1.
    /// </summary>
    float DamageMultiplier { get { return ( baseDamageMultiplier + damageIncrement * ( level - 1 ) ); } }
    /// <summary>
    /// Counted from level 3: level 3 gives 2 and level 5 gives 4; below level 3 it shrinks, down to
    /// 0 at level 1 with the defaults.
    /// </summary>
    int SuckRadius { get { return ( baseSuckRadius + suckRadiusIncrement * ( level - 3 ) ); } }
    #endregion

    #region unity callback
    void OnDisable()
    {
        // Detaches the static event so a disabled component gets no more hit callbacks.
        PinballGameLogic.OnBallHitObject -= PinballGameLogic_OnBallHitObject;
    }
    #endregion

    #region protected method
    protected override IEnumerator SkillCoroutine()
    {
        yield return null;
        // The timer starts one frame after activation; a recast adds to this same field.
        timer = Duration;
        yield return new WaitUntil( () =>
        {
            if( timer < 0 )
            {
                return true;
            }
            timer -= Time.deltaTime;
            // The saber follows the ball even while hidden, so it appears in place when shown
            // again.
            saberInstance.transform.position = mainBall.transform.position;
            // Shown when the ball is active and grounded, hidden when the ball is inactive or
            // airborne.
            if( mainBall.gameObject.activeSelf && !saberInstance.gameObject.activeSelf && mainBallPhysics.IsOnGround )
            {
                saberInstance.gameObject.SetActive( true );
            }
            else if( !mainBall.gameObject.activeSelf || !mainBallPhysics.IsOnGround )
            {
                if( saberInstance.gameObject.activeSelf )
                {
                    saberInstance.gameObject.SetActive( false );
                }
            }
            return false;
        } );
        CastSkillOver();
    }
    #endregion

    #region public
    public override int Level
    {
        get
        {
            return base.Level;
        }

        set
        {
            base.Level = value;
            // Adds (level - 1) * durationIncrement to the current duration on each assignment;
            // setting level 4 with increment 1 adds 3.
            duration += ( level - 1 ) * durationIncrement;
            // These flags are only ever turned on here, never back off.
            if( level >= 3 )
            {
                suckZombiesOnBullseye = true;
            }
            if( level >= 5 )
            {
                canClearZombieBuffs = true;
            }
        }
    }

    public override void CastSkillBegan( GameObject target, Vector3 position )
    {
        if( !isActive )
        {
            base.CastSkillBegan( target, position );

            mainBall = owner.MyGameObject.GetComponent<HeroLogic>().MyBall;
            mainBallPhysics = mainBall.GetComponent<PinballPhysicalLogic>();
            // Stops the clone modifier from spawning and removes its current clone; CastSkillOver
            // turns spawning back on.
            if( mainBall.m_Modifier != null && mainBall.m_Modifier is BallModifier_Clone )
            {
                ballModTwin = (BallModifier_Clone)mainBall.m_Modifier;
                GameObject twinBallGo = ballModTwin.CloneBall;
                ballModTwin.canSpawnClone = false;
                if( twinBallGo != null )
                {
                    twinBallGo.GetComponent<PinballGameLogic>().OnDisappear();
                }
            }

            // CastSkillOver destroys the saber and clears the field, so each new activation makes
            // a fresh one with the radius and damage of the current level.
            if( saberPrefab != null && saberInstance == null )
            {

                GameObject go = Instantiate( saberPrefab, mainBall.transform.position, Quaternion.identity );
                if( go != null )
                {
                    saberInstance = go.GetComponent<LightningSaber>();
                    saberInstance.Initialize( saberModeRadius, owner, mainBall.transform, DamageMultiplier );
                    saberInstance.canClearZombieBuffs = canClearZombieBuffs;
                }
            }
            try
            {
                // A missing DamagableLogic causes a NullReferenceException here, which is
                // swallowed so the cast goes on.
                owner.MyGameObject.GetComponent<DamagableLogic>().isDamagable = true;
            }
            catch( System.NullReferenceException )
            {
            }


            PinballGameLogic.OnBallHitObject += PinballGameLogic_OnBallHitObject;
        }
        else
        {
            //just increase duration
            timer += Duration;
        }

    }

    public override void CastSkillOver()
    {
        // Unsubscribes before the isActive check, so every call detaches the handler.
        PinballGameLogic.OnBallHitObject -= PinballGameLogic_OnBallHitObject;
        if( !isActive )
        {
            return;
        }
        base.CastSkillOver();

        if( ballModTwin != null )
        {
            ballModTwin.canSpawnClone = true;
        }

        if( saberInstance != null )
        {
            Destroy( saberInstance.gameObject );
            saberInstance = null;
        }
    }

    void PinballGameLogic_OnBallHitObject( PinballGameLogic pinball, GameObject target, Vector3 hitPosition, bool isDirectShoot )
    {
        // Any pinball's direct shot triggers the pull, not only the main ball.
        if( suckZombiesOnBullseye )
        {
            if( isDirectShoot )
            {
                for( int i = 0; i < SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count; i++ )
                {
                    GameObject nearby = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies[i];
                    if( nearby == target )
                    {
                        continue;
                    }
                    ZombieLogic nearbyLogic = nearby.GetComponent<ZombieLogic>();
                    Rigidbody nearbyRigidbody = nearby.GetComponent<Rigidbody>();
                    // Skips zombies that are bosses, have no ZombieLogic or have no Rigidbody.
                    if( nearbyLogic == null || nearbyLogic.isBoss || nearbyRigidbody == null )
                    {
                        continue;
                    }

                    // Compares squared horizontal distances to avoid a square root: SuckRadius 2
                    // means within 4 squared units.
                    float sqrDist = CustomMethods.GetSquaredHorizontalDistance( nearby.transform.position, pinball.transform.position );
                    if( sqrDist < SuckRadius * SuckRadius )
                    {
                        Vector3 direction = pinball.transform.position - nearby.transform.position;
                        // The pull is horizontal only; a zombie exactly under the ball normalizes
                        // to a zero vector and gets no force.
                        direction.y = 0;
                        direction.Normalize();
                        nearbyRigidbody.AddForce( direction * suckForce );
                    }
                }
            }
        }
    }
    #endregion
}
