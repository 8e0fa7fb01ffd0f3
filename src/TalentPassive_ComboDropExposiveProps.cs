/*
 * Every requiredComboNum combo events, drops an explosive crate from 20 units above a random
 * living zombie. With no zombie alive, it drops above a random point in the stage's main zone
 * instead. Start resets the counter, subscribes to ComboManager.OnComboAdded and loads the prefab
 * once. End unsubscribes and drops the cached prefab. The handler counts events itself and ignores
 * the combo value it is given.
 */
using System;
using UnityEngine;

public class TalentPassive_ComboDropExposiveProps : TalentPassive
{
    public int requiredComboNum = 15;
    private GameObject item_bomb_prefab;
    public string item_bomb_prefab_path = "Prefabs/Items/WIP/NewProps/Crates/prop_explosive_crate_3_3_free";

    private int count;

    public TalentPassive_ComboDropExposiveProps(Talent.SerializedData _data)
    {
        data = _data;
        if (!Int32.TryParse(data.param_1, out requiredComboNum))
        {
            requiredComboNum = 15;
        }
    }

    public override string GetDescription()
    {
        try
        {
            // The description receives the parsed count rather than the raw param_1 text, so a
            // failed parse shows the default 15.
            return string.Format(base.GetDescription(), requiredComboNum);

        }
        catch (FormatException)
        {
            return base.GetDescription();
        }
    }

    public override void Start(Hero hero)
    {
        if (isActivated)
        {
            return;
        }
        base.Start(hero);
        count = 0;
        ComboManager.OnComboAdded += ComboManager_OnComboAdded;
        if (item_bomb_prefab == null)
        {
            item_bomb_prefab = Resources.Load<GameObject>(item_bomb_prefab_path);
        }
    }

    public override void End(Hero hero)
    {
        if (!isActivated)
        {
            return;
        }
        base.End(hero);
        ComboManager.OnComboAdded -= ComboManager_OnComboAdded;
        item_bomb_prefab = null;
    }

    private void SpawnExplosiveProp()
    {
        if (item_bomb_prefab == null)
        {
            return;
        }

        Vector3 spawnPos = Vector3.zero;

        LevelLogic stage = SingleInstance<BattleController>.Instance.CurrentStage;

        if (stage.alivedZombies.Count > 0)
        {
            // Random.Range with integer bounds excludes the upper bound, so any index from 0 to
            // Count - 1 can be picked.
            spawnPos = stage.alivedZombies[UnityEngine.Random.Range(0, stage.alivedZombies.Count)].transform.position;
        }
        else
        {
            spawnPos = Rect2D.GetRandomLocation(SingleInstance<BattleController>.Instance.CurrentStage.MainZone, 3);
        }
        // Spawning high above the chosen spot lets the crate fall onto it.
        GameObject.Instantiate(item_bomb_prefab, spawnPos + Vector3.up * 20f, item_bomb_prefab.transform.rotation);
    }

    private void ComboManager_OnComboAdded(int curCombo)
    {
        count++;
        if (count % requiredComboNum == 0)
        {
            // The counter resets before spawning, so a missing prefab still costs a full cycle of
            // combos.
            count = 0;
            SpawnExplosiveProp();
        }
    }
}
