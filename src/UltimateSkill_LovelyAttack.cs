/*
 * Charms a share of the living zombies with flying hearts. Casting enters the QTE, stops slow
 * motion, pauses zombie behaviour and makes the owner invulnerable. It then collects charmable
 * zombies, orders them by depth (with the strongest first at higher levels) and starts one
 * staggered heart coroutine per chosen target. Each heart flies on a Bezier curve and, if the
 * skill is still active and the target alive, adds charm and exorcised effects, plus accelerate at
 * higher levels. SkillCoroutine waits out the hearts in real time, finishes the QTE, waits
 * Duration and ends the skill, which lifts invulnerability and unpauses zombies.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class UltimateSkill_LovelyAttack : UltimateSkill
{
    #region
    [Header( "Charm" )]
    public float charm_percentage_base = 0.2f;
    public float charm_percentage_growth = 0.05f;
    public int charm_duration_base = 13;
    public int charm_duration_growth = 1;
    public SkillGrowableValue_Int charm_maxAmount;
    public float heart_flytime = 0.5f;
    public float hear_spawnInterval = 0.3f;
    public float hear_spawnIntervalMax = 2f;

    [Header( "Accelerate" )]
    public int accelerate_level = 3;
    public float accelerate_value_base = 1.5f;
    public float accelerate_value_growth = 0.25f;

    [Header( "Knock down zombie on effect finished" )]
    public SkillGrowableValue_Float zombieAtkMultiplier;

    [Header( "Choose Strong Zombies" )]
    public int chooseStrong_level = 5;

    [Header( "VFX" )]
    public GameObject heart_prefab;
    public GameObject fx_hit_prefab;

    List<GameObject> charmableTargetList;
    BattleEffect.BasicParam charmEffectParam;
    BattleEffect.BasicParam exorciseEffectParam;
    BattleEffect.BasicParam accelerate_param;

    /// <summary>
    /// Level 3 gives 13 + 1 * 2 = 15.
    /// </summary>
    public int charm_duration { get { return charm_duration_base + charm_duration_growth * ( level - 1 ); } }
    /// <summary>
    /// Level 3 gives 0.2 + 0.05 * 2 = 0.3.
    /// </summary>
    float charmPercentage { get { return charm_percentage_base + charm_percentage_growth * ( level - 1 ); } }
    /// <summary>
    /// Zero below accelerate_level; with the defaults, level 4 gives 1.5 + 0.25 * 1 = 1.75.
    /// </summary>
    float accelerate_value
    {
        get
        {
            if( level < accelerate_level )
            {
                return 0;
            }
            return accelerate_value_base + accelerate_value_growth * ( level - accelerate_level );
        }
    }
    #endregion

    #region unity callback
    void Awake()
    {
        // Allocated once and cleared on each cast instead of being recreated.
        charmableTargetList = new List<GameObject>( 50 );
        Singleton<BattleEffectPool>.Instance.AddPooledList( BattleEffectName.charm, 10 );
    }
    #endregion

    #region protected method
    protected override IEnumerator SkillCoroutine()
    {
        // Covers the latest heart: its delay is capped at hear_spawnIntervalMax, plus the flight
        // time, 0.5 + 2 = 2.5 s with the defaults.
        yield return new WaitForSecondsRealtime( heart_flytime + hear_spawnIntervalMax );
        FinishQTE();
        yield return new WaitForSeconds( Duration );
        CastSkillOver();
    }
    #endregion

    #region public method
    public override void CastSkillBegan( GameObject target, Vector3 position )
    {
        base.CastSkillBegan( target, position );

        //enter qte
        inQte = true;
        SingleInstance<PinballUtility>.Instance.StopSlowMotion();
        SingleInstance<BattleController>.Instance.PauseZombieBehavior = true;
        // Invulnerability is fixed at 6 s whatever Duration is, and is also ended in
        // CastSkillOver.
        owner.MyGameObject.GetComponent<IInvulnerable>().EnterInvulnerable( 6f );


        // These parameters are filled before any heart starts and shared by every target charmed
        // in this cast.
        charmEffectParam.duration = charm_duration;
        charmEffectParam.initDegree = zombieAtkMultiplier.finalValue( level );
        exorciseEffectParam.duration = charm_duration;
        exorciseEffectParam.initDegree = 1f;

        accelerate_param.duration = charmEffectParam.duration;
        accelerate_param.initDegree = accelerate_value;

        //find zombie list
        List<GameObject> zombieList = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies;

        charmableTargetList.Clear();
        int i;
        GameObject zombie;
        for( i = 0; i < zombieList.Count; i++ )
        {
            zombie = zombieList[i];
            if( BattleEffectCharm.CanCharmTarget( zombie ) )
            {
                charmableTargetList.Add( zombie );
            }
        }
        //deep zombie first
        charmableTargetList.Sort( ( GameObject x, GameObject y ) =>
        {
            // Descending z: the zombie with the largest z comes first.
            return y.transform.position.z.CompareTo( x.transform.position.z );
        } );

        //have at least two rows of charm
        int cmp = 1;
        // Moves every other zombie by depth to the front. For [a0..a5], i=2 swaps slots 1 and 2
        // and i=4 swaps slots 2 and 4, giving [a0, a2, a4, a3, a1, a5].
        for( i = 2; i < charmableTargetList.Count; i += 2 )
        {
            CustomMethods.SwapListIndex( charmableTargetList, cmp, i );
            cmp++;
        }

        //strong target first
        if( level >= chooseStrong_level )
        {
            //find the strongest one (deep & strong)
            int d = 0;
            int cmpIndex = 0;
            // Picks the highest MaxHP; on a tie the earlier index wins, and targets without
            // IHealth are passed over.
            for( i = 0; i < charmableTargetList.Count; i++ )
            {
                IHealth h = charmableTargetList[i].GetComponent<IHealth>();
                if( h != null && h.MaxHP > d )
                {
                    cmpIndex = i;
                    d = h.MaxHP;
                }
            }
            // Index 0 also covers the case where no target has IHealth, so nothing is swapped.
            if( cmpIndex > 0 )
            {
                CustomMethods.SwapListIndex( charmableTargetList, 0, cmpIndex );
            }
        }


        // The share is taken of all living zombies, not only charmable ones: 10 zombies at 0.3
        // gives 3. It is then clamped to the charmable count and capped by charm_maxAmount.
        int charmedCount = Mathf.CeilToInt( zombieList.Count * charmPercentage );
        charmedCount = Mathf.Clamp( charmedCount, 0, charmableTargetList.Count );
        charmedCount = Mathf.Min( charmedCount, charm_maxAmount.finalValue( level ) );

        for( i = 0; i < charmedCount; i++ )
        {
            // The list index becomes the heart's spawn delay step.
            StartCoroutine( SpawnCharmHeartToTarget( charmableTargetList[i], i ) );
        }
    }


    IEnumerator SpawnCharmHeartToTarget( GameObject target, int index )
    {
        Vector3 startPos = owner.MyGameObject.transform.position;
        Vector3 destination = target.transform.position;
        GenericCharacterBody targetCharacterBody = target.GetComponent<GenericCharacterBody>();
        if( targetCharacterBody != null && targetCharacterBody.headCenter != null )
        {
            destination = targetCharacterBody.headCenter.position;
        }
        else
        {
            // Without a head point, the heart aims at the top of the target's physical bounds.
            destination = ObjectPhysicScale.GetGameObjectPhysicTop( target );
        }

        // The arc's peak is 5 units above the midpoint from the owner's root to the target; a
        // later move of startPos to the hand does not change it.
        Vector3 midPos = ( startPos + destination ) / 2;
        midPos.y += 5f;

        GenericCharacterBody characterBody = owner.MyGameObject.GetComponent<GenericCharacterBody>();
        if( characterBody != null && characterBody.leftHand != null )
        {
            startPos = characterBody.leftHand.position;
        }
        // Staggered by 0.3 s per index with the defaults, capped at 2 s: index 7 would be 2.1 s
        // and waits 2.
        yield return new WaitForSecondsRealtime( Mathf.Min( hear_spawnInterval * index, hear_spawnIntervalMax ) );
        Quaternion heartRotation = Quaternion.Euler( 0, UnityEngine.Random.Range( 0, 360 ), 0 );
        GameObject heartInstance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn( heart_prefab, startPos, heartRotation );
        if( heartInstance != null )
        {
            float timer = heart_flytime;
            // Progress runs from 0 to 1 over heart_flytime; the flight stops early if the skill
            // ends or the target disappears.
            while( IsActivated && target != null && target.activeSelf && timer > 0 )
            {
                timer -= Time.deltaTime;
                float progress = 1 - timer / heart_flytime;
                heartInstance.transform.position = BezierCurve.GetPoint( startPos, midPos, destination, progress );
                yield return null;
            }

            // Charm is applied only if the skill is still active and the target alive; the heart
            // returns to the pool and the hit effect spawns either way.
            if( IsActivated )
            {
                if( target != null && target.activeSelf )
                {
                    CharmTarget( target );
                }
            }
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool( heartInstance );
            SingleInstance<BattleController>.Instance.gameObjectPool.Spawn( fx_hit_prefab, destination, fx_hit_prefab.transform.rotation );
        }
    }

    void CharmTarget( GameObject target )
    {
        IEffectable effect = target.GetComponent<IEffectable>();
        BattleEffect charmEffect = Singleton<BattleEffectPool>.Instance.Get( BattleEffectName.charm, charmEffectParam, owner );
        effect.Add( charmEffect );

        BattleEffect exorciseEffect = Singleton<BattleEffectPool>.Instance.Get( BattleEffectName.exorcised, exorciseEffectParam, owner );
        effect.Add( exorciseEffect );

        // The accelerate effect uses accelerate_param, which carries the same duration as charm.
        if( level >= accelerate_level )
        {
            BattleEffect accelerateEffect = Singleton<BattleEffectPool>.Instance.Get( BattleEffectName.accelerate, accelerate_param, owner );
            effect.Add( accelerateEffect );
        }
    }

    public override void CastSkillOver()
    {
        base.CastSkillOver();
        // An exception in this block, such as a missing IInvulnerable, is logged with the skill
        // name rather than thrown.
        try
        {
            owner.MyGameObject.GetComponent<IInvulnerable>().ExitInvulnerable();
            SingleInstance<BattleController>.Instance.PauseZombieBehavior = false;
        }
        catch
        {
            Debug.LogErrorFormat( "Failed to ask owner to exit invulnerable after casting skill: {0}", name );
        }
    }
    #endregion
}
