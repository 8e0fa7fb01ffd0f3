/*
 * Two meteor-skill talents read their numbers from configuration. The amount talent only stores a
 * meteor count modifier. The oil talent loads an oil surface prefab in Init, subscribes to the
 * static Meteor.OnMeteorExploded event in Start and unsubscribes in End; in between, it spawns a
 * timed oil patch under each exploding meteor.
 */
using UnityEngine;

public class TalentSkill_Meteor_Amount : TalentSkill
{
    public int maxMeteorNumModifier = 3;

    public TalentSkill_Meteor_Amount(Talent.SerializedData _data) : base()
    {
        this.data = _data;

        if (!int.TryParse(this.data.param_1, out this.maxMeteorNumModifier))
        {
            this.maxMeteorNumModifier = 3;
        }
    }

    public override string GetDescription()
    {
        // The description formats the raw param_1 string rather than the parsed field.
        return string.Format(base.GetDescription(), this.data.param_1);
    }

    public override void Init(UltimateSkill skill)
    {
        base.Init(skill);
    }
}

public class TalentSkill_Meteor_Oil : TalentSkill
{
    GameObject oil_prefab;
    public string oil_prefab_path = "Prefabs/Items/item_surface_oil";
    public float duration = 12f;
    public int maxMeteorNumModifier = 2;

    public TalentSkill_Meteor_Oil(Talent.SerializedData _data) : base()
    {
        this.data = _data;

        if (!float.TryParse(this.data.param_1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out this.duration))
        {
            this.duration = 12f;
        }

        if (!int.TryParse(this.data.param_2, out this.maxMeteorNumModifier))
        {
            this.maxMeteorNumModifier = 2;
        }
    }

    public override string GetDescription()
    {
        return string.Format(base.GetDescription(), this.data.param_1);
    }

    public override void Init(UltimateSkill skill)
    {
        base.Init(skill);

        this.oil_prefab = Resources.Load(this.oil_prefab_path) as GameObject;
    }

    public override void Start(UltimateSkill skill)
    {
        base.Start(skill);
        // Init must already have loaded the prefab, since the handler reads its rotation on every
        // explosion.
        Meteor.OnMeteorExploded += this.OnMeteorExplode;
    }

    private void OnMeteorExplode(Meteor meteor)
    {
        Vector3 pos = meteor.transform.position;
        // The oil is placed at the meteor's horizontal position, with height forced to 0.
        pos.y = 0f;
        GameObject oil = MonoBehaviour.Instantiate(
            original: this.oil_prefab,
            position: pos,
            rotation: this.oil_prefab.transform.rotation
        );
        // Each patch gets the configured duration, which is 12 seconds unless param_1 parses.
        oil.GetComponent<GroundSurfaceOil>().duration = this.duration;
    }

    public override void End(UltimateSkill skill)
    {
        base.End(skill);

        Meteor.OnMeteorExploded -= this.OnMeteorExplode;
    }

    public override void Clear()
    {
        base.Clear();

        this.oil_prefab = null;
    }
}
