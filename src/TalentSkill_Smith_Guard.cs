/*
 * Smith talent that changes each bell it decorates between Start and End. The bell's max HP is
 * scaled, and a guard prefab loaded from Resources takes the bell's place.
 */
using UnityEngine;

public class TalentSkill_Smith_Guard : TalentSkill_Smith {

    private GameObject guard_prefab;
    public string guard_prefab_path = "Prefabs/Items/item_cannonGuard";

	private float stimulateRangeMultiplier = 0.5f;

	private float maxHpMultiplier = 0.5f;

	public TalentSkill_Smith_Guard(Talent.SerializedData _data) {
        data = _data;
		if (!float.TryParse (data.param_1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out stimulateRangeMultiplier)) {
			stimulateRangeMultiplier = 0.5f;
		}

		if (!float.TryParse (data.param_2, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out maxHpMultiplier)) {
			maxHpMultiplier = 0.5f;
		}

    }

    public override string GetDescription()
    {
		try {
			// Inserts the raw param strings, not the parsed values, so a fallback default never
			// shows in the text.
			return string.Format (base.GetDescription(), data.param_1, data.param_2);
		} catch (System.FormatException) {
			return base.GetDescription ();
		}
    }

    public override void Start(UltimateSkill skill)
    {
        base.Start(skill);
        guard_prefab = Resources.Load<GameObject>(guard_prefab_path);
    }

    public override void End(UltimateSkill skill)
    {
        base.End(skill);
        // With the prefab cleared, DecorateBell returns early until Start loads it again.
        guard_prefab = null;
        return;
    }

    public override void DecorateBell(GameObject ring)
    {
        base.DecorateBell(ring);
        if (this.guard_prefab == null)
        {
            return;
        }
		var health = ring.GetComponent<IHealth> ();
		// The cast truncates, so a multiplier of 0.5 on MaxHP 101 gives a new max of 50.
		health.MaxHP = (int)(maxHpMultiplier*health.MaxHP);
        var guard = GameObject.Instantiate(this.guard_prefab, ring.transform.position, this.guard_prefab.transform.rotation);
        var rl = ring.GetComponent<RingLogic>();
        rl.ReplaceBell(guard, Vector3.up * 0.30f, false);
        // Raises the damage logic's head transform one unit along its own up axis.
        rl.GetComponent<DamagableLogic>().headTransform.Translate(Vector3.up * 1f, Space.Self);
        // Moves the guard one level up the hierarchy, to the parent of whatever ReplaceBell left
        // as its parent.
        guard.transform.SetParent(guard.transform.parent.parent);
    }

}
