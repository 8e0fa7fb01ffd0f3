/*
 * Turns an eligible zombie into a temporary ally that fights other zombies. Start checks the
 * target with CanCharmTarget and removes its other effects. It then changes the target's layer,
 * damage rules, Atk and Acc attributes, animator speed and tint, and adds a stimulator. Update
 * keeps choosing the nearest enemy-layer zombie as the attack target and counts the timer down,
 * and Die undoes the changes using the layer, modifiers and references that Start saved. When the
 * timer runs out the target is knocked down, and a hit from the player's ball while charmed adds
 * an accelerate effect to it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BattleEffectCharm : BattleEffect {

    /// <summary>
    /// Magenta tint pushed in Start and removed by its name in Die; its priority of 10 is set in
    /// the constructor.
    /// </summary>
    EffectableObjectColorMod tintColorMod;

    IEffectable targetEffectable;
    IAttackable targetAttackable;
    Character targetCharacter;

    /// <summary>
    /// Settings for the accelerate effect that OnBallHit adds to the charmed target.
    /// </summary>
    BasicParam effect_accelerateParam;

    /// <summary>
    /// Knock-down length handed to FallDown when the charm times out.
    /// </summary>
    int knockDownDuration = 4;

    /// <summary>
    /// Start saves the target's layer here before moving it to the Character layer, and Die writes
    /// it back.
    /// </summary>
    int initLayer;
    LayerMask initAttackLayermask;

    /// <summary>
    /// Stage whose alivedZombies list FindNearbyAttackTarget searches; it is captured once in
    /// Start.
    /// </summary>
    LevelLogic currentStage;

    //particle
    static GameObject fx_prefab;
    /// <summary>
    /// The prefabs are static, so every charm instance shares one loaded copy until ClearReference
    /// sets them to null.
    /// </summary>
    static GameObject fx_finish_prefab;
    GameObject fx_instance;
    /// <summary>
    /// Gap between the target's position and its physical top, so the particle can follow the
    /// target at that height.
    /// </summary>
    Vector3 fx_positionOffset;

    Animator targetAnim;

    /// <summary>
    /// atkModifier is added to both Atk and Acc and removed from both in Die; animSpeedModifier
    /// multiplies animator speed by 1.5.
    /// </summary>
    AttributeModifier atkModifier;
    AttributeModifier animSpeedModifier;

    public BattleEffectCharm(Character _sender) {

        attribute.name = BattleEffectName.charm;
        attribute.element = ElementType.None;
        this.sender = _sender;
        genes = BattleEffectGenre.debuff;
        durationFade = true;
        maxStackLevel = 1;

        tintColorMod = new EffectableObjectColorMod("be_attackAlly", true, Color.magenta, false, Color.white);
        tintColorMod.priority = 10;

        effect_accelerateParam = new BasicParam(5f, 1.5f, false);

        // Loading is lazy, so only the first instance built after a ClearReference reads from
        // Resources.
        if (fx_prefab == null) {
            fx_prefab = Resources.Load<GameObject>("Prefabs/Particles/Particle_Zombie_Charmed");
        }
        if (fx_finish_prefab == null) {
            fx_finish_prefab = Resources.Load<GameObject>("Prefabs/Particles/Particle_Zombie_CharmFinished");
        }

        // Only the algorithm is set here; Start fills in the value from param.initDegree.
        atkModifier.algorithmType = AttributeModifierAlgorithmType.LinearMultiplication;
        animSpeedModifier = new AttributeModifier(1.5f, AttributeModifierAlgorithmType.LinearMultiplication);
    }

    /// <summary>
    /// Because the prefabs are static, clearing them affects every instance, and Start skips the
    /// particle until a newly built instance loads the prefab again.
    /// </summary>
    public override void ClearReference() {
        base.ClearReference();
        fx_prefab = null;
        fx_finish_prefab = null;
    }


    /// <summary>
    /// Each check runs only if the previous ones passed: the target must be active, on the enemy
    /// layer, tagged as a zombie, have an IEffectable, not be immune to all effects, and be a
    /// non-boss ZombieLogic whose zombieName is in the fixed list. For example, an active
    /// enemy-layer Mole returns false if it is a boss, and so does any target with no ZombieLogic.
    /// </summary>
    public static bool CanCharmTarget(GameObject target) {
        
        bool valid = false;

        if (target.activeSelf && target.HasLayer(GlobalSettings.enemyLayer) && target.CompareTag(GlobalSettings.tag_zombie)) {

            IEffectable targetEffectable = target.GetComponent<IEffectable>();
            if (targetEffectable != null) {
                valid = true;
            }

            if (valid) {
                IEffectImmune targetEffectImmune = target.GetComponent<IEffectImmune>();
                if (targetEffectImmune != null) {
                    if (targetEffectImmune.ImmuneToAllEffects) {
                        valid = false;
                    }
                }
            }

            //only following type of monsters
            if (valid) {
                ZombieLogic zl = target.GetComponent<ZombieLogic>();
                if (zl != null && !zl.isBoss) {
                    if (zl.zombieName == "Farmer"
                        || zl.zombieName == "Male"
                        || zl.zombieName == "Boy"
                        || zl.zombieName == "Ranger"
                        || zl.zombieName == "Warrior01"
                        || zl.zombieName == "IceMage"
                        || zl.zombieName == "Summoner"
                        || zl.zombieName == "Mole"
                        ) {
                        valid = true;
                    } else {
                        valid = false;
                    }
                } else {
                    valid = false;
                }
            }
        }

        return valid;
    }




    public override void Start(GameObject _target) {
        base.Start(_target);

        // If the effect is not active after base.Start, nothing on the target is touched and Die
        // is not called.
        if(!this.isActive) {
            return;
        }

        // Validity is read first, and KillAll below runs only for a valid target. Other effects
        // are left on an invalid target.
        bool isValidTarget = CanCharmTarget(target);

        targetEffectable = target.GetComponent<IEffectable>();
        if(targetEffectable != null && isValidTarget) {
            // The predicate is false only for this instance, so this charm is the one effect that
            // is kept.
            targetEffectable.KillAll((BattleEffect be) => {
                return be != this;
            });
        }

        if(!isValidTarget) {
            // Nothing has been changed yet, so only the base cleanup runs and nothing is
            // restored.
            base.Die();
            return;
        } else {
            targetAttackable = target.GetComponent<IAttackable>();
            currentStage = BattleController.Instance.CurrentStage;

            // The countdown starts from Duration, and AddStack later extends this same timer.
            timer = Duration;

            //modify attack if any
            {
                // Only a degree above 1 boosts the target; for example, initDegree 2 sets a 2x
                // LinearMultiplication modifier on both Atk and Acc. Die removes the modifiers
                // only when targetCharacter was found.
                if(param.initDegree > 1) {
                    IAttributeContainerReference<Character> acr = target.GetComponent<IAttributeContainerReference<Character>>();
                    if(acr != null) {
                        targetCharacter = acr.GetClassInstance();
                        if(targetCharacter != null) {
                            atkModifier.value = param.initDegree;
                            targetCharacter.GetAttribute(CharacterAttributeName.Atk).AddModifier(atkModifier);
                            targetCharacter.GetAttribute(CharacterAttributeName.Acc).AddModifier(atkModifier);
                        }
                    }
                }
            }

            //switch ball damage moode
            {
                // The player's ball can no longer damage the target, but other zombies can; Die
                // reverses both flags.
                DamagableZombieLogic damageZombie = target.GetComponent<DamagableZombieLogic>();
                if(damageZombie != null) {
                    damageZombie.canBeDamagedByBall = false;
                    damageZombie.canBeDamagedByZombies = true;
                }
            }

            //stimulator
            {
                StimulatorLogic sl = target.GetComponent<StimulatorLogic>();
                // A stimulator is added only when the target has none, and it is set to broadcast
                // attack stimulation to the enemy layer within a radius of 8 every 3 seconds. Die
                // deactivates and destroys whichever stimulator is on the target.
                if(sl == null) {
                    sl = target.AddComponent<StimulatorLogic>();
                    sl.targetLayer = GlobalSettings.enemyLayer;
                    sl.broadcastStimulateRadius = 8f;
                    sl.broadcastStimulateInterval = 3f;
                    sl.stimulationType = StimulationType.Attack;
                    sl.stimulatorZone = StimulatorLogic.StimulatorZone.Sphere;
                    sl.showGizmos = false;
                }
                sl.Activate();
            }

            initLayer = target.layer;
            // Once it leaves the enemy layer, the target fails the enemy-layer checks in
            // CanCharmTarget and in other charmed zombies' target search.
            target.layer = LayerMask.NameToLayer("Character");


            // Each ExecuteEvents call runs the action on the target's components that implement
            // the given handler type. Die undoes the animator speed, tint and charm calls, but not
            // the IMovable or ISpellCaster ones.
            ExecuteEvents.Execute<CharacterAnimLogic>(target, null, (x, y) => { x.AddAnimatorSpeedModifier(animSpeedModifier); });

            ExecuteEvents.Execute<IChangeColorMod>(target, null, (x, y) => { x.PushColorChange(tintColorMod); });
            ExecuteEvents.Execute<ICharm>(target, null, (x, y) => { x.OnCharmStart(); });
            ExecuteEvents.Execute<IMovable>(target, null, (x, y) => { x.IsMovable = true; });
            ExecuteEvents.Execute<ISpellCaster>(target, null, (x, y) => { x.FinishCastSpell(); });

            if(fx_prefab != null) {
                // The offset is measured once, so Update keeps the particle at this same height
                // relative to the target's position.
                fx_positionOffset = target.GetGameObjectPhysicTop() - target.transform.position;
                // Taken from the shared GameObject pool under the current stage; Die hands it back
                // to the pool.
                fx_instance = BattleController.Instance.gameObjectPool.Spawn(fx_prefab, target.transform.position + fx_positionOffset, fx_prefab.transform.rotation, BattleController.Instance.CurrentStage.transform);
            }
        }
    }

    /// <summary>
    /// Each frame this may pick a new attack target, moves the particle with the target and counts
    /// down. Once the time is used up, the target falls down for knockDownDuration and Die restores
    /// it.
    /// </summary>
    public override void Update() {
        base.Update();

        if(targetAttackable != null) {
            FindNearbyAttackTarget();
        }

        if(fx_instance != null) {
            fx_instance.transform.position = target.transform.position + fx_positionOffset;
        }

        // For example, with a Duration of 5 the timer lasts about 5 seconds of frames; the first
        // frame that finds it at 0 or less ends the charm.
        if (timer > 0f) {
            timer -= Time.deltaTime;
        } else {
            ExecuteEvents.Execute<IFaintable>(target, null, (x, y) => { x.FallDown(knockDownDuration, false, true, FallDownAnimWay.random); });
            Die();
            return;
        }
    }

    /// <summary>
    /// Returns early when there is no target, so an instance that never started skips every
    /// restore. Otherwise it reverses each change Start made, then swaps the looping particle for a
    /// one-shot finish particle before running the base cleanup.
    /// </summary>
    public override void Die() {

        if (target == null)
            return;

        target.layer = initLayer;
        // Sets the stack cap back to the constructor's value for when the pooled instance is used
        // again.
        maxStackLevel = 1;


        if (targetCharacter != null) {
            targetCharacter.GetAttribute(CharacterAttributeName.Atk).RemoveModifier(atkModifier);
            targetCharacter.GetAttribute(CharacterAttributeName.Acc).RemoveModifier(atkModifier);
        }

        if (targetAttackable != null) {
            // Drops the zombie that FindNearbyAttackTarget picked.
            targetAttackable.SetAttackTarget(null);
        }

        StimulatorLogic sl = target.GetComponent<StimulatorLogic>();
        if(sl != null) {
            sl.Deactivate();
            GameObject.Destroy(sl);
        }

        DamagableZombieLogic damageZombie = target.GetComponent<DamagableZombieLogic>();
        if (damageZombie != null) {
            damageZombie.canBeDamagedByBall = true;
            damageZombie.canBeDamagedByZombies = false;
        }

        ExecuteEvents.Execute<IChangeColorMod>(target, null, (x, y) => { x.RemoveColorChange(tintColorMod.name); });
        ExecuteEvents.Execute<ICharm>(target, null, (x, y) => { x.OnCharmFinished(); });
        ExecuteEvents.Execute<CharacterAnimLogic>(target, null, (x, y) => { x.RemoveAnimatorSpeedModifier(animSpeedModifier); });
        

        if (fx_instance != null) {
            BattleController.Instance.gameObjectPool.AddObjectToPool(fx_instance);
            fx_instance = null;
        }

        if (fx_finish_prefab != null) {
            fx_positionOffset = target.GetGameObjectPhysicTop() - target.transform.position;
            // The finish particle is not kept in a field, so this effect never returns it to the
            // pool.
            BattleController.Instance.gameObjectPool.Spawn(fx_finish_prefab, target.transform.position + fx_positionOffset, fx_finish_prefab.transform.rotation, null);
        }

        base.Die();
    }

    /// <summary>
    /// Each extra stack adds a full Duration to the time left; for example, 2 seconds left with a
    /// Duration of 5 becomes 7.
    /// </summary>
    public override void AddStack(int level = 1) {
        base.AddStack(level);
        timer += Duration;
    }

    public override void OnBallHit(Collider ball, Vector3 position) {
        base.OnBallHit(ball, position);

        // Only balls tagged as the player's count, and the new accelerate effect is credited to
        // the current hero.
        if(ball.gameObject.CompareTag(GlobalSettings.tag_player) && targetEffectable != null) {
            BattleEffect be = BattleEffectPool.Instance.Get(BattleEffectName.accelerate, effect_accelerateParam, GlobalGameController.Instance.CurrentPlayer.CurrentHero);
            targetEffectable.Add(be, false);
        }
    }

    /// <summary>
    /// Keeps the current attack target while it is still on the enemy layer. Otherwise it clears
    /// the target and scans alivedZombies for the closest active enemy-layer object that is not the
    /// charmed zombie.
    /// </summary>
    void FindNearbyAttackTarget() {
        //find nearby targets to attack
        {
            if(targetAttackable.AttackTarget == null || !targetAttackable.AttackTarget.HasLayer(GlobalSettings.enemyLayer)) {               
                
                targetAttackable.SetAttackTarget(null);

                // Because distances are compared squared, a start of 1e9 lets any candidate within
                // about 31623 units win.
                float minDist = 1e9f;
                GameObject nearestTarget = null;

                // With fewer than two entries the scan is skipped, and the attack target stays
                // cleared.
                if (currentStage != null && currentStage.alivedZombies.Count > 1) {
                
                    for (int i = 0; i < currentStage.alivedZombies.Count; i++) {
       
                        GameObject tempTarget = currentStage.alivedZombies[i];

                        if (tempTarget == target || tempTarget == null || !tempTarget.activeSelf || !tempTarget.HasLayer(GlobalSettings.enemyLayer))
                            continue;

                        // Squared distance keeps the same order as real distance: a zombie 3 units
                        // away scores 9 and one 4 away scores 16, so the first one wins.
                        float distance = Vector3.SqrMagnitude(tempTarget.transform.position - target.transform.position);
                    
                        if (distance < minDist) {
                            minDist = distance;
                            nearestTarget = tempTarget;
                        }
                    }


                    if(nearestTarget != null) {
                        targetAttackable.SetAttackTarget(nearestTarget);                        
                    }
                }
            }
        }
    }
}
