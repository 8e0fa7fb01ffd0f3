/*
 * Every requiredComboNum combo events, this talent drops a meteor onto the main ball's current
 * position, and the meteor explodes when it lands. Start loads the meteor prefab once and
 * subscribes to ComboManager.OnComboAdded. End drops the cached prefab and unsubscribes. Both are
 * guarded by isActivated, so repeated calls do nothing. The handler keeps its own count of events
 * and ignores the combo value it is passed.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class TalentPassive_Ignite_ComboMeteor : TalentPassive
{
    /// <summary>
    /// Combo events needed per meteor. This is also the fallback when param_1 does not parse as an
    /// integer.
    /// </summary>
    private int requiredComboNum = 10;
    private GameObject fx_meteor_prefab;
    private string fx_meteor_prefab_path = "Prefabs/Particles/Particle_Meteor_2D";
    /// <summary>
    /// Combo events seen since the last meteor. End and Start do not reset it, so a later
    /// activation continues counting from where it stopped.
    /// </summary>
    private int count;

    public TalentPassive_Ignite_ComboMeteor(Talent.SerializedData _data)
    {
        data = _data;
        if (!Int32.TryParse(data.param_1, out requiredComboNum))
        {
            requiredComboNum = 10;
        }
    }

    public override string GetDescription()
    {
        return string.Format(base.GetDescription(), data.param_1);
    }

    public override void Start(Hero hero)
    {
        if (isActivated)
        {
            return;
        }
        base.Start(hero);

        if (fx_meteor_prefab == null)
        {
            fx_meteor_prefab = Resources.Load<GameObject>(fx_meteor_prefab_path);
        }

        ComboManager.OnComboAdded += ComboManager_OnComboAdded;
    }

    public override void End(Hero hero)
    {
        if (!isActivated)
        {
            return;
        }
        base.End(hero);
        fx_meteor_prefab = null;
        ComboManager.OnComboAdded -= ComboManager_OnComboAdded;
    }

    private void ComboManager_OnComboAdded(int curCombo)
    {
        count++;
        // With requiredComboNum 10, the tenth event triggers. The count is reset only when a
        // meteor actually spawns, so without a prefab the modulo still fires at 20, 30 and so on.
        if (count % requiredComboNum == 0)
        {
            if (fx_meteor_prefab != null)
            {
                count = 0;
                Vector3 targetPos = SingleInstance<BattleController>.Instance.MainBall.transform.position;
                Vector3 spawnPos = targetPos + new Vector3(-4, 10, 0);
                GameObject tempGO = GameObject.Instantiate(fx_meteor_prefab, spawnPos, fx_meteor_prefab.transform.rotation);
                if (tempGO != null)
                {
                    Meteor meteor = tempGO.GetComponent<Meteor>();
                    meteor.SetActive(true);
                    ExecuteEvents.Execute<IHasOwner<Character>>(tempGO, null, (x, y) => x.SetOwner(GlobalGameController.Instance.CurrentPlayer.CurrentHero));
                    MoveToAnimation mta = meteor.GetComponent<MoveToAnimation>();
                    if (mta == null)
                    {
                        mta = meteor.gameObject.AddComponent<MoveToAnimation>();
                    }
                    // The meteor starts 4 units left and 10 up, then travels to the captured ball
                    // position in 0.5 seconds. OnMeterorHitGround then detonates it through IBomb.
                    mta.MoveTo(targetPos, 0.5f, EaseType.none, null, OnMeterorHitGround);
                }
            }
        }
    }

    private void OnMeterorHitGround(GameObject go)
    {
        ExecuteEvents.Execute<IBomb>(go, null, (x, y) => x.Explode(0));
    }
}
