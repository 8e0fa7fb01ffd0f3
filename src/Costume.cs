/*
 * A costume item built from its custom data. Init parses the owning hero id, an unlock condition,
 * a buff and a battle power. When keys are missing it falls back to an always-success condition
 * and a no-effect buff. LoadPrefab must run as a coroutine before InstantiateCostume, which
 * returns null while no prefab is held. Each spawned costume gets a CostumeLogic set up with a
 * buff built from the same data, and UnloadPrefab only drops the prefab reference.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Costume : ConsumableItem
{
	public Condition condition;
	public int battlePower;

	int heroId;
    GameObject prefab;
    Buff buff;

    public Costume()
    {
        this.type = ItemType.costume;
    }

    public string BuffDescription
    {
        get
        {
            if (buff == null)
                return string.Empty;
            else
                return buff.GetDescription();
        }
    }

	public int HeroId
	{
		get
		{
			return heroId;
		}
	}

	public GameObject Prefab
	{
		get
		{
            return prefab;
		}
	}

    /// <summary>
    /// Ids containing "default" are always unlocked. Any other id needs a matching entry in the
    /// current player's item list.
    /// </summary>
    public bool IsUnlocked
    {
        get
        {
            if (this.ItemId.Contains("default"))
                return true;
            else
                return Singleton<GlobalGameController>.Instance.CurrentPlayer.items.FindIndex((imd) => imd.id == this.ItemId) >= 0;
        }
    }

    public override void Init()
    {
        base.Init();
        if (customDataDictionary != null)
        {
            string heroIdStr = string.Empty;
            if (customDataDictionary.TryGetValue("heroId", out heroIdStr))
            {
                // If the text is not a number, TryParse sets heroId to 0.
                int.TryParse(heroIdStr, out heroId);
            }

            string conditionType = string.Empty;
            string conditionData = string.Empty;
            if (customDataDictionary.TryGetValue("conditionType", out conditionType))
            {
                customDataDictionary.TryGetValue("conditionData", out conditionData);
                // conditionData stays empty when only the type key is present.
                condition = Condition.CreateCondition(conditionType, conditionData);
            }
        }

        if (condition == null)
        {
            condition = new Condition_AlwaysSuccess();
        }

        buff = null;
        if (customDataDictionary != null)
        {
            string buffType = string.Empty;
            string buffData = string.Empty;
            if (customDataDictionary.TryGetValue("buffType", out buffType))
            {
                customDataDictionary.TryGetValue("buffData", out buffData);
                buff = Buff.CreateBuff(buffType, buffData);
            }

            string battlePowerStr = string.Empty;
            if (customDataDictionary.TryGetValue("battlePower", out battlePowerStr))
            {
                // If the text is not a number, TryParse sets battlePower to 0 and overwrites any
                // earlier value.
                int.TryParse(battlePowerStr, out battlePower);
            }
        }

        if (buff == null)
        {
            buff = new Buff_None();
        }
    }

    public IEnumerator LoadPrefab()
    {
        if (prefab != null)
        {
            // A prefab that is already loaded is kept, and no new load starts.
            yield break;
        }

        // The prefab path is the costume folder followed by the item id.
        ResourceRequest request = Resources.LoadAsync("Prefabs/Items/Costumes/" + ItemId, typeof(GameObject));
        yield return request.isDone;
        // If the asset is missing or not a GameObject, prefab stays null.
        if (request.asset is GameObject)
        {
            prefab = (GameObject)request.asset;
        }

        yield return null;
    }

	public CostumeLogic InstantiateCostume()
	{
        if (prefab != null)
        {
            GameObject costumeObject = GameObject.Instantiate(prefab);
            CostumeLogic costumeLogic = costumeObject.GetComponent<CostumeLogic>();

            // A new buff is created from the data for each spawned costume instead of handing over
            // the field.
            Buff buff = null;
            string buffType = string.Empty;
            string buffData = string.Empty;
            if (customDataDictionary != null && customDataDictionary.TryGetValue("buffType", out buffType))
            {
                customDataDictionary.TryGetValue("buffData", out buffData);
                buff = Buff.CreateBuff(buffType, buffData);
            }

            if (buff == null)
                buff = new Buff_None();

            costumeLogic.Init(buff);
            return costumeLogic;
        }
        return null;
    }

	public void UnloadPrefab()
	{
		prefab = null;
	}
}
