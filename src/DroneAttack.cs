/*
 * An attack drone. When its trigger touches an attackable layer, it spawns a hit effect, plays a
 * hit sound and deals damageData. It also sets a half-second hit recovery and adds an optional
 * extra effect plus the base Drone effect. SetTier must run after the owning power-up is set and
 * before any hits. It reads damage, ping-pong and collider size from the power-up's current tier.
 * With ping-pong on, a coroutine moves the drone in and out along its local offset.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class DroneAttack : Drone 
{	
    public LayerMask attackableLayer;
    public Collider collider_satellite;
    public Collider collider_lightSaber;
    CalculatedDamageData damageData;
    bool pingpong;

    public BattleEffectName additionalEffect;
	public BattleEffect.BasicParam effectParam;

    void OnTriggerEnter(Collider other)
    {
        if(((1 << other.gameObject.layer) & attackableLayer.value) > 0)
        {
            IDamagable iDamagable = other.GetComponent<IDamagable>();
            // Targets marked as not damagable by the player are ignored. Objects without
            // IDamagable are still hit.
            if (iDamagable != null && !iDamagable.IsDamagableToPlayer)
                return;

            SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(hitEffect, other.transform.position);
			AudioManager.PlayAudio(m_Audio, sfx_hit);
            ExecuteEvents.Execute<IOnAppyDamage>(other.gameObject, null,
                (x, y) => x.OnApplyDamage(damageData, true));
            ExecuteEvents.Execute<IFaintable>(other.gameObject, null,
                (x, y) => x.EnterHitRecovery(0.5f, HitDegree.mid, HitAnimWay.normal, false));

            if (ExecuteEvents.CanHandleEvent<IEffectable>(other.gameObject) && additionalEffect != BattleEffectName.None)
            {
                BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(additionalEffect, effectParam,
                    Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);

                if (effect != null)
                {
                    // 해당 effect를 맞은 객체에 보냄
                    ExecuteEvents.Execute<IEffectable>(other.gameObject, null,
                        (x, y) => x.Add(effect));
                }
            }

            ApplyEffect(other);
        }
    }

    public void stopPingPong()
    {
        // StopAllCoroutines stops every coroutine on this component, not only the ping-pong.
        if (pingpong)
            StopAllCoroutines();
    }

    public void beginPingPong()
    {
        if (pingpong)
        {
            StopAllCoroutines();
            StartCoroutine(PingPong());
        }
    }

    static ExecuteEvents.EventFunction<IFaintable> dwi;

    public IEnumerator PingPong()
    {
        // The direction comes from the current local offset, and the distance along it runs from 1
        // to 2.5 units. |sin(5t)| repeats about every 0.63 s. Restarting keeps the same direction,
        // since only the length changes. A zero offset gives a zero direction, and the drone stays
        // at the centre.
        Vector3 normalVector = transform.localPosition;
        normalVector.Normalize();
        while (true)
        {
            transform.localPosition = normalVector * (1 + 1.5f * Mathf.Abs(Mathf.Sin(2.5f * 2 * Time.time)));
            yield return null;
        }
    }

    public override void SetTier(int _tier)
    {
        base.SetTier(_tier);

		int atk = 1;
		damageData = CalculatedDamageData.One;
		// If the parameter does not parse, the damage of CalculatedDamageData.One is kept.
		if (int.TryParse(powerup.getParamAttributeBetween(0, false), out atk))
        {
            damageData.damage = atk;
        }

		// Only the exact string "True" turns ping-pong on.
		pingpong = powerup.GetCurrentTierAttribute.param4 == "True";

        // "Large" turns off the satellite collider and turns on the light-saber collider. Any
        // other value does the reverse. A collider left unassigned is skipped.
        if (powerup.GetCurrentTierAttribute.param2.Equals("Large"))
        {
            if (collider_satellite != null)
                collider_satellite.enabled = false;
            if (collider_lightSaber != null)
                collider_lightSaber.enabled = true;
        }
        else
        {
            if (collider_satellite != null)
                collider_satellite.enabled = true;
            if (collider_lightSaber != null)
                collider_lightSaber.enabled = false;
        }
    }
}
