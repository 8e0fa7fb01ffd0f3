/*
 * Ring prop that activates its stimulator after a set number of ball hits and lights its element
 * indicator; the indicator dims on death. Once the DamagablePropLogic on the same object is
 * activated, the ring damages itself every selfDamageInterval seconds by a share of its max HP.
 * With an owner set, it can also deal AOE damage to stimulated targets, scaled from the owner's
 * attack.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
public class RingLogic : MonoBehaviour, IBallHit, IDeath, IHasOwner<Character>
{
    public Renderer elementIndicator;
    public GameObject bell;
    [Header("AOE Damage")]
    public bool doAoeDamage;

    public int hitThreshold = 2;
    public float selfDamageInterval = 5f;
    public float selfDamageRatioOfMaxHp = 0.02f;
    public float stimulateDamageMultiplier = 0.4f;
    int emissiveLightStrength = 4;

    CalculatedDamageData stimulateDamage;
    CalculatedDamageData selfDamageData;

    Character owner;
    int hitCount;

    private void OnEnable()
    {
        StartCoroutine(SelfDamageCoroutine());
    }

    private void Awake()
    {
        selfDamageData = CalculatedDamageData.One;
    }

    public void ReplaceBell(GameObject replacedObject, Vector3 offset, bool disableBellMesh = true)
    {
        // Does nothing without a bell; otherwise the object goes under the bell at offset, and the
        // bell mesh is hidden unless disableBellMesh is false.
        if(bell != null)
        {
            replacedObject.transform.SetParent(bell.transform);
            replacedObject.transform.localPosition = offset;
            if(disableBellMesh)
            {
                bell.GetComponent<MeshRenderer>().enabled = false;
            }
        }
    }

    IEnumerator SelfDamageCoroutine()
    {
        var propLogic = GetComponent<DamagablePropLogic>();
        // Without a DamagablePropLogic the coroutine ends at once and no self-damage happens.
        if (propLogic != null)
        {
            yield return new WaitUntil(() =>
            {
                return propLogic.IsActivated;
            });
            // Example: MaxHP 500 at ratio 0.02 gives 10 damage per tick; the cast truncates, so
            // MaxHP 120 gives 2.
            selfDamageData.damage = (int)(propLogic.MaxHP * selfDamageRatioOfMaxHp);
            WaitForSeconds waitForDamageInterval = new WaitForSeconds(selfDamageInterval);
            while (true)
            {
                yield return waitForDamageInterval;
                ExecuteEvents.Execute<IOnAppyDamage>(gameObject, null,
                (x, y) => x.OnApplyDamage(selfDamageData, false)
                );
            }
        }
    }

    void OnStimulating(GameObject target)
    {
        if (doAoeDamage)
        {
            ExecuteEvents.Execute<IOnAppyDamage>(target, null,
                    (x, y) => x.OnApplyDamage(stimulateDamage, true)
                    );
        }
    }


    public void OnBallHit(Collider ball, Vector3 position)
    {
        // Nothing in this class resets hitCount, so activation happens once: with hitThreshold 2,
        // the second hit activates and later hits are ignored.
        if (hitCount < hitThreshold)
        {
            hitCount++;
            if (hitCount == hitThreshold)
            {
                ExecuteEvents.Execute<IStimulator>(gameObject, null,
                (x, y) => x.Activate()
                );
                // 颜色高亮
                if (elementIndicator != null)
                {
                    // Renderer.material gives this renderer its own material copy, so only this
                    // ring's indicator changes.
                    elementIndicator.material.SetFloat("_EmissiveStrength", emissiveLightStrength);
                    elementIndicator.material.SetFloat("_EmissiveStrengthNoon", emissiveLightStrength);
                }
            }
        }
    }

    public virtual void OnDeath(int deadWay = 0, bool random = true)
    {
        // 熄灭
        if (elementIndicator != null)
        {
            elementIndicator.material.SetFloat("_EmissiveStrength", 0.1f);
            elementIndicator.material.SetFloat("_EmissiveStrengthNoon", 0.1f);
        }
    }

    public virtual void OnDisappear()
    {

    }



    public void SetOwner(Character _owner)
    {
        owner = _owner;
        if (owner != null)
        {
            // Example: attack 30 gives 12, which is raised to the floor of 20; attack 100 gives
            // 40.
            stimulateDamage.damage = Mathf.RoundToInt(owner.GetAttribute(AttributeType.Attack).CurrentValue * stimulateDamageMultiplier);
            stimulateDamage.damage = Mathf.Max(20, stimulateDamage.damage);

            var stimulatorLogic = GetComponent<StimulatorLogic>();
            if (stimulatorLogic != null)
            {
                // Each call with a non-null owner adds another subscription; a null owner zeroes
                // the damage without removing it.
                stimulatorLogic.delegteOnStimulating += OnStimulating;
            }
        }
        else
        {
            stimulateDamage.damage = 0;
        }
    }

    public Character GetOwner()
    {
        return owner;
    }
}
