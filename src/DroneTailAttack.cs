/*
 * Damages, staggers and applies the drone's effect to each attackable enemy whose collider it
 * touches, with the damage and the effect strength read from the current tier.
 */
using UnityEngine.EventSystems;
using UnityEngine;

public class DroneTailAttack : Drone 
{
	public LayerMask attackableLayer;
	CalculatedDamageData damageData;

	protected void OnTriggerEnter(Collider other)
    {
	    if(CustomMethods.HasLayer((1 << other.gameObject.layer), attackableLayer.value))
	    {
            IDamagable damagable = other.GetComponent<IDamagable>();
            // Enemies that report they cannot be damaged by the player are skipped entirely, with
            // no effect or sound.
            if (damagable!=null && damagable.IsDamagableToPlayer==false)
                return;
            SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(hitEffect, other.transform.position);
            AudioManager.PlayAudio(m_Audio, sfx_hit);
	        ExecuteEvents.Execute<IOnAppyDamage>(other.gameObject, null, (x, y) => x.OnApplyDamage(damageData));
            // The stagger is fixed at 0.5s whatever the tier.
            ExecuteEvents.Execute<IFaintable>(other.gameObject, null, (x, y) => x.EnterHitRecovery(0.5f, HitDegree.mid, HitAnimWay.normal, false));
            ApplyEffect(other);
		}
	}

	public override void SetTier (int _tier)
	{
		base.SetTier (_tier);

        int paramInt = 1;
        // Reset to one before parsing, so a failed parse leaves the damage of
        // CalculatedDamageData.One.
        damageData = CalculatedDamageData.One;
        if (int.TryParse(powerup.getParamAttributeBetween(0, false), out paramInt))
        {
            damageData.damage = paramInt;
        }

        float duration = 1;
        float initDegree = 0.5f;
        // Duration and initDegree are applied only when both parameters 1 and 2 parse; otherwise
        // the effect keeps its previous options.
        if (float.TryParse(powerup.getParamAttributeBetween(1, true), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out duration) && float.TryParse(powerup.getParamAttributeBetween(2, true), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out initDegree))
        {
            // The options are read, changed and assigned back as a whole.
            BattleEffect.BasicParam basicParam = normalEffect.attributeOptions;
            basicParam.duration = duration;
            basicParam.initDegree = initDegree;
            normalEffect.attributeOptions = basicParam;
        }
    }
}
