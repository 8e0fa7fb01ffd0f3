/*
 * At stage start, gives each child ElementalBarrier an element, cycling round-robin from a random
 * start. When the party has at least guaranteeXAmountOfElements distinct hero elements, only those
 * are used. Otherwise every ElementType not listed in invalidElements is used. Each child then
 * refreshes its visuals and collider layer for the current hero.
 */
using UnityEngine;
using System.Collections.Generic;

public class ElementalBarrierController : MonoBehaviour {
    [Range(1, 3)]
    public int guaranteeXAmountOfElements;
    public ElementType[] invalidElements;

    ElementalBarrier[] children;
    List<ElementType> availableElements = new List<ElementType>();

    void OnEnable() {
        BattleController.OnStageStart += onStageStart;
        // Children are cached on enable, so barriers added later are not assigned.
        children = GetComponentsInChildren<ElementalBarrier>();
    }
    void OnDisable() {
        BattleController.OnStageStart -= onStageStart;
    }

    void onStageStart(int stageID) {
        availableElements.Clear();
        foreach (ElementType elementType in System.Enum.GetValues(typeof(ElementType))) {
            availableElements.Add(elementType);
        }

        foreach(ElementType elementType in invalidElements) {
            availableElements.Remove(elementType);
        }

        List<ElementType> playerElements = new List<ElementType>();
        HeroSequence heroSequence = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence;
        foreach (Hero hero in heroSequence.heros) {
            if (!playerElements.Contains(hero.Element))
                playerElements.Add(hero.Element);
        }

        // Example: party elements [Fire, Water] with start 1 and three barriers give Water, Fire,
        // Water. An empty party always falls to the else branch, because the guarantee is at least
        // 1.
        int i = UnityEngine.Random.Range(0, playerElements.Count);
        if (playerElements.Count >= guaranteeXAmountOfElements) {
            for (int j = 0; j < children.Length; j++) {
                children[j].myElementType = playerElements[i];
                children[j].setElement();
                children[j].setCollider(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);

                //go to the next hero element
                i++;
                if (i == playerElements.Count)
                    i = 0;
            }
        } else { 
            i = UnityEngine.Random.Range(0, availableElements.Count);
            for (int j = 0; j < children.Length; j++) {
                children[j].myElementType = availableElements[i];
                children[j].setElement();
                children[j].setCollider(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);

                //go to the next element
                i++;
                if (i == availableElements.Count)
                    i = 0;
            }
        }
    }
}
