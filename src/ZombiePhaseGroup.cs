/*
 * Manages one group of zombies that belongs to a stage (LevelID) and wakes in a given phase. Awake
 * collects the active placeholder children and the zombies already placed under the group, and
 * settles the group's element and leader. Start registers the ZombieWave with the parent
 * LevelLogic. When the battle begins, a group whose difficulty is unsupported removes itself.
 * Otherwise Initialize sets up the placed zombies, spawns zombies from the placeholders, and
 * raises OnSpawnZombie for each one so that sibling components can attach paths or slots. When
 * LevelLogic enters this group's phase, the zombies are initialized if needed, woken and alerted,
 * and the child spawners are switched on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(ZombieWave))]
public class ZombiePhaseGroup : MonoBehaviour, ILevelID
{
	/// <summary>
	/// Raised for each zombie in ActivateZombies, before that zombie is woken.
	/// </summary>
	public static event System.Action<ZombiePhaseGroup, GameObject> OnActivateZombie;
	/// <summary>
	/// Raised for every zombie set up in Initialize, both placed and spawned; listeners tell groups
	/// apart by comparing the sender's GameObject with their own.
	/// </summary>
	public static event System.Action<ZombiePhaseGroup, GameObject> OnSpawnZombie;

	/// <summary>
	/// The phase in which this group wakes. Awake copies it to the ZombieWave, and battle start
	/// copies it to each spawner's wave.
	/// </summary>
	public int appearPhase = 1;
	/// <summary>
	/// Static and shared by all groups, so each random-element group passes the element chosen by
	/// the previous group to ElementRelation.GetRandomElement; the order in which groups run Awake
	/// decides the chain.
	/// </summary>
	public static ElementType lastGroupElement;

	public ZombiePlaceholder.Param placeHolderGroupParam;
	public bool supportNormalMode = true;
	public bool supportEliteMode = true;
	public bool faceRandomDirection;
	public bool alertOnStart;
	public bool isZombieAppearFromHole;
	public bool randomIdleWay;
	public bool showAlertFx = true;
	public bool isMovable = true;
	public bool isAttackable = true;

    [Tooltip("If true, the zombie will set the ship as target even in phase one.")]
    public bool setShipAsTargetAtPhaseOne;

	public GameObject specifiedAttackTarget;

	public BattleEffectName initEffect;

	public BattleEffect.BasicParam initEffectParam;

	[Header("Leader")]
	public bool canHaveLeader;
	public ZombieGroupLeader.OverrideData leaderOverrideData;
	/// <summary>
	/// Set when any collected placeholder is already a leader, or when canHaveLeader promotes the
	/// first placeholder.
	/// </summary>
	private bool hasLeader;

	public int LevelID { get; set; }

	private List<ZombiePlaceholder> placeHolderList;
	private ZombieWave zombieWave;
	/// <summary>
	/// Character logic found under the group at Awake, kept apart from the zombies later spawned by
	/// placeholders.
	/// </summary>
	private AbstractCharacterLogic[] existedZombies;
	private bool isInitialized;
	private bool isActivated;

	private List<AbstractCharacterLogic> zombies;

	public List<AbstractCharacterLogic> Zombies
	{
		get
		{
			return this.zombies;
		}
	}

	private IZombieSpawner[] izombieSpawners;

	/// <summary>
	/// Normal needs supportNormalMode, while elite and solo both depend on supportEliteMode; for
	/// example, solo with supportEliteMode false returns false. Any other difficulty value returns
	/// false.
	/// </summary>
	public bool SupportLevelDifficulty(LevelDifficulty difficulty) 
	{
		return (supportNormalMode && difficulty == LevelDifficulty.normal) || (supportEliteMode && (difficulty == LevelDifficulty.elite || difficulty == LevelDifficulty.solo));
	}

	void OnEnable()
	{
		BattleController.OnBattleBegan += GameController_OnBattleBegan;
		BattleController.OnEnterNextStage += BattleController_OnEnterNextStage;
		LevelLogic.OnNextLevelHiddenObjectsShown += LevelLogic_OnNextLevelHiddenObjectsShown;
		LevelLogic.OnEnterPhase += LevelLogic_OnEnterPhase;
	}
	
	void OnDisable()
	{
		BattleController.OnBattleBegan -= GameController_OnBattleBegan;
		BattleController.OnEnterNextStage -= BattleController_OnEnterNextStage;
		LevelLogic.OnNextLevelHiddenObjectsShown -= LevelLogic_OnNextLevelHiddenObjectsShown;
		LevelLogic.OnEnterPhase -= LevelLogic_OnEnterPhase;
	}

	void Awake()
	{
		zombies = new List<AbstractCharacterLogic>();
		// Initialize element
		if (placeHolderGroupParam.randomElement)
		{
			placeHolderGroupParam.element = ElementRelation.GetRandomElement(lastGroupElement);
			lastGroupElement = placeHolderGroupParam.element;
		}
		
		placeHolderList = new List<ZombiePlaceholder>();
		// Only children active in the hierarchy at Awake are collected, so inactive placeholders
		// never spawn.
		for (int i = 0; i < transform.childCount; i++)
		{
			var child = transform.GetChild(i);
			if (!child.gameObject.activeInHierarchy)
				continue;
			
			var placeHolder = transform.GetChild(i).GetComponent<ZombiePlaceholder>();
			if (placeHolder != null)
			{
				if (placeHolder.isLeader)
				{
					hasLeader = true;
				}
				placeHolderList.Add(placeHolder);
			}
		}

		if (canHaveLeader)
		{
			// With no marked leader, the first collected placeholder is promoted; an empty list
			// leaves the group without a leader.
			if (!hasLeader && placeHolderList.Count > 0)
			{
				hasLeader = true;
				placeHolderList[0].isLeader = true;
			}
		}
	
		// The default overload skips inactive objects and also checks this GameObject itself.
		existedZombies = GetComponentsInChildren<AbstractCharacterLogic>();

		zombieWave = GetComponent<ZombieWave>();
		if (zombieWave != null)
		{
			zombieWave.phase = appearPhase;
		}
		// The false argument leaves inactive spawners out. A ZombieSpawnerLogic takes the group's
		// specifiedAttackTarget only when its own target is unset.
		izombieSpawners = GetComponentsInChildren<IZombieSpawner>(false);
		foreach (var spawner in izombieSpawners)
		{
			if (spawner is ZombieSpawnerLogic)
			{
				ZombieSpawnerLogic realSpanwer = (ZombieSpawnerLogic)spawner;
				if (realSpanwer.specifiedTarget == null)
				{
					realSpanwer.specifiedTarget = this.specifiedAttackTarget;
				}
			}
		}
	}

	void Start()
	{
		if (zombieWave != null)
		{
			var levelController = GetComponentInParent<LevelLogic>();
			// A group with no LevelLogic parent, or with nothing to place or spawn, disables its
			// wave instead of registering it; Initialize then skips CompleteWave for it.
			if (levelController != null && (placeHolderList.Count > 0 || existedZombies.Length > 0))
			{
				levelController.AddZombieWave(zombieWave);
			}
			else
			{
				zombieWave.enabled = false;
			}
		}
	}

	public void Initialize()
	{
		// Initialize can be reached from battle start, from hidden objects being shown, or from
		// phase entry; this guard makes every call after the first do nothing.
		if (isInitialized)
			return;
		
		isInitialized = true;

		// Initialize existed zombies	
		for (int i = 0; i < existedZombies.Length; i++)
		{
			var zombieLogic = existedZombies[i];
			zombieLogic.gameObject.SetActive(true);
			
			// Each placed zombie gets its own clone of the pooled Character data for its name.
			var zombie = Singleton<ZombiePool>.Instance.GetZombie(zombieLogic.CharacterName).Clone();
			ExecuteEvents.Execute<IAttributeContainerReference<Character>>(zombieLogic.gameObject, null,
			    (x, y) => x.SetClassInstance(zombie));
			
			this.zombies.Add(zombieLogic);
            SingleInstance<BattleController>.Instance.CurrentStage.AddZombie(zombieLogic.gameObject);

			if (!isMovable)
			{
				ExecuteEvents.Execute<IMovable>(zombieLogic.gameObject, null, (x, y) => x.IsMovable = false);
			}

			if (!isAttackable)
			{
				ExecuteEvents.Execute<IAttackable>(zombieLogic.gameObject, null, (x, y) => x.IsAttackable = false);
			}

			// Tier starts at 1 and element at None unless a ZombieOverrideConfiguration overrides
			// them.
			int tier = 1;

			ElementType element = ElementType.None;
			var config = zombieLogic.GetComponent<ZombieOverrideConfiguration>();
			if (config != null)
			{
				if (config.data.doOverrideTier)
				{
					tier = config.data.overrideTier;
				}
				
				if (config.data.doOverrideElement)
				{
					element = config.data.overrideElement;
				}
			}


			// On elite or solo, props are raised to at least tier 2: an override of 1 becomes 2,
			// while 3 stays 3.
			if (zombieLogic is ZombiePropLogic)
			{
				if (SingleInstance<BattleController>.Instance.CurrentDifficulty == LevelDifficulty.elite || SingleInstance<BattleController>.Instance.CurrentDifficulty == LevelDifficulty.solo)
				{
					if (tier <= 2)
						tier = 2;
				}
			}

			ExecuteEvents.Execute<IEvolvable>(zombieLogic.gameObject, null, (x, y) => x.SetTier(tier));
			ExecuteEvents.Execute<IElemental>(zombieLogic.gameObject, null, (x, y) => x.SetElement(element));

			// Only later-phase groups get a random facing here; phase-one groups are turned in
			// BattleController_OnEnterNextStage.
			if (this.appearPhase > 1)
			{
				if (this.faceRandomDirection)
				{
					zombieLogic.transform.rotation = Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(0, 360));
				}
			}
			
			if (OnSpawnZombie != null)
				OnSpawnZombie(this, zombieLogic.gameObject);
		}
		
		// Create zombie by placeHolders
		for (int i = 0; i < placeHolderList.Count; i++)
		{
			var placeHolder = placeHolderList[i];	
			SpawnZombie(placeHolder);
		}

        if (zombieWave != null)
        {
            // Initialize completes the wave right after all zombies are set up, but only while the
            // wave is enabled.
            OnAllZombieSpawned(null);
        }
	}

	void OnAllZombieSpawned(IZombieSpawner zombieSpawner)
	{
		if (zombieWave.enabled)
		{
            zombieWave.CompleteWave();
		}
	}
	
	GameObject SpawnZombie(ZombiePlaceholder placeHolder)
	{
		// The placeholder decides the result from the difficulty and the group settings; on null
		// nothing is registered and null is returned.
		GameObject zombieObject = placeHolder.Initialize(SingleInstance<BattleController>.Instance.CurrentDifficulty, this.placeHolderGroupParam, this.canHaveLeader, this.leaderOverrideData);
		if (zombieObject != null)
		{
			zombieObject.SetActive(true);
			SingleInstance<BattleController>.Instance.CurrentStage.AddZombie(zombieObject);

            // Spawned zombies are tagged with the stage that is current when they spawn, not with
            // this group's LevelID.
            ExecuteEvents.Execute<ILevelID>(zombieObject, null, (x, y) => x.LevelID = SingleInstance<BattleController>.Instance.CurrentStageId);
            
			var zombieLogic = zombieObject.GetComponent<AbstractCharacterLogic>();
			if (zombieLogic != null)
			{

				if (zombieLogic is ZombieLogic)
				{
					if (faceRandomDirection)
					{
						zombieLogic.transform.rotation = Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(0, 360));
					}

					if (isZombieAppearFromHole)
					{
						zombieLogic.GetComponent<ZombieLogic>().DiveUndergroundImmediatelly();
					}
				}

				this.zombies.Add(zombieLogic);
			}
			
			ExecuteEvents.Execute<IRevive>(zombieObject, null, (x, y) => x.Revive(1));
			
			if (!isMovable)
			{
				ExecuteEvents.Execute<IMovable>(zombieObject, null, (x, y) => x.IsMovable = false);
			}
			
			if (!isAttackable)
			{
				ExecuteEvents.Execute<IAttackable>(zombieObject, null, (x, y) => x.IsAttackable = false);
			}

			if (OnSpawnZombie != null)
				OnSpawnZombie(this, zombieObject);
		}
		
		return zombieObject;
	}
	
	public void ActivateZombies()
	{
		for (int i=0;i<zombies.Count;i++)
		{
			var zombie = zombies[i];
			if (OnActivateZombie != null)
				OnActivateZombie(this, zombies[i].gameObject);
			
			if (zombie is ZombiePropLogic)
			{
				ExecuteEvents.Execute<IActive>(zombie.gameObject, null, (x,y) => x.SetActive(true));
			}
			else
			{
				var zombieLogic = zombie.GetComponent<ZombieLogic>();
				ExecuteEvents.Execute<IActive>(zombie.gameObject, null, (x,y) => x.SetActive(true));
				if (!isZombieAppearFromHole)
				{
					// The |= means the group can only turn random idle on; a zombie already set to
					// it keeps it.
					zombie.GetComponent<ZombieAnimLogic>().randomIdleWay |= this.randomIdleWay;
					ExecuteEvents.Execute<CharacterAnim>(zombie.gameObject, null, (x, y) => x.OnAnimIdle(IdleAnimWay.normal));
				}
				else
				{
					// Zombies that come from a hole are sent underground and crawl up, instead of
					// playing the normal idle.
					zombieLogic.DiveUndergroundImmediatelly();
					zombieLogic.CrawlOntoGround(null);
				}

				if (initEffect != BattleEffectName.None)
				{
					if (ExecuteEvents.CanHandleEvent<IEffectable>(zombieLogic.gameObject))
					{
						BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(initEffect, initEffectParam, zombieLogic.ZombieInstance);
						ExecuteEvents.Execute<IEffectable>(zombieLogic.gameObject, null, (x, y) => x.Add(effect, false));
					}
				}
			}
		}
	}
	
	public void AlertZombies()
	{
		// Targeting order: first specifiedAttackTarget, alerted or set quietly; then an alert
		// toward the ship when alertOnStart; otherwise the ship is set quietly only for later
		// phases or with setShipAsTargetAtPhaseOne. Props without ZombieLogic are skipped.
		for (int i=0;i<zombies.Count;i++)
		{
			var zombieLogic = zombies[i].GetComponent<ZombieLogic>();
			if (zombieLogic != null)
			{
				if (specifiedAttackTarget != null)
				{
					if (alertOnStart)
					{
						zombieLogic.Alert(specifiedAttackTarget, showAlertFx);
					}
					else
					{
						ExecuteEvents.Execute<IAttackable>(zombies[i].gameObject, null, (x,y)=>x.SetAttackTarget(this.specifiedAttackTarget));
					}
				}
				else if (alertOnStart)
				{
					zombieLogic.Alert(SingleInstance<BattleController>.Instance.ShipStim.gameObject, showAlertFx);
				}
				else if (this.appearPhase > 1 || this.setShipAsTargetAtPhaseOne)
                {
                    ExecuteEvents.Execute<IAttackable>(zombies[i].gameObject, null, (x, y) => x.SetAttackTarget(SingleInstance<BattleController>.Instance.ShipStim.gameObject));
                }
			}
		}
	}

	void ActivateZombieSpawners()
	{
		if (izombieSpawners != null && izombieSpawners.Length > 0)
		{
			for (int i = 0; i < izombieSpawners.Length; i++)
			{
				var spawner = izombieSpawners[i];
				// Each spawner is wrapped, so an exception is logged and the remaining spawners
				// still get activated.
				try
				{
				    spawner.GetGameObject().SetActive(true);
					ExecuteEvents.Execute<IActive>(spawner.GetGameObject(), null, (x, y) => x.SetActive(true));
				}
				catch (Exception ex)
				{
					Debug.LogException(ex);
				}
			}
		}
	}
	
	void LevelLogic_OnNextLevelHiddenObjectsShown(LevelLogic level)
	{
		// A phase-one group initializes when its stage's hidden objects are shown.
		if (this.LevelID == level.LevelID && appearPhase == 1)
		{
			Initialize();
		}
	}

	void GameController_OnBattleBegan()
	{
		// An unsupported group completes its wave before destroying itself.
		if (!SupportLevelDifficulty(SingleInstance<BattleController>.Instance.CurrentDifficulty))
		{
			// Unload zombie group this level.
            this.zombieWave.CompleteWave();
			Destroy(gameObject);
			return;
		}
		
		// Only the first stage's phase-one group initializes at battle start; all other groups
		// wait for a stage or phase event.
		if (this.LevelID == SingleInstance<BattleController>.Instance.FirstStageId && appearPhase == 1)
		{
			Initialize();
		}

		if (izombieSpawners != null && izombieSpawners.Length > 0)
		{
			for (int i = 0; i < izombieSpawners.Length; i++)
			{
				var spawner = izombieSpawners[i];
				try
				{
                    ZombieWave spawnerZombieWave = spawner.GetZombieWave;
                    if (spawnerZombieWave != null)
                    {
                        // The spawner's own wave takes this group's phase before it is added.
                        spawnerZombieWave.phase = this.appearPhase;
                        spawnerZombieWave.AddWave();
                    }
				}
				catch (Exception ex)
				{
					Debug.LogException(ex);
				}
			}
		}
		

		for (int i=0;i<existedZombies.Length;i++)
		{	
			if (isZombieAppearFromHole)
			{
				if (existedZombies[i] is ZombieLogic)
					existedZombies[i].GetComponent<ZombieLogic>().DiveUndergroundImmediatelly();
			}

			// Placed zombies stay visible only for a phase-one group on stage 0. For example, a
			// phase-one group with LevelID 2 hides them until Initialize turns them back on.
			if (this.appearPhase > 1 || this.LevelID > 0)
			{
				existedZombies[i].gameObject.SetActive(false);
			}
		}

	}

	void BattleController_OnEnterNextStage(int curLevelID)
    {
        if (curLevelID == this.LevelID)
        {
            if (this.appearPhase == 1)
            {
                if (this.faceRandomDirection)
                {
                    for (int i = 0; i < existedZombies.Length; i++)
                    {
                        existedZombies[i].transform.rotation = Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(0, 360));
                    }
                }
            }
        }
    }

	void LevelLogic_OnEnterPhase(LevelLogic level, int phase)
	{
		// Initialize has to run before ActivateZombies and AlertZombies, because it fills the
		// zombies list they go through. Alerting and spawner activation run on every matching
		// phase entry.
		if (level.LevelID == this.LevelID && this.appearPhase == phase)
		{
			if (!isInitialized)
			{
				Initialize();
			}
			
			if (!isActivated)
			{
				ActivateZombies();
			}
			
			AlertZombies();

			ActivateZombieSpawners();
		}
		
	}
}
