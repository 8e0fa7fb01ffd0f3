/*
 * Runs a crystal obelisk that takes the current hero's element and, when hit by a ball while off
 * cooldown, lobs a burst of projectiles of that element at targets within radius. Battle, stage
 * and hero-switch events keep the element in step with the active hero, and setElement swaps the
 * visible model, colour and ready effect. A hit calls OnTriggered, which sets the cooldown and
 * starts the spawn coroutine for the element. Update counts the cooldown down and restarts the
 * ready effect and activate colour once it reaches zero.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

public class ElementalObelisk : MonoBehaviour, IBallHit, IEventSystemHandler {

    /// <summary>
    /// At or below zero means ready. OnTriggered sets it to the element's cooldown period, and
    /// Update or RefreshCooldown bring it back.
    /// </summary>
    float cooldown = 0;
    
    public bool debugShowGizmos = true;

    public GameObject crystal;
    public elementFXMod[] availableElements;
    ParticleSystem currentEffect;
    ElementType currentElement;
    Renderer crystalRenderer;
    protected AudioSource m_Audio;
    protected PropChangeColorLogic propChangeColor;

    [Header("Targeting")]
    public LayerMask targetLayer;
    public Transform spawnTransform;
    public float radius;
    /// <summary>
    /// Reused buffer for the overlap query. Only the first 50 colliders found can be targeted.
    /// </summary>
    private Collider[] heap;

    [Header("Fire")]
    public float fireCooldownPeriod;
    public int numberOfFireProjectiles;
    public float fireProjectileInterval;
    public GameObject fireProjectilePrefab;
    public AudioClip sfx_shootFire;

    [Header("Water")]
    public float iceCooldownPeriod;
    public int numberOfIceProjectiles;
    public float iceProjectileInterval;
    public GameObject iceProjectilePrefab;
    public AudioClip sfx_shootIce;
    
    [Header("Electricity")]
    public float lightningCooldownPeriod;
    public int numberOfLightningProjectiles;
    public float lightningProjectileInterval;
    public GameObject lightningProjectilePrefab;
    public AudioClip sfx_shootElectricity;

    [Header("Nature")]
    public float poisonCooldownPeriod;
    public int numberOfPoisonProjectiles;
    public float poisonProjectileInterval;
    public GameObject poisonProjectilePrefab;
    public AudioClip sfx_shootPoison;
    
    public float bulletFlySpeed = 6;
    public float bulletFlyHeight = 20;

    public float fireShootAngle = 75f;
    public float iceShootAngle = 75f;
    public float lightningShootAngle = 75f;
    public float poisonShootAngle = 75f;

    private Character triggerSource;

    /// <summary>
    /// Awake has already cached crystalRenderer, which setElement needs. With no player or hero
    /// available, the obelisk defaults to Fire.
    /// </summary>
    void OnEnable()
    {
        BattleController.OnBattleBegan += BattleController_OnBattleBegan;
        BattleController.OnStageStart += onStageStart;
        HeroSequence.OnSwitchedHero += onHeroChange;
        heap = new Collider[50];
        if (Singleton<GlobalGameController>.Instance != null && Singleton<GlobalGameController>.Instance.CurrentPlayer != null && Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero != null)
        {
            setElement(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Element);
        }
        else
        {
            setElement(ElementType.Fire);
        }
        m_Audio = GetComponent<AudioSource>();
    }

    void OnDisable()
    {
        BattleController.OnBattleBegan -= BattleController_OnBattleBegan;
        BattleController.OnStageStart -= onStageStart;
        HeroSequence.OnSwitchedHero -= onHeroChange;

    }

    void Awake()
    {
        crystalRenderer = crystal.GetComponent<Renderer>();
        propChangeColor = GetComponentInChildren<PropChangeColorLogic>();

        // Effect pools are filled only in the battle scene, 15 of each elemental status effect.
        if(GlobalGameController.currentScene.Equals("BattleScene")) {
            Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.burn, 15);
            Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.frozen, 15);
            Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.shock, 15);
            Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.poisoned, 15);
        }
    }
    
    void Update()
    {
        // Once ready, the effect is restarted only when it is not already playing, so this does
        // not reset it every frame.
        if (cooldown <= 0)
        {
            if (currentEffect != null && !currentEffect.isPlaying)
            {
                propChangeColor.ShowActivateState();
                currentEffect.Clear();
                currentEffect.Play();
            }
        }
        else
        {
            cooldown -= Time.deltaTime;
            // The ready effect is stopped on every frame of the cooldown.
            currentEffect.Stop();
        }
    }

	public void RefreshCooldown(){
		cooldown = 0;
	}

    private void BattleController_OnBattleBegan()
    {
        setElement(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Element);
    }

    void onStageStart(int stageID)
    {
        setElement(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Element);
    }

    void onHeroChange (Hero theHero)
    {
        setElement(theHero.Element);
    }

    /// <summary>
    /// Exactly the matching entry's model is shown. Its ready effect plays only when not cooling
    /// down, so an element change mid-cooldown stays quiet until Update restarts it. If no entry
    /// matches, currentEffect and currentElement keep their earlier values.
    /// </summary>
    void setElement(ElementType elementType)
    {
        Color currColor = ElementColor.GetElementColor(elementType);
        crystalRenderer.material.color = currColor;
        foreach(elementFXMod currMod in availableElements)
        {
            if (currMod.element == elementType)
            {
                currMod.model.SetActive(true);
                currentEffect = currMod.readyFX;
                currentElement = currMod.element;

                if (cooldown <= 0)
                {
                    currMod.readyFX.Clear();
                    currMod.readyFX.Play();
                }
            }
            else
            {
                currMod.model.SetActive(false);
                currMod.readyFX.Clear();
                currMod.readyFX.Stop();
            }
        }
    }

    /// <summary>
    /// The hero at trigger time is stored so every projectile of this burst gets that owner. An
    /// element outside the four branches fires nothing and leaves the cooldown unchanged.
    /// </summary>
    void OnTriggered()
    {
        propChangeColor.ShowNormalState();
        triggerSource = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero;
        if (currentElement == ElementType.Fire)
        {
            cooldown = fireCooldownPeriod;
            StartCoroutine(spawnRigidbodyAmmo(fireProjectilePrefab, numberOfFireProjectiles, bulletFlyHeight, fireProjectileInterval, sfx_shootFire));
        }
        if (currentElement == ElementType.Water)
        {
            cooldown = iceCooldownPeriod;
            StartCoroutine(spawnRigidbodyAmmo(iceProjectilePrefab, numberOfIceProjectiles, bulletFlyHeight, iceProjectileInterval, sfx_shootIce));
        }
        if (currentElement == ElementType.Nature)
        {
            cooldown = poisonCooldownPeriod;
            StartCoroutine(spawnRigidbodyAmmo(poisonProjectilePrefab, numberOfPoisonProjectiles, bulletFlyHeight, poisonProjectileInterval, sfx_shootPoison));
        }
        if (currentElement == ElementType.Electricity)
        {
            cooldown = lightningCooldownPeriod;
            StartCoroutine(spawnRigidbodyAmmo(lightningProjectilePrefab, numberOfLightningProjectiles, bulletFlyHeight, lightningProjectileInterval, sfx_shootElectricity));
        }
    }

    /// <summary>
    /// Targets and the spawn point are read once, when the burst starts. The counter starts at
    /// separation, so the first shot comes after one interval. Example: amount 3 and separation 0.5
    /// give shots near 0.5, 1.0 and 1.5 s. With no target in range, the loop never runs and nothing
    /// is fired.
    /// </summary>
    IEnumerator spawnRigidbodyAmmo(GameObject prefab, int amount, float height, float separation, AudioClip sfx)
    {
        int targetsNumInRange = Physics.OverlapSphereNonAlloc(transform.position, radius, heap, targetLayer);
        Vector3 spawnPosition = spawnTransform.position;
        float counter = separation;
        float projectilesFired = 0;
        while (projectilesFired < amount && targetsNumInRange > 0)
        {
            if(counter <= 0)
            {
                AudioManager.PlayAudio(m_Audio, sfx);
                GameObject go = Instantiate(prefab, spawnPosition, Quaternion.identity);
                Rect2D field = BattleController.Instance.CurrentStage.MainZone;
                int randomIndex = UnityEngine.Random.Range(0, targetsNumInRange);
                Collider target = heap[randomIndex];
                ExplosiveAmmo ammo = go.GetComponent<ExplosiveAmmo>();
                // A collider destroyed since the snapshot compares equal to null in Unity. In that
                // case the shot goes to a random point in the stage's main zone.
                Vector3 targetLocation = target != null ? target.transform.position : Rect2D.GetRandomLocation(BattleController.Instance.CurrentStage.MainZone);
                if (triggerSource != null)
                {
                    ammo.SetOwner(triggerSource);
                }
                ammo.MoveTo(targetLocation, bulletFlySpeed, height);

                counter = separation;
                projectilesFired++;
            }
            else
            {
                counter -= Time.deltaTime;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Hits during cooldown are ignored. Position and ball are not used.
    /// </summary>
    public void OnBallHit (Collider ball, Vector3 position)
    {
        if (cooldown <= 0)
        {
            OnTriggered();
        }
    }

    void OnDrawGizmos()
    {
        // Shows the targeting radius in the editor only, not in play mode.
        if (debugShowGizmos && !Application.isPlaying)
        {
            Gizmos.color = new Color(1f, 0, 0, 0.25f);
            Gizmos.DrawSphere(transform.position, radius);
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, radius);
        }
    }

    /// <summary>
    /// Pairs an element with its ready particle effect and its model. setElement looks entries up
    /// by element.
    /// </summary>
    [System.Serializable]
    public class elementFXMod
    {
        public ElementType element;
        public ParticleSystem readyFX;
        public GameObject model;
    }

}
