/*
 * Defines level challenges. LevelChallengeData is the serialized record of a challenge type plus
 * three free-form string parameters. GetChallengeInstance turns that record into a LevelChallenge
 * subclass found by name through reflection, then lets the subclass parse its parameters in
 * SetCondition. Each subclass goes through StartTracking, which sets state to running and usually
 * subscribes to game events, and then StopTracking, which settles success or failure. The base
 * class holds the shared state and the localized text entry that subclasses format into condition
 * and progress strings.
 */
using System;
using UnityEngine;

//Challenge的数据，只存储type，具体类型之间有需求再扩展
[Serializable]
public struct LevelChallengeData
{
    public LevelChallenge.Type type;
    public string param1;
    public string param2;
    public string param3;

    public LevelChallengeData(LevelChallenge.Type _type)
    {
        type = _type;
        // Parameters start empty, so a subclass's TryParse fails on them and its default value
        // applies.
        param1 = string.Empty;
        param2 = string.Empty;
        param3 = string.Empty;
    }
}

public abstract class LevelChallenge
{
    public enum State
    {
        disabled,
        completedOnce,
        running,
        success,
        failed,
        notStarted
    }

    /// <summary>
    /// Set by each subclass constructor, before SetCondition, and used to find the matching text
    /// entry.
    /// </summary>
    public LevelChallenge.Type type;
    public State state;
    /// <summary>
    /// Set true by the subclasses whose tracked number must stay at or under a limit: battle time,
    /// dropped balls, hero hits and hero deaths.
    /// </summary>
    public bool negativeProgress = false;

    protected TextDatabase.ChallengeTextData m_textData;

    protected string generalText_Success
    {
        get { return Singleton<TextDatabase>.Instance.uielementData.success; }
    }
    protected string generalText_Running
    {
        get { return Singleton<TextDatabase>.Instance.uielementData.ongoing; }
    }
    protected string generalText_Failed
    {
        get { return Singleton<TextDatabase>.Instance.uielementData.failed; }
    }

    public string ChallengeName
    {
        get
        {
            // Falls back to the enum member name when no text entry was loaded.
            if (m_textData != null)
                return m_textData.name;
            else
                return type.ToString();
        }
    }

    public void SetTextData()
    {
        // Matches a text entry whose type string equals the enum member's name, for example
        // "battleTime"; type must already be set, which the subclass constructors do.
        m_textData = Singleton<TextDatabase>.Instance.uielementData.challenges.Find(ctd => ctd.type.Equals(type.ToString()));
    }

    //拿挑战指标的实际类型，通过反射，关卡设计师添加新的指标只需添加类（需要从LevelChallenge继承）以及数据记录，
    //其他的不需要改（比如这个方法不需要改，前提是数据记录是通过基础类型的方式，现有的足防奥了）
    public static LevelChallenge GetChallengeInstance(LevelChallengeData data)
    {
        LevelChallenge challenge = null;
        // For example, Type.battleTime gives "LevelChallengebattleTime"; GetType is called
        // case-insensitively, so this resolves to class LevelChallengeBattleTime, and with
        // throwOnError true an unmatched name throws instead of returning null.
        string challengeTypeName = "LevelChallenge" + data.type.ToString();
        System.Type objType = System.Type.GetType(challengeTypeName, true, true);
        if (typeof(LevelChallenge).IsAssignableFrom(objType))
        {
            try
            {
                // Requires a public parameterless constructor; without one, the
                // MissingMethodException is logged and null is returned.
                object obj = Activator.CreateInstance(objType);
                challenge = (LevelChallenge)obj;
            }
            catch (System.MissingMethodException e)
            {
                Debug.LogErrorFormat("Failed to create level challenge of Type {0}, exception {1}", data.type, e.ToString());
            }
        }
        else
        {
            Debug.LogErrorFormat("Failed to create level challenge of Type {0}, the class Type {1} is not an inheritted class of LevelChallenge", data.type, objType.ToString());
        }

        // Null is also returned when SetCondition rejects the data.
        if (challenge != null && challenge.SetCondition(data))
            return challenge;
        else
            return null;
    }

    public abstract void StartTracking();
    public abstract void StopTracking();
    protected abstract bool CheckResult();

    //执行挑战指标的监控功能，抽象出接口，不要依赖ui等东西，保证复用与解耦--每个子类实现
    public virtual float GetProgress()
    {
        // Default for subclasses that track no count: 0 until the challenge is finished, then 1.
        if (state == State.success || state == State.failed)
            return 1;
        else
            return 0;
    }

    //进度信息的string
    public abstract string GetProgressInfo();

    //设置挑战的条件等参数--预留给ui用
    public virtual bool SetCondition(LevelChallengeData data)
    {
        // Overrides call this first so the text entry is loaded before they parse their
        // parameters.
        SetTextData();
        return true;
    }

    //获取挑战的条件等参数，返回string的
    public abstract string GetCondition();

    //方便获取ui控件
    public virtual void ShowResult(GameObject item, Transform parent)
    {
        item.transform.SetParent(parent);
        // Resets the scale after reparenting, since SetParent keeps world scale by default.
        item.transform.localScale = Vector3.one;
        item.GetComponent<UI_PreAndPostBattleChallengeItem>().SetPostbattleState(this);
    }

    public virtual void Succeed()
    {
        state = State.success;
    }

    public virtual void Fail()
    {
        state = State.failed;
    }

    #region level challenge types
    /// <summary>
    /// Unity serializes enum fields by numeric value, so stored LevelChallengeData depends on these
    /// numbers. Members without a number take the previous value plus one: counterAttack = 17 makes
    /// performElementalStrongAttack 18, and the count reaches exactly 27 at
    /// killRangedZombieBeforeItAttacks.
    /// </summary>
    public enum Type
    {
        //battle controller
        battleTime,
        heroDeath, 
        heroDamaged, 
        battleEffectNum,
        maxCombo,

        //line logics
        dropBall,

        //damagable prop
        propBroke,

        //battle control state machine
        heroPowerNum,

        //ui
        banHero,//possibly no need

        //may cause problem
        killZombieBySpecificNamedObject,//OK
        killEliteShieldZombieByFlipper,
        retrieveBallTimes,
        banSkill,
        killBoyWhileJumping,
        protectAllBells,

        //robot troy split
        noTroySelfExplode = 15,//OK
        counterAttack = 17,

        //elemental
        performElementalStrongAttack,
        killZombieWhenFallDown,
        killZombieInBattleEffect,
        noHumanDie,
        killShieldZombieWithNoShield,

        //lb and rb
        bullsEyeAmount,
        killZombieWithinTime,
        killZombieWhenInAir,
        killTombWithinTime,

        //enchant
        killRangedZombieBeforeItAttacks = 27,
        skillManaCostGrowthLvl2 = 317,//OK
        immortal= 318,
        truePinball=319,
        expensiveFlippers=320,
        tank=321,
        lowCrit=322,
        sensitive=323,

        /// <summary>
        /// Counting restarts here: skillManaCostGrowth is 302 and giantBall ends at 316, just below
        /// skillManaCostGrowthLvl2 = 317, so another unnumbered member in this run would take that
        /// value.
        /// </summary>
        noFlipperAimLine = 301,
        skillManaCostGrowth,
        elementalRelationAugment,
        zombieMoveFaster,
        zombieAttackFaster,
        zombieMoreDefense,
        directHitAugment = 307,
        rainyEffectAugmentDot,
        heroSufferDot,
        zombieVenomAttack,
        counterAttackAugment,
        spawnBombOnZombieDeath,
        zombieLifeRegenerate,
        moreRanger,
        moreBoy,
        giantBall,
        acceleration=357,
        protectedZombie=358,
        deathrattleooze=359,
        energySucker=360,
        antimage=361,

        //challenge chikile multriplyt mdofier
        timeScale = 901, //OK
        invertFlipper = 902, //OK
        onePunchMan = 903, //OK
        attackOfTitan = 904, //OK
        villagerDefense = 905, //OK
        cloneWars = 906,
        superBallista = 907,
        gyroScope = 910,//OK
        emptyShell = 911,
        bouncyBall = 912,
    }
    #endregion
}
