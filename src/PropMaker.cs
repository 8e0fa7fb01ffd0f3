/*
 * Spawns copies of a prefab at this transform and keeps track of the latest one as currentObject.
 * It spawns again after a delay when that object dies, when its cloud expires, or when it has been
 * kicked away. Ordinary prefabs are instantiated. Zombie prefabs are taken from ZombiePool and are
 * only spawned once BattleController exists and has left the Prepare state. A switch calling
 * Toggle can spawn a missing object, detonate the current one or kick it. Every spawn attempt uses
 * up spawnCount, and the spawner destroys itself when the count runs out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class PropMaker : MonoBehaviour, IControlableBySwitch
{
    public int spawnCount = 99999;
    public float spawnDelay = 3f;
    public float initialSpawnDelay = 100000000f;
    public bool spawnObjectOnStart = true;
    public bool spawnObjectWhenDestroyed = true;
    public GameObject prefabToMake;
    public ParticleSystem spawnFX;
    /// <summary>
    /// The one object this spawner watches. The death and expiry handlers respawn only when the
    /// sender is this object.
    /// </summary>
    private GameObject currentObject;
    public bool spawnNewObjectAfterKick = true;
    public float spawnVariance;
    public bool detonateObjectIfToggled;

    [Header("Kick")]
    public bool kickObjectIfToggled;

    public Transform kickDirection;
    public float kickForce;
    public bool changePhysicsMaterial;
    public PhysicMaterial kickedMaterial;

    [Header("SFX")]
    public AudioClip sfx_Summon;
    protected AudioSource m_Audio;

    private void OnEnable()
    {
        m_Audio = GetComponent<AudioSource>();
        // These are static events shared by every instance, so each spawner subscribes only if its
        // prefab can raise them and filters senders by currentObject. OnDisable removes the same
        // handlers so a disabled spawner is not called.
        if (prefabToMake != null && prefabToMake.GetComponent<DamagableLogic>() != null)
        {
            DamagableLogic.OnDamagableObjectDie += DamagableLogic_OnDamagableObjectDie;
        }
        if (prefabToMake != null && prefabToMake.GetComponent<CloudHandlerLogic>() != null)
        {
            CloudHandlerLogic.onCloudExpired += cloudExpired;
        }
        if (prefabToMake != null)
        {
            if (prefabToMake.GetComponent<ZombieLogic>() == null)
            {
                if (spawnObjectOnStart)
                {
                    // This first object is parented to the spawner itself. Objects from
                    // spawnObject are parented to the spawner's parent instead.
                    currentObject = GameObject.Instantiate(prefabToMake, transform.position, transform.rotation);

                    currentObject.transform.SetParent(gameObject.transform);
                }
                else
                {
                    // Every delay adds a random offset in [-spawnVariance, spawnVariance]. For
                    // example, a delay of 3 with a variance of 0.5 gives a value between 2.5 and
                    // 3.5.
                    Invoke("spawnObject", initialSpawnDelay + Random.Range(-spawnVariance, spawnVariance));
                }
            }
            else
            {
                // Zombie prefabs never spawn directly here. They wait for the coroutine, which
                // then schedules a normal delayed spawnObject.
                StartCoroutine(waitForBattleControllerInitialization());
            }
        }
    }

    private void OnDisable()
    {
        if (prefabToMake != null && prefabToMake.GetComponent<DamagableLogic>() != null)
        {
            DamagableLogic.OnDamagableObjectDie -= DamagableLogic_OnDamagableObjectDie;
        }
        if (prefabToMake != null && prefabToMake.GetComponent<CloudHandlerLogic>() != null)
        {
            CloudHandlerLogic.onCloudExpired -= cloudExpired;
        }
    }

    private void DamagableLogic_OnDamagableObjectDie(DamagableLogic sender)
    {
        if (currentObject != null && sender.gameObject == currentObject && spawnObjectWhenDestroyed)
        {
            Invoke("spawnObject", spawnDelay + Random.Range(-spawnVariance, spawnVariance));
        }
    }

    private void cloudExpired(GameObject cloud)
    {
        if (currentObject != null && cloud == currentObject && spawnObjectWhenDestroyed)
        {
            Invoke("spawnObject", spawnDelay + Random.Range(-spawnVariance, spawnVariance));
        }
    }

    public void Toggle()
    {
        if (currentObject == null)
        {
            // With nothing present, a toggle spawns on the next Invoke tick and does not apply
            // spawnDelay.
            Invoke("spawnObject", 0);
        }
        else
        {
            if (detonateObjectIfToggled && currentObject.GetComponent<DamagablePropLogic>() != null)
            {
                // The damage value is far larger than any ordinary hit, so the prop is destroyed
                // in one application.
                CalculatedDamageData damageData = new CalculatedDamageData(999999999, Relation.none, false);
                currentObject.GetComponent<DamagablePropLogic>().OnApplyDamage(damageData);
            }
            if (kickObjectIfToggled)
            {
                Rigidbody m_Rigidbody = currentObject.GetComponent<Rigidbody>();
                if (m_Rigidbody != null)
                {
                    if (changePhysicsMaterial)
                    {
                        m_Rigidbody.GetComponent<Collider>().material = kickedMaterial;
                    }
                    m_Rigidbody.useGravity = true;
                    m_Rigidbody.isKinematic = false;
                    // The kick direction runs from the spawner to the kickDirection marker and is
                    // normalised, so the impulse size equals kickForce however far away the marker
                    // is.
                    Vector3 heading = kickDirection.position - transform.position;
                    heading.Normalize();
                    m_Rigidbody.AddForce(heading * kickForce, ForceMode.Impulse);

                    if (spawnNewObjectAfterKick)
                    {
                        // Clearing the reference first means a later death of the kicked object no
                        // longer matches currentObject, so it cannot schedule a second respawn.
                        currentObject = null;

                        Invoke("spawnObject", spawnDelay + Random.Range(-spawnVariance, spawnVariance));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Lets other code request a spawn with the usual delay and variance.
    /// </summary>
    public void spawnObjectDelayed()
    {
        Invoke("spawnObject", spawnDelay + Random.Range(-spawnVariance, spawnVariance));
    }

    /// <summary>
    /// This is called through Invoke by its string name, so renaming it breaks every scheduled
    /// spawn.
    /// </summary>
    public void spawnObject()
    {
        if (spawnFX != null)
        {
            spawnFX.Clear();
            spawnFX.Play();
        }
        if (prefabToMake != null && spawnCount > 0)
        {
            AudioManager.PlayAudio(m_Audio, sfx_Summon);
            if (prefabToMake.GetComponent<ZombieLogic>() == null)
            {
                currentObject = GameObject.Instantiate(prefabToMake, transform.position, transform.rotation);
                currentObject.SetActive(true);
                currentObject.transform.SetParent(transform.parent);
            }
            else
            {
                // Pooled zombies are parented to the spawner's parent and are then fully set up by
                // ActivateZombie.
                currentObject = Singleton<ZombiePool>.Instance.Spawn(prefabToMake.GetComponent<ZombieLogic>().zombieName, transform.position, transform.rotation, transform.parent);

                ExecuteEvents.Execute<IActive>(currentObject, null, (x, y) => x.SetActive(true));
                ActivateZombie(currentObject);
            }
        }

        // The count drops on every call, even when nothing was spawned. With the default of 99999
        // the spawner effectively never removes itself.
        spawnCount--;

        if (spawnCount <= 0)
        {
            Destroy(gameObject);
        }
    }

    IEnumerator waitForBattleControllerInitialization()
    {
        // Polls once per frame until the battle controller exists and is no longer in Prepare.
        while (SingleInstance<BattleController>.Instance == null || SingleInstance<BattleController>.Instance.CurrentBattleState == BattleController.State.initializing)
        {
            yield return null;
        }

        Invoke("spawnObject", spawnDelay + Random.Range(-spawnVariance, spawnVariance));
    }

    /// <summary>
    /// Prepares a pooled zombie for battle. It sets its level id, tier 1, revive and active state,
    /// registers it with the current stage, and then aims it at the ship.
    /// </summary>
    public void ActivateZombie(GameObject zombie)
    {
        if (zombie != null)
        {
            zombie.SetActive(true);
            ExecuteEvents.Execute<ILevelID>(zombie, null, (x, y) => x.LevelID = SingleInstance<BattleController>.Instance.CurrentStageId);
            ExecuteEvents.Execute<IEvolvable>(zombie, null, (x, y) => x.SetTier(1));
            ExecuteEvents.Execute<IRevive>(zombie, null, (x, y) => x.Revive(1f));
            ExecuteEvents.Execute<IActive>(zombie, null, (x, y) => x.SetActive(true));

            SingleInstance<BattleController>.Instance.CurrentStage.AddZombie(zombie);

            ExecuteEvents.Execute<IAttackable>(zombie, null, (x, y) => x.SetAttackTarget(SingleInstance<BattleController>.Instance.ShipStim.gameObject));
        }
    }
}
