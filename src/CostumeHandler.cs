/*
 * Swaps costume items on a hero object. It looks up costume items in the item pool, loads their
 * prefab, places the costume logic under this transform, copies its materials onto renderers
 * matched by id, and moves its props onto anchors matched by id. In the battle scene, non-default
 * costumes also start a buff once the hero is part of the player's hero sequence. After the new
 * prefab loads, the previous costume is unequipped: its buff is stopped, its object destroyed and
 * its prefab unloaded. Both equip methods are coroutines and must be run through StartCoroutine.
 */
using UnityEngine;
using System.Collections;
using ZombieRollerz;

public class CostumeHandler : MonoBehaviour
{
    /// <summary>
    /// Group of renderers that all receive the same material; id is matched against the material
    /// entries of the costume logic.
    /// </summary>
    [System.Serializable]
    public struct CostumeRenderer
    {
        public Renderer[] renderers;
        public string id;
    }

    /// <summary>
    /// Attachment point for props; id is matched against the prop entries of the costume logic.
    /// </summary>
    [System.Serializable]
    public struct PropAnchor
    {
        public Transform anchor;
        public string id;
    }

    public int heroId = 10001;

    public CostumeRenderer[] costumeRenderers;
    public PropAnchor[] propAnchors;

    Costume defaultCostume = null;
    Costume currentCostume = null;
    public Costume CurrentCostume { get { return currentCostume; } }
    CostumeLogic currentCostumeLogic = null;
    public CostumeLogic CurrentCostumeLogic { get { return currentCostumeLogic; } }


    void Awake()
    {
        // The lookup runs only after the global controller is initialized; otherwise
        // defaultCostume stays null.
        if (GlobalGameController.initialized)
        {
            try
            {
                // Takes the first costume item whose HeroId matches; any exception thrown during
                // the lookup is logged instead of stopping Awake.
                Item itm = Singleton<ItemPool>.Instance.items.Find(itm2 => itm2.Type == ItemType.costume && ((Costume)itm2).HeroId == this.heroId);
			    defaultCostume = (Costume)itm;
            }
            catch
            {
                Debug.LogErrorFormat("Failed to find the default costume item of hero <{0}>", heroId);
            }

        }
    }

    void OnDisable()
    {
        // remove the buff effect on this zombie agent
        if (currentCostumeLogic != null)
        {
            currentCostumeLogic.CurrentBuff.Stop();
        }
    }

    public IEnumerator EquipCostume(string costumeId)
    {
        // dont load the same costume twice
        if (currentCostume != null && costumeId == currentCostume.ItemId)
        {
            Debug.LogErrorFormat("Failed to equip costume <{0}>. It's already equipped", costumeId);
            yield break;
        }

        // Resolves the id to the first costume item with that ItemId, then runs the Costume
        // overload and waits for it to finish.
        Item tempItem = Singleton<ItemPool>.Instance.items.Find(itm => itm.Type == ItemType.costume && itm.ItemId == costumeId);


        if (tempItem != null)
        {
            yield return StartCoroutine(EquipCostume((Costume)tempItem));

        }
        else
        {
            Debug.LogErrorFormat("Failed to equip a unknown costume. The costume <{0}> can not be found.", costumeId);

        }
    }

    public IEnumerator EquipCostume(Costume costume)
    {
        if (costume == null)
        {
            Debug.LogError("Failed to equip a unknown costume. The costume is null.");
            yield break;
        }

        // Same object: nothing happens, and unlike the string overload no error is logged.
        if (currentCostume != null && costume == currentCostume)
        {
            yield break;
        }

        // load the costume
        yield return StartCoroutine(costume.LoadPrefab());

        // The load is awaited before any state changes, so a failed load leaves the current
        // costume equipped.
        if (costume.Prefab == null)
        {
            Debug.LogErrorFormat("Failed to equip the costume <{0}>. The costume is null.", costume.ItemId);
            yield break;
        }

        // unequip the existing costume
        UnequipCostume();

        // Set before the instantiation check, so if InstantiateCostume returns null the costume
        // still counts as current; a later UnequipCostume will still unload its prefab.
        currentCostume = costume;

        // instantiate a new costume
        currentCostumeLogic = costume.InstantiateCostume();

        if (currentCostumeLogic == null)
        {
            Debug.LogErrorFormat("Failed to equip the costume <{0}>. The costume logic is null.", costume.ItemId);
            yield break;
        }

        // Resetting the local transform makes the costume sit exactly at the hero's origin,
        // rotation and scale.
        currentCostumeLogic.transform.SetParent(transform);
        currentCostumeLogic.transform.localPosition = Vector3.zero;
        currentCostumeLogic.transform.localRotation = Quaternion.identity;
        currentCostumeLogic.transform.localScale = Vector3.one;

        // change a material
        foreach (CostumeLogic.MaterialData materialData in currentCostumeLogic.materialDataArray)
        {
            // Each material entry goes to every renderer in every group with a matching id; groups
            // with no matching entry keep their material.
            for (int i = 0; i < costumeRenderers.Length; ++i)
            {
                if (costumeRenderers[i].id == materialData.id)
                {
                    for (int j = 0; j < costumeRenderers[i].renderers.Length; ++j)
                    {
                        costumeRenderers[i].renderers[j].sharedMaterial = materialData.material;
                    }
                }
            }
        }

        // change the attached props
        foreach (CostumeLogic.PropData propData in currentCostumeLogic.propDataArray)
        {
            for (int i = 0; i < propAnchors.Length; ++i)
            {
                if (propAnchors[i].id == propData.id)
                {
                    // Props with a null reference are skipped, and props whose id matches no
                    // anchor stay where they were created; only position and rotation are reset,
                    // so scale is kept.
                    if (propData.prop != null)
                    {
                        propData.prop.transform.SetParent(propAnchors[i].anchor);
                        propData.prop.transform.localPosition = Vector3.zero;
                        propData.prop.transform.localRotation = Quaternion.identity;
                    }
                }
            }
        }

        // Items whose id contains "default" in any letter case get no buff.
        if (costume != null && GlobalGameController.currentScene == "BattleScene" &&
            !costume.ItemId.ContainsString("default", System.StringComparison.OrdinalIgnoreCase))
        {
            // start up the buff effect on this zombie agent
            HeroSequence heroSequence = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence;
            HeroLogic heroLogic = GetComponent<HeroLogic>();

            if (heroSequence != null && heroLogic != null)
            {
                // The buff waits until the hero logic has a hero and that hero is in the sequence;
                // if that never happens, the coroutine keeps waiting.
                yield return new WaitUntil(() => heroLogic.MyHero != null && heroSequence.ContainsHero(heroLogic.MyHero));

                currentCostumeLogic.CurrentBuff.Run(transform.gameObject);

                EffectableObject eo = transform.GetComponent<EffectableObject>();
                if (eo != null)
                {
                    // Runs after the materials were swapped and the buff started.
                    eo.InitBackupMaterial();
                }
            }
            else
            {
                Debug.LogErrorFormat("Failed to start the buff on the costume.");
            }

        }

    }

    void UnequipCostume()
    {
        if (currentCostume == null)
        {
            return;
        }

        // remove the costume
        if (currentCostumeLogic != null)
        {
            // remove the buff effect on this zombie agent
            if (GlobalGameController.currentScene == "BattleScene")
            {
                currentCostumeLogic.CurrentBuff.Stop();
            }

            // destroy the costume game object
            Destroy(currentCostumeLogic.gameObject);
        }

        // unload the costume prefab to save some memory
        currentCostume.UnloadPrefab();

        currentCostume = null;
        currentCostumeLogic = null;
    }
}
