/*
 * Lets the player place one villager by dragging on the ground while time is frozen.
 * CastSkillBegan runs only when the skill is inactive; it sets a default spot and creates a ground
 * marker. SkillCoroutine enters the QTE, shows the hint UI, freezes time and polls input each
 * frame until inQte is false. CheckPlayerInput moves the marker to validated ground points, and on
 * release SpawnVillager places the villager and FinishQTE removes the marker and hint. SetTier
 * picks the villager type and scales energy and duration.
 */
using UnityEngine;
using System.Collections;

public class UltimateSkill_SummonVillagers : UltimateSkill, IEvolvable
{
    private bool hasValidPosition;
    private Vector3 spawnPosition;
    private Vector3 lastSpawnPosition;
    private Vector3 curPosition;

    public GameObject groundMask_prefab;
    private GameObject groundMark_instance;

    public GameObject ui_hint_prefab;

    private  UISkillHintPointView ui_hint_point_instance;

    private int tier;
    private string villager_ranger_name = "HumanRanger";
    private string villager_bomber_name = "HumanBomber";
    private string villager_mage_name = "HumanMage";

    private int maxTier = 3;

    public override void CastSkillBegan(GameObject target, Vector3 position)
    {
        if (!isActive)
        {
            base.CastSkillBegan(target, position);

            hasValidPosition = false;

            // This is the default spot if the player never reaches valid ground; y 0.1 matches the
            // height that validated positions get.
            spawnPosition = SingleInstance<BattleController>.Instance.CurrentStage.transform.position + 
                Vector3.back * 10f;

            spawnPosition.y = 0.1f;

            lastSpawnPosition = spawnPosition;
            curPosition = spawnPosition;

            // The marker is created once and reused until FinishQTE destroys it.
            if (groundMark_instance == null)
            {
                groundMark_instance = GameObject.Instantiate(groundMask_prefab, spawnPosition,
                    groundMask_prefab.transform.rotation);
            }
        }
    }

    protected override IEnumerator SkillCoroutine()
    {
        yield return null;

        inQte = true;

        spellHintCoroutine = SingleInstance<BattleController>.Instance.StartCoroutine(SkillHintCoroutine());
        yield return null;

        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0f, 1e+13f);

        // Returns true once inQte is false, which ends the coroutine; until then it reads input
        // every frame.
        yield return new WaitUntil(() =>
        {
            if (!inQte)
            {
                return true;
            }

            CheckPlayerInput(SingleInstance<InputController>.Instance.CurPressingPosition,
               SingleInstance<InputController>.Instance.CurrentTouchID, SingleInstance<InputController>.Instance.CurTouchPhase);
            return false;
        });
    }

    protected override IEnumerator SkillHintCoroutine()
    {
        ui_hint_point_instance = GameObject.Instantiate(ui_hint_prefab).GetComponent<UISkillHintPointView>();

        if (ui_hint_point_instance != null)
        {
            ui_hint_point_instance.MySkill = this;

            if (!SingleInstance<BattleController>.Instance.isDisableSkillHint)
            {
                ui_hint_point_instance.ShowUIHint();
            }
        }

        yield return null;
    }

    public override void CastSkillOver()
    {
        if (isActive)
        {
            base.CastSkillOver();

            SingleInstance<PinballUtility>.Instance.StopSlowMotion();
        }
    }

    private void CheckPlayerInput(Vector2 position, int touchID, TouchPhase phase)
    {
        if (inQte)
        {
            // Only touch ID 0 is handled.
            if (touchID == 0)
            {
                if (phase == TouchPhase.Moved || phase == TouchPhase.Began)
                {
                    RaycastHit hit;
                    Ray ray = Camera.main.ScreenPointToRay(position);
                    // Any ground hit within 100 units sets hasValidPosition, even if the point
                    // then fails validation; a release then spawns at the last accepted
                    // spawnPosition.
                    if (Physics.Raycast(ray, out hit, 100f, GlobalSettings.groundLayer))
                    {
                        hasValidPosition = true;

                        curPosition = hit.point;

                        // Drags shorter than sqrt(0.1), about 0.32 units, from the last spawn
                        // position are ignored.
                        if ((curPosition - lastSpawnPosition).sqrMagnitude > 0.1f)
                        {
                            if (GetValidSpawnPosition(ref curPosition))
                            {
                                spawnPosition = curPosition;
                            }
                        }
                    }

                    if (groundMark_instance != null)
                    {
                        // The marker eases toward the accepted spot by 25 times the frame time
                        // rather than jumping there.
                        groundMark_instance.transform.position = Vector3.Lerp(lastSpawnPosition, spawnPosition, 25f * Time.deltaTime);
                    }

                    lastSpawnPosition = spawnPosition;
                }

                else if (phase == TouchPhase.Ended && hasValidPosition)
                {
                    SpawnVillager(spawnPosition);
                    FinishQTE();
                }
            }
        }
    }

    /// <summary>
    /// Returns false and leaves position unchanged when the spot is blocked; otherwise it writes
    /// back the adjusted spot with y set to 0.1.
    /// </summary>
    private bool GetValidSpawnPosition(ref Vector3 position)
    {
        Rect2D mainZone = SingleInstance<BattleController>.Instance.CurrentStage.MainZone;

        Vector3 candidatePosition = position;

        // Keeps the point inside the stage's main zone, using 4 as the margin argument.
        Rect2D.ClampVector3(ref candidatePosition, mainZone, 4f);

        float disFromShip = (candidatePosition - SingleInstance<BattleController>.Instance.ShipStim.transform.position)
            .sqrMagnitude;

        // These are squared distances. Under 25 means within 5 units of the ship, so z is pushed
        // to stage z - 5; over 729 means beyond 27 units, so z is pulled to stage z - 27. x is
        // left as clamped.
        if (disFromShip < 25f)
        {
            candidatePosition.z = SingleInstance<BattleController>.Instance.CurrentStage.transform.position.z - 5f;
        }

        else if (disFromShip > 729f)
        {
            candidatePosition.z = SingleInstance<BattleController>.Instance.CurrentStage.transform.position.z - 27f;
        }


        // Rejects the spot if a sphere of radius 0.5 touches unwalkable, destructible or character
        // colliders.
        if (Physics.CheckSphere(candidatePosition, 0.5f, GlobalSettings.unwalkableLayer | GlobalSettings.destructable | GlobalSettings.characterLayer) == false)
        {
            position = candidatePosition;
            position.y = 0.1f;
            return true;
        }

        else
        {
            return false;
        }
    }

    /// <summary>
    /// The inQte guard makes a second call do nothing; the call ends with CastSkillOver, which
    /// stops slow motion.
    /// </summary>
    protected override void FinishQTE()
    {
        if (inQte)
        {
            base.FinishQTE();

            if (groundMark_instance != null)
            {
                GameObject.Destroy(groundMark_instance);
            }

            if (ui_hint_point_instance != null)
            {
                ui_hint_point_instance.Close();
            }

            CastSkillOver();
        }
    }


    /// <summary>
    /// Tier 1 or lower gives a ranger, tier 2 a bomber and any higher tier a mage.
    /// </summary>
    private string HumanName
    {
        get
        {
            if (tier <= 1)
            {
                return villager_ranger_name;
            }

            else if (tier == 2)
            {
                return villager_bomber_name;
            }

            else 
            {
                return villager_mage_name;
            }
        }
    }



    /// <summary>
    /// Tiers above 3 match no branch, so they keep the current energy multiplier and add a duration
    /// multiplier of 1. Each call adds one more modifier to DurationAttribute rather than replacing
    /// the previous one.
    /// </summary>
    public void SetTier(int _tier)
    {
        float duration_multiplier = 1;

        tier = _tier;

        if (tier <= 1)
        {
            energyMulitplier = 1f;
            duration_multiplier = 1f;
        }

        if (tier == 2)
        {
            energyMulitplier = 2f;
            duration_multiplier = 1.25f;
        }

        if (tier == 3)
        {
            energyMulitplier = 1.4f;
            duration_multiplier = 1.5f;
        }


        DurationAttribute.AddModifier(new AttributeModifier(duration_multiplier, AttributeModifierAlgorithmType.LinearMultiplication));
    }

    public int Tier
    {
        get
        {
            return tier;
        }
    }

    public int MaxTier
    {
        get
        {
            return maxTier;
        }

        set
        {
            maxTier = value;
        }
    }

    private void SpawnVillager(Vector3 pos)
    {
        // Elite and solo difficulty spawn the villager at tier 2; all others at tier 1.
        int villagerTier = SingleInstance<BattleController>.Instance.CurrentDifficulty == LevelDifficulty.elite ||
            SingleInstance<BattleController>.Instance.CurrentDifficulty == LevelDifficulty.solo ? 2 : 1;

        // The villager comes from the enemy pool, facing 180 degrees around y and parented to the
        // stage; the lines below turn it into an active ground unit that the ball can hit.
        GameObject human = Singleton<ZombiePool>.Instance.Spawn(HumanName, pos,
            Quaternion.Euler(0f, 180f, 0f),
            SingleInstance<BattleController>.Instance.CurrentStage.transform, 1f, villagerTier);


        if (human != null)
        {
            HumanLogic logic = human.GetComponent<HumanLogic>();
            logic.ActivateAll();
            logic.isOnCage = false;

            logic.enableBallHitBuff = true;

            DamagableLogic damagableLogic = logic.GetComponent<DamagableLogic>();
            damagableLogic.unitSpaceType = UnitSpaceType.ground;

            StimulatorLogic stimLogic = human.GetComponent<StimulatorLogic>();


            stimLogic.enabled = true;
            stimLogic.SetActive(true);


            NormalBounceLogic bounceLogic = human.GetComponent<NormalBounceLogic>();


            if (bounceLogic == null) 
            {
                bounceLogic = human.AddComponent<NormalBounceLogic>();
            }
            

              // A mass of 9999 keeps ball impacts from pushing the villager, while bounce stays on
              // at high strength.
              Rigidbody rigid = human.GetComponent<Rigidbody>();
              rigid.mass = 9999f;

              bounceLogic.bounceBackStrength = BounceStrength.High;
              bounceLogic.SetBounce(true);
            
            
            

            // With a non-trigger collider the ball collides with the villager instead of passing
            // through it.
            human.GetComponent<Collider>().isTrigger = false;
        }
    }
}
