/*
 * Spins a hazard that damages what it touches on the damagable layer. Each enable restarts its
 * timer, its hit memory and its looping spin sound, and adds one to the saved prop_axe research
 * progress. Every frame it turns at a research-boosted rate and may move outward along local z.
 * Each qualifying trigger entry sends damage and a hit recovery, plays a sound and spawns a pooled
 * effect, with a capped bonus for repeat hits.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class LumberyardAxeLogic : MonoBehaviour {

    public float autoRotateSpeed = 360f;
    public LayerMask damagableLayer;
    public GameObject fx_hit;
    public int damage = 1;
    public float damageBuffPerSec = 0.66f;
    private CalculatedDamageData damageData;

    //sfx
    [Header("SFX")]
    public AudioSource m_Audio;
    public AudioSource s_Audio;
    public AudioClip sfx_rotating;
    public AudioClip sfx_hit;

    float enableTime;
    int bonusSpeed;
    int defaultDamage;
    int maxBonusDamage;

    [Header ("Additional Behavior Logic")]
    public float increasingRadiusSpeed;
    float startRadius;

    private List<hitvalue> hitList = new List<hitvalue>();
    public class hitvalue {
        public GameObject mobj;
        public int hits;

        public hitvalue(GameObject obj) {
            mobj = obj;
            hits = 0;
        }

        /// <summary>
        /// The count lags contacts by one because the first contact adds an entry at 0 without
        /// counting: contacts 2 to 5 give counts 1 to 4, which return 0, 1, 0, 2.
        /// </summary>
        public int getHits() {
            if (hits <= 1)
                return 0;

            if (hits % 2 == 0) {
                return (hits / 2);
            } else
                return (hits / 2 - 1);
        }
    }

    void Awake() {
        damageData = CalculatedDamageData.One;
        damageData.source = gameObject;
        defaultDamage = damage;

        bonusSpeed = Singleton<ResearchPool>.Instance.getInteger(researchType.prop_axe, upgradeType.axe_spin);
        maxBonusDamage = Singleton<ResearchPool>.Instance.getInteger(researchType.prop_axe, upgradeType.axe_damage);
        startRadius = (transform.localPosition).z;
    }

    private void OnEnable() {
        AudioManager.PlayAudio(s_Audio, sfx_rotating, true);
        enableTime = Time.time;
        damageData.damage = defaultDamage;

        //auto-add to researchSaveData
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find(rdata => rdata.rType == researchType.prop_axe).increaseAmount(1, Singleton<ResearchPool>.Instance.getConditionUpgradeArray(researchType.prop_axe));

        hitList.Clear();
    }

    void OnDisable () {
        AudioManager.Stop (s_Audio);
    }

    void Update() {
        if (enabled) {
            int _time = Mathf.FloorToInt(Time.time - enableTime);

            // After 3 s with buff 0.66 and base 1: 3 * 0.66 + 1 = 2.98, rounded to 3.
            damageData.damage = Mathf.RoundToInt(_time * damageBuffPerSec + defaultDamage);
            if (increasingRadiusSpeed != 0) {
                // The radius grows linearly from the z read in Awake, so a speed of 2 moves it 2
                // units out per second.
                transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, startRadius + ((Time.time - enableTime) * increasingRadiusSpeed));
            }
        }

        // bonusSpeed is a percent boost: 360 with 25 gives 360 * 125 / 100 = 450 degrees per
        // second.
        transform.Rotate(Vector3.up * autoRotateSpeed * ((100f + bonusSpeed) / 100f) * Time.deltaTime);
    }

    // 2020.08.28 - Hit not only mobs but also destructible
    void OnTriggerEnter (Collider other) {
		// A target needs the layer, no neutral tag and an IOnAppyDamage handler; anything else is
		// ignored, with no sound and no counting.
		if (other.gameObject.HasLayer(damagableLayer.value) && !other.gameObject.CompareTag(GlobalSettings.tag_neutral) && ExecuteEvents.CanHandleEvent<IOnAppyDamage>(other.gameObject)) {
            AudioManager.PlayAudio (m_Audio, sfx_hit);

            var firstHit = hitList.Find (hv => hv.mobj == other.gameObject);
            int additionalDamageHit = 0;
            if (firstHit != null) {
                firstHit.hits += 1;
                // Each step adds 20, clamped to 0..maxBonusDamage: with a cap of 30, two steps
                // give 40, cut to 30.
                additionalDamageHit = firstHit.getHits()*20;
                additionalDamageHit = Mathf.Clamp (additionalDamageHit, 0, maxBonusDamage);
            } else {
                hitList.Add (new hitvalue (other.gameObject));
            }

            damageData.damage = Mathf.RoundToInt(Mathf.FloorToInt(Time.time - enableTime) * damageBuffPerSec + defaultDamage) + additionalDamageHit;
            ExecuteEvents.Execute<IOnAppyDamage>(other.gameObject, null, (x, y) => x.OnApplyDamage(damageData, showDamageFx:true));
            ExecuteEvents.Execute<IFaintable>(other.gameObject, null, (x, y) => x.EnterHitRecovery(1, HitDegree.mid, HitAnimWay.normal, true));

            // 2022.01.10 - Can customize fx
            if (fx_hit != null) {
                SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_hit, other.transform.position, fx_hit.transform.rotation);
            }
        }
    }
}
