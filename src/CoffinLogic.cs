/*
 * Builds a coffin-shaped bounce surface. It opens on start, or after ballHitThreshold ball hits
 * when it is breakable. Opening disables the door collider, fires OnCoffinOpened, and starts a
 * timer that hides the lid. During a stage it spawns a unit chosen by difficulty, and it drops the
 * gold reward when one is set. When shakesPeriodically is set, it shakes at random intervals
 * through CoffinAnimLogic until it opens.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class CoffinLogic : NormalBounceLogic, IBallHit {
    [Header("Coffin")]
    public bool openOnStart;
    public bool isBreakable;
    public int ballHitThreshold = 5;
    int ballHitCount = 0;
    bool isOpen = false;
    public Collider doorCollider;

	[Header("Spawning")]
	public List<ZombiePlaceHolderUnit> units;
	public Transform spawnPoint;
    public int goldReward;
    public GameObject chestLight;
    public GameObject goldVFX;
    public Vector3 goldOffset;
	public bool ejectSpawnedObject;
    public float ejectForce = 1000;
    public float ejectTime = 1f;

    [Header("Shaking")]
    public bool shakesPeriodically;
    public float shakeInterval;
    public float shakeVariation;
    float shakeTimer;

	[Header("VFX")]
	public float lidDisappearTimeAfterOpen;
    public GameObject disappearVFX;
    public GameObject lid;
    public Transform disappearVFXPos;
    public UnityEvent OnCoffinOpened;

	[Header("SFX")]
	public AudioClip sfx_breakOpen;

	void Awake() {
		base.Awake();
		m_Audio = GetComponent<AudioSource>();
		if (doorCollider == null) {
			Debug.LogError("Door Collider is not assigned");
		}
		if (openOnStart) {
			Open();
		}
        // Each shake gap is drawn from shakeInterval ± shakeVariation. An interval of 3 and a
        // variation of 1 gives a gap between 2 and 4 seconds.
        shakeTimer = shakeInterval + Random.Range(-shakeVariation, shakeVariation);
        if(shakesPeriodically){
            StartCoroutine(shakeRoutine());
        }
	}

    IEnumerator shakeRoutine(){
        // The loop ends once the coffin is open, so shaking stops for good.
        while(!isOpen){
            if(shakeTimer <= 0){
                shakeTimer = shakeInterval + Random.Range(-shakeVariation, shakeVariation);
                GetComponent<CoffinAnimLogic>().Shake();
            }
            shakeTimer -= Time.deltaTime;
            yield return null;
        }
    }

    IEnumerator lidRoutine(){
        // Counts the field itself down. After the lid hides, the pooled disappear VFX spawns and
        // CoffinAnimLogic is allowed to bounce again.
        while(lidDisappearTimeAfterOpen > 0){
            lidDisappearTimeAfterOpen -= Time.deltaTime;
            yield return null;
        }
        lid.SetActive(false);
        SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(disappearVFX, disappearVFXPos.position);
        GetComponent<CoffinAnimLogic>().setFinishedOpeningAnimation();
    }
    public void OnBallHit(Collider ball, Vector3 pos) {
        // Every hit bounces and pops the text, but hits are counted only on breakable coffins.
        // With a threshold of 5, the fifth hit opens the coffin, and the isOpen check prevents a
        // second open on later hits.
        base.OnBallHit(ball, pos);
        SingleInstance<PinballUtility>.Instance.PopupInWorldCanvas(ObjectPhysicScale.GetGameObjectPhysicTop(gameObject), Singleton<TextDatabase>.Instance.gameplayData.bang, Color.white, 71.5f, UIDynamicText.PopupStyle.fast);
        if (isBreakable) {
            ++ballHitCount;
            if (ballHitCount >= ballHitThreshold && !isOpen) {
                isOpen = true;
                Open();
            }
        }
	}


	public void Open() {

		AudioManager.PlayAudio(m_Audio, sfx_breakOpen);
		doorCollider.enabled = false;
		isOpen = true;

        if (OnCoffinOpened != null){
            OnCoffinOpened.Invoke();
        }

        StartCoroutine(lidRoutine());
        
        // Survival mode replaces the inspector list with two generated units: Boy at tier 2, plus
        // HumanRanger on wooden surfaces or Male otherwise. Male moves to tier 2 from survival
        // tier 3, and HumanRanger from tier 4.
        if (SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.survival) {
            units = new List<ZombiePlaceHolderUnit>();

            ZombiePlaceHolderUnit boy = new ZombiePlaceHolderUnit() { zombieName = "Boy", zombieTier = 2 };
            ZombiePlaceHolderUnit male = new ZombiePlaceHolderUnit() { zombieName = "Male", zombieTier = Singleton<GlobalGameController>.Instance.currentSurvivalModeTier < 3 ? 1 : 2 };
            ZombiePlaceHolderUnit ranger = new ZombiePlaceHolderUnit() { zombieName = "HumanRanger", zombieTier = Singleton<GlobalGameController>.Instance.currentSurvivalModeTier < 4 ? 1 : 2 };

            if (bounceSurfaceType == BounceSurfaceType.WOODEN) { units.Add(boy); units.Add(ranger); }
            else { units.Add(boy); units.Add(male); }
		}

		// Units spawn only while the battle is in the inStage state. A null name means no unit
		// matched the current difficulty.
		if (SingleInstance<BattleController>.Instance.CurrentBattleState == BattleController.State.inStage) {
			ZombiePlaceHolderUnit u = GetZombiePlaceHolderUnit(SingleInstance<BattleController>.Instance.CurrentDifficulty);
			if (u.zombieName != null) {
				GameObject spawnedObject = Singleton<ZombiePool>.Instance.Spawn(u.zombieName, spawnPoint.position, Quaternion.identity, null, u.zombieTier, u.zombieTier);
				// A spawned zombie is registered with the current stage, given the stage ID,
				// activated and pointed at ShipStim. It is optionally pushed out of the coffin.
				if (spawnedObject.GetComponent<ZombieLogic>() != null) {
					SingleInstance<BattleController>.Instance.CurrentStage.AddZombie(spawnedObject);
					ExecuteEvents.Execute<ILevelID>(spawnedObject, null, (x, y) => x.LevelID = SingleInstance<BattleController>.Instance.CurrentStageId);
					ExecuteEvents.Execute<IActive>(spawnedObject, null, (x,y) => x.SetActive(true));
					ExecuteEvents.Execute<IAttackable>(spawnedObject, null, (x, y) => x.SetAttackTarget(SingleInstance<BattleController>.Instance.ShipStim.gameObject));
					if (ejectSpawnedObject) {

						StartCoroutine(ejectRigidbody(spawnedObject.GetComponent<Rigidbody>()));
					}

				}
				if (spawnedObject.GetComponent<HumanLogic>() != null) {
					spawnedObject.GetComponent<HumanLogic>().ActivateAll();
					spawnedObject.GetComponent<StimulatorLogic>().enabled = true;
					spawnedObject.GetComponent<StimulatorLogic>().Activate();
				}
			}
		}
        // A light is spawned at spawnPoint plus goldOffset, along with the gold VFX. A
        // CollectiveItem on the VFX is given a fixed amount of goldReward. An energy pickup is
        // destroyed while the tutorial energy flag is false. Anything else is activated.
        if(goldReward > 0){
            Instantiate(chestLight, spawnPoint.position + goldOffset, Quaternion.identity);
            GameObject vfxGameObject = Instantiate(goldVFX, spawnPoint.position, goldVFX.transform.rotation);
            if (vfxGameObject == null)
                return;
            
            //Second Check if the object being dropped is the energy bar
            if (vfxGameObject.GetComponent<CollectiveEnergy>() != null && Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.energy == false) {
                Destroy(vfxGameObject);
                return;
            }

            CollectiveItem collectiveItem = vfxGameObject.GetComponent<CollectiveItem>();
            if(collectiveItem != null){
                collectiveItem.fixAmount = true;
                collectiveItem.amount = Mathf.Max(goldReward, 1);
                collectiveItem.OnDrop();
            }

            ExecuteEvents.Execute<IActive>(vfxGameObject, null, (x, y) => x.SetActive(true));
        }

	}

	/// <summary>
	/// Scans in list order and returns the first unit whose difficulty matches, or
	/// ZombiePlaceHolderUnit.None if none does.
	/// </summary>
	public ZombiePlaceHolderUnit GetZombiePlaceHolderUnit(LevelDifficulty difficulty) {
		for (int i = 0; i < units.Count; ++i) {
			if (units[i].difficulty == difficulty) {
				return units[i];
			}
		}
		return ZombiePlaceHolderUnit.None;
	}

    public IEnumerator ejectRigidbody(Rigidbody rb) {
        // Each frame until ejectTime runs out, an impulse along the coffin's forward direction is
        // added, but only while the body is within 1 unit of the coffin. The field itself is
        // consumed, so later ejections have no time left.
        while (ejectTime > 0f) {
            ejectTime -= Time.deltaTime;
            if (rb != null && rb.gameObject.activeSelf) {
                if ((rb.transform.position - transform.position).magnitude < 1f) { // Make sure the item spawned is near the chest
                    rb.AddForce(transform.forward * ejectForce, ForceMode.Impulse);
                }
            }
            yield return null;
        }
    }
}
