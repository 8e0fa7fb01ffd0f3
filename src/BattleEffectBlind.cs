/*
 * Blinds a character. Start rejects props, switches to the exorcised walk animation, and slows
 * enemy-layer characters with a speed modifier. It then puts blind-eye particles on the body's eye
 * anchors, cancels movement, attacks and spell casting, and queues a panic text. Update runs the
 * base update and counts its own blindTimer down, calling Die once the timer drops below zero. Die
 * hides the eyes, lets the target attack again, resets the walk animation and removes the speed
 * modifier. The eye objects are kept on the effect and reactivated when it is used again.
 */
using UnityEngine;
using UnityEngine.EventSystems;
public class BattleEffectBlind : BattleEffect
{
    /// <summary>
    /// A countdown separate from the base timer, ticked only while startedBlind is set by Blinding.
    /// </summary>
    private float blindTimer;
    private Character targetCharacter;

    private static GameObject blindEyePrefab;
    private static string blindEyePath = GlobalGameAssetManager.GetResourcePath("Particle_ZombieBlindEye", PrefabsGenre.Particles);
    private GameObject leftEye;
    private GameObject rightEye;
    private bool startedBlind;

    private AttributeModifier attSpeed;
    private BattleInfo info;

    public BattleEffectBlind(Character _sender) : base()
    {
        genes = BattleEffectGenre.speedMod | BattleEffectGenre.blind;
        attribute.name = BattleEffectName.blind;
        attribute.element = ElementType.None;

        sender = _sender;

        // These defaults, a degree of 2.0 and 10 seconds, seed the speed modifier; Start re-reads
        // param.initDegree, so a value changed after construction is the one applied.
        param.initDegree = 2.0f; // speed value
        param.duration = 10.0f; // duration
        dieOnTargetDeath = false;

        attSpeed = new AttributeModifier(param.initDegree, AttributeModifierAlgorithmType.Equal);

        if (blindEyePrefab == null)
        {
            blindEyePrefab = Resources.Load<GameObject>(blindEyePath);
        }

        info = new BattleInfo(Singleton<TextDatabase>.Instance.uielementData.panic, Color.white, 55f);
    }

    public override void ClearReference()
    {
        blindEyePrefab = null;
    }


    public override void Start(GameObject _target)
    {
        base.Start(_target);
        targetCharacter = null;
        // Objects tagged as props are never blinded; the effect ends right after the base start.
        if (_target.CompareTag(GlobalSettings.tag_prop))
        {
            Die();
            return;
        }
        ExecuteEvents.Execute<CharacterAnim>(target, null, (x, y) =>
        {
            x.OnAnimWalk(WalkAnimWay.exorcised);
        });
        // The speed modifier is applied only to enemy-layer objects that expose a Character.
        // Otherwise targetCharacter stays null, and Die skips the removal as well.
        if (CustomMethods.HasLayer(target, GlobalSettings.enemyLayer))
        {
            IAttributeContainerReference<Character> ac = target.GetComponent<IAttributeContainerReference<Character>>();
            if (ac != null)
            {
                targetCharacter = ac.GetClassInstance();
            }
            if (targetCharacter != null)
            {
                attSpeed.SetValue(param.initDegree);
                targetCharacter.GetAttribute(AttributeName.Speed).AddModifier(attSpeed);
            }
        }

        Blinding();

        blindTimer = Duration;
        // A target without an InfoQueue throws NullReferenceException here. It is swallowed, so
        // such targets just show no text and Start still finishes.
        try
        {
            target.GetComponent<InfoQueue>().Enqueue(info);
        }
        catch(System.NullReferenceException)
        {

        }
    }

    private void Blinding()
    {
        GenericCharacterBody gcb = target.GetComponent<GenericCharacterBody>();
        if (gcb != null)
        {
            // Each eye is instantiated once per effect instance and reactivated on later uses. It
            // is then re-parented to the current target's eye anchor with zero local offset.
            if (leftEye == null)
            {
                leftEye = GameObject.Instantiate(blindEyePrefab);
            }
            else
            {
                leftEye.SetActive(true);
            }
            leftEye.transform.SetParent(gcb.leftEye);
            leftEye.transform.localPosition = Vector3.zero;
            if (rightEye == null)
            {
                rightEye = GameObject.Instantiate(blindEyePrefab);
            }
            else
            {
                rightEye.SetActive(true);
            }
            rightEye.transform.SetParent(gcb.rightEye);
            rightEye.transform.localPosition = Vector3.zero;
        }
        ExecuteEvents.Execute<IMovable>(target,null, (x, y) =>
        {
            x.ClearDestination();
        });
        // Attacks are shut down in order: stop the current attack, forbid new ones, then drop the
        // attack target.
        ExecuteEvents.Execute<IAttackable>(target, null, (x, y) =>
        {
            x.StopAttack();
        });
        ExecuteEvents.Execute<IAttackable>(target, null, (x, y) =>
        {
            x.IsAttackable = false;
        });
        ExecuteEvents.Execute<IAttackable>(target, null, (x, y) =>
        {
            x.SetAttackTarget(null);
        });
        ExecuteEvents.Execute<ISpellCaster>(target, null, (x, y) =>
        {
            x.FinishCastSpell();
        });

        // This flag starts the blindTimer countdown in Update.
        startedBlind = true;
    }

    public override void Update()
    {
        if (!isActive)
        {
            return;
        }
        else
        {
            base.Update();
        }

        if (startedBlind)
        {
            blindTimer -= Time.deltaTime;
            if (blindTimer < 0)
            {
                // The flag is cleared before Die so the countdown stops even if the effect
                // lingers.
                startedBlind = false;
                Die();
            }
        }
    }

    public override void Die()
    {
        if (!isActive)
        {
            return;
        }

        if (leftEye != null)
        {
            leftEye.SetActive(false);
        }
        if (rightEye != null)
        {
            rightEye.SetActive(false);
        }
        if (target != null)
        {

            // Restores attacking. The walk animation is reset only on targets that carry
            // ZombieAnimLogic.
            ExecuteEvents.Execute<IAttackable>(target, null, (x, y) =>
            {
                x.IsAttackable = true;
            });
            ExecuteEvents.Execute<ZombieAnimLogic>(target, null, (x, y) =>
            {
                x.curWalkAnimWay = WalkAnimWay.normal;
            });



        }
        if (targetCharacter != null)
        {
            targetCharacter.GetAttribute(AttributeName.Speed).RemoveModifier(attSpeed);
        }

        base.Die();
    }
}
