/*
 * Switches a tower between five element variants so that its active damaging child matches the
 * current hero's element. Stage start and hero switches each restart one coroutine. The coroutine
 * finds the variant that is active now and waits until that variant's DamagingPropLogic counter
 * reaches zero. It then deactivates every variant and activates the one for the new element. When
 * elementsShareSameCooldown is set, the new variant takes over the old one's lastTriggerTime, so
 * switching does not reset the cooldown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ElementalTower : MonoBehaviour
{
    public GameObject NoneReference;
    public GameObject FireReference;
    public GameObject WaterReference;
    public GameObject ElectricityReference;
    public GameObject NatureReference;
    public bool elementsShareSameCooldown;

    private void OnEnable()
    {
        BattleController.OnStageStart += onStageStart;
        HeroSequence.OnSwitchedHero += onHeroChange;

    }

    private void OnDisable()
    {
        BattleController.OnStageStart -= onStageStart;
        HeroSequence.OnSwitchedHero -= onHeroChange;
    }

    /// <summary>
    /// The checks run in a fixed order, so if several variants are active the last match wins:
    /// Nature over Electricity over Water over Fire. With none active, NoneReference is the source.
    /// </summary>
    IEnumerator setElement(ElementType type)
    {
        GameObject sourceCooldown = NoneReference;
        if (FireReference.activeSelf)
        {
            sourceCooldown = FireReference;
        }
        if (WaterReference.activeSelf)
        {
            sourceCooldown = WaterReference;
        }
        if (ElectricityReference.activeSelf)
        {
            sourceCooldown = ElectricityReference;
        }
        if (NatureReference.activeSelf)
        {
            sourceCooldown = NatureReference;
        }
        while (sourceCooldown.GetComponent<DamagingPropLogic>().counter > 0)
        {
            yield return null;
        }
        // All variants are turned off first so that exactly one ends up active. The old variant is
        // already inactive when its lastTriggerTime is read, which works because only the
        // component field is copied.
        setReferences(false);
        switch (type)
        {
            case ElementType.Fire:
                setActiveAndCooldown(sourceCooldown, FireReference);
                break;
            case ElementType.Water:
                setActiveAndCooldown(sourceCooldown, WaterReference);
                break;
            case ElementType.Electricity:
                setActiveAndCooldown(sourceCooldown, ElectricityReference);
                break;
            case ElementType.Nature:
                setActiveAndCooldown(sourceCooldown, NatureReference);
                break;
            default:
                setActiveAndCooldown(sourceCooldown, NoneReference);
                break;
        }
    }

    void setActiveAndCooldown(GameObject oldObj, GameObject newObj)
    {
        if(oldObj == null || newObj == null)
        {
            return;
        }

        newObj.SetActive(true);
        if (elementsShareSameCooldown)
        {
            newObj.GetComponent<DamagingPropLogic>().lastTriggerTime = oldObj.GetComponent<DamagingPropLogic>().lastTriggerTime;
        }        
    }

    void setReferences(bool state)
    {
        NoneReference.SetActive(state);
        FireReference.SetActive(state);
        WaterReference.SetActive(state);
        ElectricityReference.SetActive(state);
        NatureReference.SetActive(state);
    }

    void onStageStart(int stageID)
    {
        // Stopping earlier coroutines drops any switch still waiting on the counter, so only the
        // newest element is applied.
        StopAllCoroutines();
        StartCoroutine(setElement(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Element));
    }

    void onHeroChange(Hero theHero)
    {
        StopAllCoroutines();
        StartCoroutine(setElement(theHero.Element));
    }
}
