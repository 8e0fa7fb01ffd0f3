/*
 * Ice wall talents hook into an ultimate ice wall skill. OverrideIcewall lets a talent supply its
 * own object for the wall with index i; the base reports false and hands back nothing. The snowman
 * talent loads its prefab in Start and replaces every tenth wall. The cooldown talent moves other
 * heroes' last skill use times back when the skill starts. The water talent places a timed water
 * surface at the centre of the remaining walls.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class TalentSkill_Icewall : TalentSkill
{
    public TalentSkill_Icewall()
    {
    }

    public virtual bool OverrideIcewall(int i, out GameObject iceWall)
    {
        iceWall = null;
        return false;
    }
}

public class TalentSkill_Icewall_Snowman : TalentSkill_Icewall
{
    private GameObject snowman_prefab;
    private string snowman_prefab_path = "Prefabs/Items/Snowman";

    public TalentSkill_Icewall_Snowman(Talent.SerializedData _data) : base()
    {
        this.data = _data;
    }

    public override void Start(UltimateSkill skill)
    {
        base.Start(skill);

        this.snowman_prefab = Resources.Load<GameObject>(this.snowman_prefab_path);
    }

    public override bool OverrideIcewall(int i, out GameObject iceWall)
    {
        iceWall = null;
        // Indices 0, 10, 20 and so on get a snowman. Until Start has loaded the prefab, every
        // index is left alone.
        if (this.snowman_prefab != null && i % 10 == 0)
        {
            iceWall = GameObject.Instantiate(this.snowman_prefab);
            return true;
        }
        return false;
    }
}

public class TalentSkill_Icewall_RefreshCooldown : TalentSkill_Icewall
{
    private UltimateSkill m_Skill;
    private float skillEnergyMulitplier = 0.75f;

    public TalentSkill_Icewall_RefreshCooldown(Talent.SerializedData _data) : base()
    {
        this.data = _data;
        if (!float.TryParse(this.data.param_1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out this.skillEnergyMulitplier)) this.skillEnergyMulitplier = 0.75f;
    }

    public override string GetDescription()
    {
        try
        {
            return string.Format(Singleton<TextDatabase>.Instance.uielementDict[this.data.className + "_d"]);
        }
        catch
        {
            return this.data.descriptionRaw;
        }
       
    }

    public override void Init(UltimateSkill skill)
    {
        base.Init(skill);

        // The skill is kept so Clear can set its energy multiplier back to 1.
        this.m_Skill = skill;
        this.m_Skill.EnergyMulitplier = this.skillEnergyMulitplier;
    }

    public override void Start(UltimateSkill skill)
    {
        base.Start(skill);

        foreach (Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
        {
            // Every hero except the skill's owner has its current skill's last use time moved 999
            // seconds earlier.
            if (hero != skill.GetOwner())
            {
                UltimateSkill anotherSkill = hero.MyGameObject.GetComponent<HeroSpellCaster>().CurrentSkill;
                anotherSkill.LastUseSkillTime -= 999f;
            }
        }
    }

    public override void Clear()
    {
        base.Clear();

        if (this.m_Skill != null)
        {
            this.m_Skill.EnergyMulitplier = 1f;
        }
    }
}

public class TalentSkill_Icewall_WaterSurface : TalentSkill_Icewall
{
    private GameObject waterSurface_prefab;
    private string waterSurface_prefab_path = "Prefabs/Items/item_surface_water_40s";
    private float waterSurface_Duration = 10f;

    public TalentSkill_Icewall_WaterSurface(Talent.SerializedData _data) : base()
    {
        this.data = _data;
        if (!float.TryParse(this.data.param_1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out this.waterSurface_Duration))
        {
            this.waterSurface_Duration = 10f;
        }
    }

    public override void Start(UltimateSkill skill)
    {
        base.Start(skill);

        this.waterSurface_prefab = Resources.Load<GameObject>(this.waterSurface_prefab_path);
    }

    private void OnAllIcewallDisappear(UltimateSkill_IceWall skill, List<GameObject> icewallList)
    {
        if (this.waterSurface_prefab == null)
        {
            return;
        }
        Vector3 center = Vector3.zero;
        int cnt = 0;
        // The center is the mean of the walls still present, e.g. walls at (0,0,0) and (4,0,2)
        // give (2,0,1). Destroyed entries are skipped.
        for (int i = 0; i < icewallList.Count; i++)
        {
            if (icewallList[i] != null)
            {
                center += icewallList[i].transform.position;
                cnt++;
            }
        }
        center /= cnt;
        GameObject waterInstance = GameObject.Instantiate(this.waterSurface_prefab, center, waterSurface_prefab.transform.rotation);
        // The spawned surface's lifetime is set through IGroundSurface.SetTime to the configured
        // duration, which is 10 seconds by default.
        ExecuteEvents.Execute<IGroundSurface>(waterInstance, null, (x, y) =>
        {
            x.SetTime(this.waterSurface_Duration);
        });

        // Dropping the prefab means only one water surface is made until Start loads it again.
        this.waterSurface_prefab = null;
    }
}
