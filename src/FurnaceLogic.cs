/*
 * Runs a furnace hazard that burns for triggerDuration seconds when a ball hits it or OnTrigger is
 * called, then shows a ready state after triggerInterval more seconds. Awake configures the
 * damage-on-touch object and fetches the colour logic before any trigger. OnTriggered enables
 * damage, effects and looping sound, then hands off to startReadyTimer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FurnaceLogic : MonoBehaviour, IBallHit {
	[Header("Damage")]
	public DamagableOnTouch_Ext dot_e;

	[Header("Effect")]
	public BattleEffectName additionalEffect;
	public BattleEffect.BasicParam effectParam;
	public ParticleSystem fx_active;
	public ParticleSystem fx_ready;
	public GameObject activeReadyHalo;

	[Header("Sound")]
	public AudioSource loopingSource;
	public AudioClip sfx_Burn;

	private PropChangeColorLogic my_pccl;

	public float triggerDuration = 10;
	public float triggerInterval = 5;

	/// <summary>
	/// Starting at -99 lets the first trigger fire immediately with the default interval of 5.
	/// </summary>
	private float lastTriggerTime = -99;
	
	public float damagePerTick = 20;
	public float elementalScaling = 0.5f;

	/// <summary>
	/// Read once per burn at the start of OnTriggered; for example, 20 + 0.5 × 40 element damage
	/// gives 40.
	/// </summary>
	private float CalculatedDamage => damagePerTick +
	                                  elementalScaling * GlobalGameController.Instance.CurrentPlayer.CurrentHero
		                                  .Attribute_ElementDamage.CurrentValue;

	public float ticksPerSecond = 5;

	void Awake() {
		dot_e.additionalEffect = additionalEffect;
		dot_e.effectParam = effectParam;
		dot_e.dealsDamageOnTick = true;
		dot_e.ticksPerSecond = ticksPerSecond;
		dot_e.damageMode = DamagableOnTouch.DamageMode.fix;
		my_pccl = GetComponent<PropChangeColorLogic>();
	}

	IEnumerator startReadyTimer() {
		setFX(fx_active, false);
		activeReadyHalo.SetActive(false);
		yield return new WaitForSeconds(triggerInterval);
		activeReadyHalo.SetActive(true);
		my_pccl.ShowActivateState();
		setFX(fx_ready, true);
	}

	void setFX(ParticleSystem ps, bool toggle) {
		if (toggle) {
			ps.Play(true);
		}
		else {
			ps.Stop(true);
		}
	}

	IEnumerator OnTriggered() {
		dot_e.damage = CalculatedDamage;
		dot_e.gameObject.SetActive(true);
		setFX(fx_active, true);
		my_pccl.ShowNormalState();
		setFX(fx_ready, false);
		AudioManager.PlayAudio(loopingSource, sfx_Burn, true);
		yield return new WaitForSeconds(triggerDuration);
		// Restarts the cooldown from the end of the burn, so the next trigger opens as the ready
		// timer finishes.
		lastTriggerTime = Time.time;
		AudioManager.Stop(loopingSource);
		dot_e.gameObject.SetActive(false);
		StartCoroutine(startReadyTimer());
	}

	public void OnTrigger() {
		if (Time.time - lastTriggerTime > triggerInterval) {
			StartCoroutine(OnTriggered());
			// Pushing the time far ahead makes the difference negative, so further triggers are
			// ignored until the burn ends.
			lastTriggerTime = Time.time + 100000;
		}
	}

	public void OnBallHit(Collider ball, Vector3 position) {
		if (Time.time - lastTriggerTime > triggerInterval) {
			StartCoroutine(OnTriggered());
			lastTriggerTime = Time.time + 100000;
		}
	}
}
