/*
 * Turns ball hits on a target into weighted random rewards and launches. Each hit raises a
 * counter, and once the counter reaches the threshold and the cooldown timer has run out, a random
 * draw against the summed weights picks one spawnableItem. That item calls back into the launcher
 * to burst coin or gem particles and credit the player, to drip out health or energy pickups over
 * several frames, or to launch a prop, bomb, cloned ball or zombie. The counts for gold, gems,
 * health, energy, clones and zombies are shared stock that each spawn lowers. Every change to that
 * stock is copied into the matching sparkle system's particle cap, so the sparkles shrink as the
 * stock runs out.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public class ZombieLauncherLogic : MonoBehaviour, IBallHit {
    [System.Serializable]
    public class ZombieCount {
		public string zombieName;
        public int zombieCount;
        /// <summary>
        /// Any value of zero or below, including the default -1, leaves the tier to LaunchZombie's
        /// difficulty rule; only a positive value overrides it.
        /// </summary>
        public int zombieTier = -1;
    }

	[System.Serializable]
	public class spawnableItem {
		public int weight;
		public spawnTypes spawnType;
		/// <summary>
		/// minCount and maxCount are both inclusive, because each spawn method adds one to maxCount
		/// before calling Random.Range with ints.
		/// </summary>
		public int minCount;
		public int maxCount;
		public AudioClip audioWhenLaunched;

		/// <summary>
		/// Each stock-based case runs only while its stock is above zero, and the zombie case runs
		/// only while fewer than 40 zombies are alive. When a check fails nothing spawns and no
		/// sound plays, but OnBallHit still starts the cooldown.
		/// </summary>
		public void spawn( ZombieLauncherLogic zll, AudioSource audioSource ) {
			switch( spawnType ) {
				case (spawnTypes.coin):
					if( zll.maxGoldAmount > 0 ) {
						playAudio( audioSource );
						zll.spawnCoins( minCount, maxCount );
					}
					break;
				case (spawnTypes.energy):
					if( zll.freeEnergyPrefab != null && zll.maxEnergyAmount > 0 ) {
						playAudio( audioSource );
						// Health and energy are coroutines so their pickups can be spread over
						// several frames, and they must be started on the launcher rather than on
						// this plain serializable class.
						zll.StartCoroutine( zll.spawnEnergy( minCount, maxCount ) );
					}
					break;
				case (spawnTypes.gem):
					if( zll.maxGemAmount > 0 ) {
						playAudio( audioSource );
						zll.spawnGems( minCount, maxCount );
					}
					break;
				case (spawnTypes.health):
					if( zll.freeHPPrefab != null && zll.maxHealthAmount > 0 ) {
						playAudio( audioSource );
						zll.StartCoroutine( zll.spawnHealth( minCount, maxCount ) );
					}
					break;
				case (spawnTypes.zombie):
					if( SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count < 40 ) {
						bool b = zll.LaunchRandomZombie();
						if( b == true ) {
							playAudio( audioSource );
                        }
					}
					break;
				case (spawnTypes.prop):
					playAudio( audioSource );
					zll.launchProp();
					break;
				case (spawnTypes.bomb):
					playAudio( audioSource );
					zll.launchBomb();
					break;
				case (spawnTypes.clonePinball):
					if( zll.maxCloneAmount > 0 ) {
						playAudio( audioSource );
						zll.launchPinball();
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Missing clips are skipped, so an item can be silent.
		/// </summary>
		public void playAudio( AudioSource audioSource ) {
			if( audioWhenLaunched != null ) {
				AudioManager.PlayAudio( audioSource, audioWhenLaunched );
			}
		}
	}

	/// <summary>
	/// nothing has no case in spawn, so giving it weight adds draws that produce no reward while
	/// still starting the cooldown.
	/// </summary>
	public enum spawnTypes { 
		
		nothing,
		zombie,
		coin,
		gem,
		energy,
		health,
		prop,
		bomb,
		clonePinball
	};

	[Header("Spawning")]	//Spawning variables
    public spawnableItem[] spawnWeightList;
	/// <summary>
	/// Hits are counted up to this threshold.
	/// </summary>
	public int hitsRequiredToSpawn;
	/// <summary>
	/// Pickups per second for health and energy. Start replaces a zero or negative value with 1,
	/// because the coroutines divide by it.
	/// </summary>
	public float spawnRateForItems;
	public Transform spawnPoint;
	public Transform launchAtPosition;
	public float minTimeBetweenSpawns;
	/// <summary>
	/// Cooldown left before the next spawn. It starts at zero, so the first spawn is never delayed.
	/// </summary>
	private float timer;

	[Header( "Clone Ball Launch Parameters" )]	//Ball hitter variables
	[Range(0, 10)]
	public int cloneLimit;
	public float ballLaunchStrength;

	[Header( "Bomb Launch Parameters" )]		//Bomb shooter variables
	public GameObject[] bombPrefabList;
	public float bombLaunchStrength;

	[Header( "Prop Launch Parameters" )]		//Prop shooter variables
	public GameObject[] propPrefabList;
	public float propLaunchStrength;

	[Header( "Collective Launch Parameters" )]	//Health/energy/gold/gem/clone
	public float collectiveLaunchStrength;
	/// <summary>
	/// Remaining stock for each reward kind. Each spawn subtracts from it, and the sparkle caps
	/// mirror it.
	/// </summary>
	public int maxGoldAmount;
	public int maxHealthAmount;
	public int maxEnergyAmount;
	public int maxGemAmount;
	public int maxCloneAmount;

	[Header( "Zombie Launch Parameters" )]	//Zombie name and zombie count
	public List<ZombieCount> zombieNames;

    public float waitTimeForStandUp;
	public float zombieLaunchStrength;
	/// <summary>
	/// When set, zombie counts are never reduced and entries are never removed.
	/// </summary>
	public bool isInfinite;
	
	[Header("ParticleSystems")]
	public ParticleSystem coinParticleSystem;
	public ParticleSystem gemParticleSystem;

	[Header( "Objects" )]
	public GameObject freeEnergyPrefab;
	public GameObject freeHPPrefab;

	[Header( "QuestionMark" )]
	public float spinSpeed;
    /// <summary>
    /// These start values are overwritten in Start with the light's own settings.
    /// </summary>
    private float normalLightRange = 5;
    private float normalLightIntensity = 2.35f;
    public ParticleSystem qm_sparkleSystem_zombie;
	public ParticleSystem qm_sparkleSystem_gold;
    public ParticleSystem qm_sparkleSystem_gem;
    public ParticleSystem qm_sparkleSystem_health;
    public ParticleSystem qm_sparkleSystem_energy;
    public ParticleSystem qm_sparkleSystem_clone;
    public Light qm_light;
	private Color normalColor;

	/// <summary>
	/// Sum of all item weights, fixed in Start, so changing weights at runtime does not change this
	/// total.
	/// </summary>
	private int totalWeight;
	/// <summary>
	/// Set back to zero only by LaunchZombie. After the threshold is reached, any other outcome can
	/// fire again on any hit that finds the cooldown done.
	/// </summary>
	private int currentHits;

	protected AudioSource m_Audio;
	
	// Use this for initialization
	void Start() {
		m_Audio = GetComponent<AudioSource>();

		// Example: weights 3, 1 and 0 give a total of 4.
		totalWeight = 0;
		foreach( spawnableItem item in spawnWeightList ) {
			totalWeight += item.weight;
		}

		//Store the light's normal settings
		normalColor = qm_light.color;
        normalLightRange = qm_light.range;
        normalLightIntensity = qm_light.intensity;

        // Sparkle caps start at the configured stock, so the visible sparkles reflect how much of
        // each reward is left.
        qm_sparkleSystem_zombie.maxParticles = numZombiesRemaining;
        qm_sparkleSystem_gold.maxParticles = maxGoldAmount;
        qm_sparkleSystem_gem.maxParticles = maxGemAmount;
        qm_sparkleSystem_energy.maxParticles = maxEnergyAmount;
        qm_sparkleSystem_health.maxParticles = maxHealthAmount;
        qm_sparkleSystem_clone.maxParticles = maxCloneAmount;
        // Only reward kinds that can actually be drawn get their sparkle shown. Props and bombs
        // have no sparkle system.
        foreach ( spawnableItem item in spawnWeightList ) {
            if ( item.weight > 0 ) {
                if ( item.spawnType == spawnTypes.zombie ) {
				    qm_sparkleSystem_zombie.gameObject.SetActive(true);
                }
                if ( item.spawnType == spawnTypes.coin ) {
				    qm_sparkleSystem_gold.gameObject.SetActive(true);
                }
                if ( item.spawnType == spawnTypes.gem ) {
				    qm_sparkleSystem_gem.gameObject.SetActive(true);
                }
                if ( item.spawnType == spawnTypes.energy ) {
				    qm_sparkleSystem_energy.gameObject.SetActive(true);
                }
                if ( item.spawnType == spawnTypes.health ) {
				    qm_sparkleSystem_health.gameObject.SetActive(true);
                }
                if ( item.spawnType == spawnTypes.clonePinball ) {
				    qm_sparkleSystem_clone.gameObject.SetActive(true);
                }
            }
        }

        if( spawnRateForItems <= 0 ) {
			spawnRateForItems = 1;
		}
	}

	/// <summary>
	/// Counts down each frame on the shared timer field. OnBallHit refuses to spawn until it
	/// reaches zero.
	/// </summary>
	private IEnumerator timerCoroutine() {
		timer = minTimeBetweenSpawns;

		while( timer > 0 ) {
			timer -= Time.deltaTime;
			yield return null;
		}
	}

	public virtual void OnBallHit( Collider ball, Vector3 position ) {
		currentHits++;

		//Check if the number of hits has been met and the timer is done
		if( ( currentHits >= hitsRequiredToSpawn ) && ( timer <= 0 ) ) {
			//Get a random chance from 0 to total weight
			float rand = UnityEngine.Random.Range( 0f, totalWeight );

			//See what the rand passes
			float tempCounter = 0;
			// Walks the running total until it reaches the random value. With weights 3 and 1, a
			// value of 2.5 lands on the first item (2.5 ≤ 3) and 3.5 on the second (3.5 ≤ 4).
			foreach( spawnableItem item in spawnWeightList ) {
				tempCounter += item.weight;
				if( rand <= tempCounter ) {
					item.spawn( this, m_Audio );

					//Start timer
					if( minTimeBetweenSpawns > 0 ) {
						// Only a positive cooldown starts the countdown. Otherwise timer stays at
						// zero and any qualifying hit can spawn.
						StartCoroutine( timerCoroutine() );
					}

					break;
				}
			}
		}
    }

	/// <summary>
	/// Plays a single burst whose particle count equals the gold credited to the player, so the
	/// visible coins match the reward. Example: min 5 and max 10 can give any count from 5 through
	/// 10.
	/// </summary>
	public void spawnCoins( int minCount, int maxCount) {
		if( coinParticleSystem == null ) {
			return;
		}

		// Clearing first removes coins left from an earlier burst before the new one plays.
		coinParticleSystem.Clear();

		//Set base line
		int randomNumber = UnityEngine.Random.Range( minCount, maxCount + 1 );

		//Send info to particle system
		ParticleSystem.Burst[] bursts = new ParticleSystem.Burst[1];
		// The burst count must fit in a short.
		bursts[0] = new ParticleSystem.Burst( 0, (short)randomNumber );
		coinParticleSystem.emission.SetBursts( bursts );
		coinParticleSystem.Play();

		Singleton<GlobalGameController>.Instance.CurrentPlayer.PickRewardInBattle(
			new Reward( ItemType.gold, randomNumber )
		);

		// Can drop below zero when the draw exceeds the remaining stock; spawn only checks that
		// the stock is above zero before drawing.
		maxGoldAmount -= randomNumber;
        qm_sparkleSystem_gold.maxParticles = maxGoldAmount;
    }

    /// <summary>
    /// Works the same way as spawnCoins, for gems and gem stock.
    /// </summary>
    public void spawnGems( int minCount, int maxCount ) {
		if( gemParticleSystem == null ) {
			return;
		}

        gemParticleSystem.Clear();
		//Spawn random amount of gems
		int randomNumber = UnityEngine.Random.Range( minCount, maxCount + 1 );

		ParticleSystem.Burst[] bursts = new ParticleSystem.Burst[1];
		bursts [0] = new ParticleSystem.Burst (0, (short)randomNumber);
		gemParticleSystem.emission.SetBursts( bursts );
		gemParticleSystem.Play();

		Singleton<GlobalGameController>.Instance.CurrentPlayer.PickRewardInBattle(
			new Reward( ItemType.gems, randomNumber )
		);

		maxGemAmount -= randomNumber;
		qm_sparkleSystem_gem.maxParticles = maxGemAmount;
    }

	/// <summary>
	/// Spawns one pickup at a time with a gap of 1/spawnRateForItems seconds; a rate of 4 gives one
	/// every 0.25 s. The stock is lowered only after the last pickup has launched.
	/// </summary>
	public IEnumerator spawnHealth( int minCount, int maxCount ) {
        if( freeHPPrefab == null )
        {
            yield break;
        }

		int randomNumber = UnityEngine.Random.Range( minCount, maxCount+1 );
		// Clamped to zero so that a negative configured range never adds to the stock.
		int spawnCount = Mathf.Max( randomNumber, 0 );

        // A local countdown, separate from the cooldown field of the same name. Starting at zero
        // makes the first pickup appear at once.
        float timer = 0;
        while( randomNumber > 0 ) {
            //Keep spawning health items until suppose random number is reached
            if( timer <= 0 ) {
                GameObject go = Instantiate( freeHPPrefab, spawnPoint.position, Quaternion.identity );
                launchRigidbody( go.GetComponent<Rigidbody>(), collectiveLaunchStrength );
                randomNumber--;
                timer = 1.0f / spawnRateForItems;
            } else {
                timer -= Time.deltaTime;
            }

            yield return null;
        }

        maxHealthAmount -= spawnCount;
        qm_sparkleSystem_health.maxParticles = maxHealthAmount;
    }

    /// <summary>
    /// Works the same way as spawnHealth, using the energy prefab and energy stock.
    /// </summary>
    public IEnumerator spawnEnergy( int minCount, int maxCount ) {
        if( freeEnergyPrefab == null ) {
            yield break;
        }

		//Spawn a random number of energy items
		int randomNumber = UnityEngine.Random.Range( minCount, maxCount + 1 );
		int spawnCount = Mathf.Max( randomNumber, 0 );

        float timer = 0;
        while( randomNumber > 0 ) {
            //Keep spawning energy items until suppose random number is reached
            if( timer <= 0 ) {
		        GameObject go = Instantiate( freeEnergyPrefab, spawnPoint.position, Quaternion.identity );
		        launchRigidbody( go.GetComponent<Rigidbody>(), collectiveLaunchStrength );
                randomNumber--;
                timer = 1.0f / spawnRateForItems;
            } else {
                timer -= Time.deltaTime;
            }
            yield return null;
        }

        maxEnergyAmount -= spawnCount;
        qm_sparkleSystem_energy.maxParticles = maxEnergyAmount;
    }

	public void launchProp() {
		//Spawn some random prop
		int index = Random.Range( 0, propPrefabList.Length );
        // Taken from the battle's object pool and placed halfway between the spawn point and the
        // aim point, before it is launched.
        GameObject go = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(   propPrefabList[index],
		(launchAtPosition.position+spawnPoint.position)/2.0f, Quaternion.identity );
		launchRigidbody( go.GetComponent<Rigidbody>(), propLaunchStrength );
	}

	public void launchBomb() {
		//Get a random bomb
		int index = Random.Range( 0, bombPrefabList.Length );
		// The bomb is given to the current hero as owner and has all rotation frozen before it is
		// launched.
		GameObject go = Instantiate( bombPrefabList[index], spawnPoint.position, Quaternion.identity );
		//Make it active
		go.GetComponent<DropBomb>().SetActive(true);
		//Set the owner
		go.GetComponent<DropBomb>().SetOwner( Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero );
		//Freeze bomb's rotation
		go.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ;
		//Launch the bomb
		launchRigidbody( go.GetComponent<Rigidbody>(), bombLaunchStrength );
	}

	public void launchPinball() {
		//If too many balls already, don't add a ball, just add coins
		if( SingleInstance<BattleController>.Instance.MainBall.CloneBallList.Count >= cloneLimit ) {
			spawnCoins( 15, 25 );
			return;
		}

		//Clone the pinball
		GameObject go = SingleInstance<BattleController>.Instance.MainBall.CloneBall( true, true, true ).gameObject;
		//Unfreeze any constraints (in a rare situation where ball can get stuck)
		go.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
		//Move the clone to spawn point
		go.transform.position = spawnPoint.position;
		//Launch the clone
		launchRigidbody( go.GetComponent<Rigidbody>(), ballLaunchStrength );

		// Only a clone that actually launches uses up clone stock.
		maxCloneAmount--;
		qm_sparkleSystem_clone.maxParticles = maxCloneAmount;
	}

	/// <summary>
	/// The direction is not normalized, so the impulse also grows with the distance between the two
	/// points. A distance of 2 with strength 5 gives an impulse of magnitude 10.
	/// </summary>
	public void launchRigidbody( Rigidbody rb, float strength ) {
		//Change up the direction and launch and object
		Vector3 direction = launchAtPosition.position - spawnPoint.position;
		rb.AddForce( (direction) * strength, ForceMode.Impulse );
	}

	//Run launching coroutine
	public bool LaunchRandomZombie() {
        //Pick a random zombie entry to spawn
        int index = Random.Range( 0, zombieNames.Count );
		if( index < zombieNames.Count ) {
			StartCoroutine( LaunchZombie( zombieNames[index].zombieName, zombieNames[index].zombieTier ) );

			if( !isInfinite ) {
				zombieNames[index].zombieCount--;

				//If one is out of zombies, remove it from list to decrease randomness frequency
				if( zombieNames[index].zombieCount <= 0 ) {
					// After an entry runs out it is removed, so later draws choose only among
					// entries that still have zombies.
					zombieNames.RemoveAt( index );
				}
				qm_sparkleSystem_zombie.maxParticles = numZombiesRemaining;
			}
			return true;
		}

		return false;
	}

	/// <summary>
	/// Spawns the zombie, registers it with the stage, then knocks it into the air toward the aim
	/// point. After waitTimeForStandUp plus a fixed wait, it is snapped to height zero and its
	/// rigidbody is constrained again.
	/// </summary>
	public IEnumerator LaunchZombie( string zombieName, int overrideTier ) {
		//Reset the hit counter
		currentHits = 0;

		//Calculate the TIER that will be passed into the spawn
		int tier = (SingleInstance<BattleController>.Instance.CurrentDifficulty == LevelDifficulty.normal) ? 1 : 2;
		// Tier defaults to 1 on normal difficulty and 2 on any other. Example: an entry tier of 3
		// always gives tier 3, while -1 keeps the difficulty tier.
		if( overrideTier > 0 ) {
            tier = overrideTier;
        }

		//Spawn the zombie
		GameObject zombieGo = Singleton<ZombiePool>.Instance.Spawn( zombieName, spawnPoint.position, Quaternion.identity, null, 1, tier, ElementType.None );

        // The zombie is added to the stage before its level, activation and target are set.
        SingleInstance<BattleController>.Instance.CurrentStage.AddZombie(zombieGo);
		//Set its level
		ExecuteEvents.Execute<ILevelID>( zombieGo, null, (x,y)=>{ x.LevelID = SingleInstance<BattleController>.Instance.CurrentStageId; } );

		//Activate the zombie
		ExecuteEvents.Execute<IActive>( zombieGo, null, (x,y)=>{ x.SetActive( true ); } );

		//Set the zombie's attack target to the hero
		ExecuteEvents.Execute<IAttackable>( zombieGo, null, (x,y)=>{ x.SetAttackTarget(SingleInstance<BattleController>.Instance.ShipStim.gameObject); } );

		//Apply some force to it,
        zombieGo.GetComponent<CharacterPhysics>().FreeRigidboy();
		// The direction is taken here before normalizing, and the rotation is based on it. Unlike
		// launchRigidbody, the force is normalized, so zombie launch strength does not depend on
		// distance.
		Vector3 launchDirection = launchAtPosition.position - spawnPoint.position;
		//Zombie should just collect all of its x and z rotations
		zombieGo.transform.rotation = Quaternion.LookRotation( launchDirection + Vector3.down * 100 );

		launchDirection.Normalize();
		zombieGo.GetComponent<Rigidbody>().AddForce( launchDirection * zombieLaunchStrength, ForceMode.Impulse );

        //Make zombie faint
        ExecuteEvents.Execute<IFaintable>( zombieGo, null, (x,y)=>{ x.BlowIntoAir( waitTimeForStandUp ); } );
        //Get the standUpAnimation done
        yield return new WaitForSeconds( waitTimeForStandUp );	//So this doesn't break when the rigidbody is frozen
		//Make zombie "Jump" to its feet. Will look better if they dont stand up slowly
		ExecuteEvents.Execute<CharacterAnim>( zombieGo, null, (x,y)=>{ x.OnAnimStandUp(); } );
        // The rigidbody stays free through both waits and is constrained only at the end.
        yield return new WaitForSeconds( 1.167f );

		//Some zombies fly into the terrian because of their large scales
		zombieGo.transform.position -= new Vector3( 0, zombieGo.transform.position.y, 0 );

		zombieGo.GetComponent<CharacterPhysics>().ConstraintRigidbody();
	}

	/// <summary>
	/// Total zombies left across all entries. It sets the zombie sparkle cap, and entries removed
	/// at zero no longer count.
	/// </summary>
	public int numZombiesRemaining {
		get {
			int num = 0;
			foreach( ZombieCount item in zombieNames ) {
				num += item.zombieCount;
			}
			return num;
		}
	}
}
