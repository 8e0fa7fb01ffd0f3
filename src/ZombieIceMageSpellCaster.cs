/*
 * Drives the ice mage's area spell. Update starts a cast whenever the mage is not interrupted,
 * attacking, cooling down or already casting; the coroutine turns toward the target, plays the
 * spell animation and fixes the spell centre. ExecuteSkill then acts on everything near that
 * centre: by tier it purges non-zombie buffs, adds an accelerate effect, feeds the mage's own
 * shield and gives other zombies shield masks. Interruption or FinishCastSpell ends the cast and
 * restores walking.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class ZombieIceMageSpellCaster : BasicCharacterSpellCaster
{

    public int mageShieldNum;
    public int perifZombieShieldNum;
    public GameObject fx_spell_aura;
    public GameObject protectMask;

    private GameObject protectMaskGO;
    private GameObject perifZombieMaskGO;

    private ZombieLogic zombieLogic;

    private DamagableZombieLogic damagable;
    private NormalBounceLogic normalBounceLogic;

    /// <summary>
    /// Reused buffer for the overlap query; at most heapSize (15) colliders are processed per cast.
    /// </summary>
    private Collider[] inRange;
    private Vector3 skillCenter; //  스킬 사용 시점의 캐릭터 위치

    /// <summary>
    /// One parameter block reused for every accelerate effect; its duration and degree are
    /// rewritten before each use.
    /// </summary>
    private BattleEffect.BasicParam effectParam;

    private IAttackable attackable;
    private IMovable movable;
    private IEvolvable evolvable;
    protected AudioSource m_Audio;
    public AudioClip sfx_castShield;

    private int heapSize = 15;

    protected override void Awake()
    {
        base.Awake();
        normalBounceLogic = GetComponent<NormalBounceLogic>();
        damagable = GetComponent<DamagableZombieLogic>();
        zombieLogic = GetComponent<ZombieLogic>();
        inRange = new Collider[heapSize];
        evolvable = GetComponent<IEvolvable>();
        m_Audio = GetComponent<AudioSource>();
        attackable = GetComponent<IAttackable>();
        movable = GetComponent<IMovable>();

        //가속 효과 pooled
        if (GlobalGameController.currentScene.Equals("BattleScene"))
        {
            // Accelerate effects are pre-pooled, 30 of them, only in the battle scene.
            Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.accelerate, 30);
        }
    }

    void Update()
    {
        // ------------------------------- can cast check --------------------------------
        if (IsInterrupted)
        {
            // An interrupted cast is ended, and no new cast starts while the interruption lasts.
            if (isCastingSpell)
            {
                FinishCastSpell();
            }
            return;
        }
        if (CanCastSpell(0))
        {
            StartCastSpell();
        }
    }


    public override void SetActive(bool active)
    {
        base.SetActive(active);
        if (active)
        {
            if (SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.story || SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.weekly)
            {
                var move = GetComponent<BasicCharacterMove>();
                move.reachDestinationDistance = 0.2f;
            }

            // From tier 2 the mage carries its own protect mask, created here with three stacks
            // and kept when the mage dies; ExecuteSkill adds to it later.
            if (evolvable.Tier >= 2)
            {
                protectMaskGO = Instantiate(protectMask, transform.position, Quaternion.identity);
                protectMaskGO.transform.SetParent(transform, false);
                protectMaskGO.transform.localScale = Vector3.one;
                protectMaskGO.transform.localPosition = Vector3.zero;
                IShield pms = protectMaskGO.GetComponent<IShield>();
                pms.AddStack(3); //마법사 쉴드 갯수 설정

                protectMaskGO.GetComponent<IceMageProtectMaskLogic>().destroyOnDeath = false;
            }
        }
    }

    //----------------------- SKILL EXECUTE -----------------------//

    public override bool CanCastSpell(int spellID)
    {
        // The spell ID is ignored; a cast needs no cast in progress, no cooldown and no attack
        // under way.
        return (!isCastingSpell && !InCoolDown && !attackable.IsAttacking);
    }


    public override void StartCastSpell(int spellID = 0)
    {
        if (isCastingSpell == false)
        {
            StartCoroutine(CastSpellCoroutine());
        }
    }

    private IEnumerator CastSpellCoroutine()
    {
        lastCastSpellTIme = Time.time;
        isCastingSpell = true;

        if (attackable.AttackTarget != null)
        {
            Vector3 targetPosition = attackable.AttackTarget.transform.position;
            // The target position is read once, and each frame the coroutine checks whether
            // RotateTo reports the mage facing it.
            yield return new WaitUntil(() => movable.RotateTo(targetPosition));
            if (!isCastingSpell)
            {
                yield break;
            }
        }
        gameObject.Execute<CharacterAnim>(delegate (CharacterAnim x)
        {
            x.OnAnimSpell();
        });

        // Fixed after turning, so the effect area stays where the cast began even if the mage
        // moves before ExecuteSkill.
        skillCenter = transform.position;

        // Ends when something clears isCastingSpell or four seconds after lastCastSpellTIme,
        // turning time included; a cast started at t=10 is released by t=14 at the latest.
        yield return new WaitUntil(() => !isCastingSpell || (Time.time - lastCastSpellTIme) > 4.0f);
        FinishCastSpell();
        isCastingSpell = false;
    }

    public void animationCastShieldBegin()
    {
        AudioManager.PlayAudio(m_Audio, sfx_castShield, false);
    }

    public override void ExecuteSkill()
    {
        if (fx_spell_aura != null)
        {
            // The visual effect spawns at the current position, while the overlap below uses
            // skillCenter.
            SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_spell_aura, transform.position, fx_spell_aura.transform.rotation, null);
        }

        int numColliders = Physics.OverlapSphereNonAlloc(skillCenter, spellRadius, inRange, effectableLayer);

        for (int i = 0; i < numColliders; i++)
        {
            // 면역만 체크가 되기에 EffectableObject를 활용해 체크. 

            EffectableObject effectable = inRange[i].GetComponent<EffectableObject>();
            // Objects flagged to ignore zombie effects get nothing at all, not even a purge.
            if (effectable != null && effectable.IgnoreToZombieEffect == true)
            {
                continue;
            }

            //가속효과 해제
            if (evolvable.Tier >= 1)
            {
                inRange[i].gameObject.Execute<IEffectable>(delegate (IEffectable x)
                {
                    // From tier 1 this removes purgeable effects sent by non-zombies; effects with
                    // no sender or a zombie sender stay.
                    x.KillAll(e => e.Sender != null && !e.Sender.IsZombie && e.canBePurged);
                });
            }

            if (effectable != null)
            {
                BattleEffect speedEffect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.accelerate, characterRef.GetClassInstance());
                if (speedEffect != null)
                {
                    speedEffect.Sender = zombieLogic.ZombieInstance;
                    effectParam.duration = spellDuration;
                    effectParam.initDegree = spellInitDegreeMultiplier;
                    speedEffect.param = effectParam;
                    effectable.Add(speedEffect);
                }
            }

            //마법사 보호막 강화
            if (evolvable.Tier >= 2 && inRange[i].gameObject == gameObject)
            {
                // The mask is reactivated if hidden, then gets one more stack per cast.
                if (!protectMaskGO.activeInHierarchy)
                {
                    protectMaskGO.SetActive(true);
                }

                protectMaskGO.Execute<IShield>(delegate (IShield x)
                {
                    x.AddStack(1);
                });
            }

            //주변 좀비 보호막 제공
            if (evolvable != null && evolvable.Tier >= 2 && ExecuteEvents.CanHandleEvent<IHealth>(inRange[i].gameObject))
            {
                var zombLogic = inRange[i].GetComponent<ZombieLogic>();
                // Only living zombies that are not suicide bombers and have no active mask get a
                // mask; the mage's own active mask makes it skip itself here.
                if (zombLogic != null && inRange[i].GetComponent<SuicideBomberMove>() == null && !inRange[i].gameObject.GetComponent<IHealth>().IsDead && inRange[i].gameObject.GetComponentInChildren<IceMageProtectMaskLogic>() == null)
                {
                    // Masks for other zombies come from the shared pool, not Instantiate, and
                    // carry perifZombieShieldNum stacks.
                    perifZombieMaskGO = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(protectMask, inRange[i].transform.position, Quaternion.identity);
                    perifZombieMaskGO.transform.SetParent(inRange[i].transform, false);
                    perifZombieMaskGO.transform.localScale = Vector3.one;
                    perifZombieMaskGO.transform.localPosition = Vector3.zero;
                    IShield pms = perifZombieMaskGO.GetComponent<IShield>();
                    pms.AddStack(perifZombieShieldNum); //주변 좀비 쉴드 갯수 설정
                }
            }
        }
    }

    public override void FinishCastSpell()
    {
        // Returns early, so the base finish and the walk animation run only once per cast.
        if (!isCastingSpell)
        {
            return;
        }

        base.FinishCastSpell();
        normalBounceLogic.canHitByBall = true;

        gameObject.Execute<CharacterAnim>(delegate (CharacterAnim x)
        {
            x.OnAnimWalk(WalkAnimWay.normal);
        });
    }

    private void OnDisable()
    {
        // Restores ball hits whenever the mage is disabled, whether or not a cast finished.
        normalBounceLogic.canHitByBall = true;
    }
}
