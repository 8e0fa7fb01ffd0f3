/*
 * Moves the ship between stages and tints the screen red when a hero is damaged. A damage event
 * sets the global shader float top_alpha to 1, and Update fades it back on unscaled time. A
 * next-stage event starts a coroutine that waits, then eases the ship to the current stage's
 * arrival point with camera shake, a rush particle and movement sounds. When the move ends, the
 * particle is stopped, a timer in Update destroys it later, and the battle controller starts the
 * stage. OnEnable subscribes to these events; OnDisable removes them and clears the tint.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShipLogic : MonoBehaviour
{
    public float waitBeforeMoveTime = 1f;
    public float moveForwardTime = 3f;
    public GameObject shipStimPoint;
    public bool createSpeedLine = true;
    public SaveBallZone saveBallZone;
    private bool isMovingForward;
    /// <summary>
    /// Seconds the stopped rush particle is kept before Update destroys it.
    /// </summary>
    private float particleArkRushDestroyTime = 10;
    /// <summary>
    /// GoToNextLevel subtracts one second from this, so the default of 1 gives no extra wait.
    /// </summary>
    private float speedLineCreateTime = 1;
    private Transform shipArrivePoint;

    public Transform heroStandPoint;
    public Transform viceHeroStandPoint;//预设TF渲染权重  higher：在主英雄下面
    public Transform heroPreparePoint;
    
    public Light heroSpotLight;

    public FlipperPhysicalLogic leftFlipper, rightFlipper;

    private Transform cannonTransform;  //炮弹出口
    private Transform cameraTransform;  //摄像机位置
    private Transform particleArkRushTransform;//火箭粒子特效出口

    private GameObject cannonGroup;
    private GameObject mainCameraGroup;

    private MoveToAnimation moveAnim;
    public GameObject particleArkRushPrefab;
    private GameObject particleArkRushInstance;
    private float particleArkRushDestroyTimer;

    public float redTintRecoverTime = 0.1f;   //红闪恢复时间
    private float redTintRecoverTimer;        //红闪剩余时间
    /// <summary>
    /// Cached id for the global "top_alpha" shader value, set in Awake.
    /// </summary>
    private int shader_var_topAlpha;

    private BoxCollider m_Collider;
    private Vector3 initColliderCenter;
    private Vector3 movingForwardColliderCenter;

    public AudioSource m_Audio;
    public AudioSource s_Audio;
    public AudioClip sfx_moveforward;
    public AudioClip sfx_movementLoop;
    public GameObject fx_revive_prefab;

    private Vector3 initSpotlightPos;

    [HideInInspector]
    public GameObject RightSlotOccupier;

    void OnEnable()
    {
        DamagableHeroLogic.OnHeroDamaged += HandleOnPlayerDamaged;
        BattleController.OnGoToNextStage += GameController_OnGoToNextLevel;
        BattleController.OnStageStart += GameController_OnLevelStart;
    }

    void OnDisable()
    {
        // Clears the tint so it does not stay on screen once this component stops fading it.
        Shader.SetGlobalFloat(shader_var_topAlpha, 0);
        DamagableHeroLogic.OnHeroDamaged -= HandleOnPlayerDamaged;
        BattleController.OnGoToNextStage -= GameController_OnGoToNextLevel;
        BattleController.OnStageStart -= GameController_OnLevelStart;
    }

    void Awake()
    {
        shader_var_topAlpha = Shader.PropertyToID("top_alpha");
    }

    void HandleOnPlayerDamaged(Hero sender, CalculatedDamageData damageData)
    {
        // Restarting the timer on every hit keeps the tint at full strength while hits keep
        // coming.
        redTintRecoverTimer = redTintRecoverTime;
        Shader.SetGlobalFloat(shader_var_topAlpha, 1);
    }

    void GameController_OnLevelStart(int curLevel)
    {
        //关卡正式开始时，清除场地上的残余状态（如紧张气氛）
        SingleInstance<PinballUtility>.Instance.DestroySpeedLine();
    }

    void GameController_OnGoToNextLevel(int curLevel)
    {
        StartCoroutine(GoToNextLevel());
    }

    void Start()
    {
        if (heroStandPoint == null)
        {
            // Falls back to a child path when no stand point is assigned in the inspector.
            heroStandPoint = transform.Find("Ship_only/hero_standpoint");
        }

        heroSpotLight.enabled = false;
        // Saved so ResetSpotLightPosition can put the light back here.
        initSpotlightPos = heroSpotLight.transform.localPosition;

        cannonTransform = transform.Find("CannonPosition");
        if (cannonTransform == null)
        {
            Debug.LogError("Cannot find transform cannonPosition");
        }

        cameraTransform = transform.Find("CameraPosition");
        if (cameraTransform == null)
        {
            Debug.LogError("Cannot find transform cameraPosition");
        }

        particleArkRushTransform = transform.Find("ArkRushParticlePosition");
        if (particleArkRushTransform == null)
        {
            Debug.LogError("Cannot find transform particleArkRushTransform");
        }

        cannonGroup = GameObject.Find("Cannon Group");
        if (cannonGroup == null)
        {
            Debug.LogError("Cannot find gameobject cannon");
        }

        mainCameraGroup = GameObject.Find("Main Camera Group");
        if (mainCameraGroup == null)
        {
            Debug.LogError("Cannot find gameobject main Camera");
        }
        movingForwardColliderCenter = initColliderCenter;
        movingForwardColliderCenter.z = movingForwardColliderCenter.z;
        // Reuses an existing MoveToAnimation or adds one; OnMoveForward depends on it.
        moveAnim = this.GetOrAddComponent<MoveToAnimation>();
    }
    void Update()
    {
        // destroy particle after a number of seconds
        if (particleArkRushDestroyTimer > 0)
        {
            // Counts down only after OnFinishedMove sets it. The instance is destroyed on the
            // frame the value drops below zero.
            particleArkRushDestroyTimer -= Time.deltaTime;
        }
        else if (particleArkRushDestroyTimer < 0)
        {
            particleArkRushDestroyTimer = 0;
            Destroy(particleArkRushInstance);
        }

        // destroy tint after a number of seconds
        if (redTintRecoverTimer > 0)
        {
            // Unscaled time keeps the fade running even when the time scale is slowed or paused.
            redTintRecoverTimer -= Time.unscaledDeltaTime;
            // The tint stays at full strength for the first half of the recovery time, then fades
            // linearly. With 0.1 s, the value stays 1 until 0.05 s remain and is 0.5 when 0.025 s
            // are left.
            if (redTintRecoverTimer < redTintRecoverTime * 0.5f)
            {
                Shader.SetGlobalFloat(shader_var_topAlpha, Mathf.Lerp(0, 1, redTintRecoverTimer / (redTintRecoverTime * 0.5f)));
            }

        }
        else if (redTintRecoverTimer < 0)
        {
            // Once the timer passes zero it is clamped and the tint cleared, so this branch runs
            // once per hit.
            redTintRecoverTimer = 0;
            Shader.SetGlobalFloat(shader_var_topAlpha, 0);
        }
    }

    public void ResetSpotLightPosition()
    {
        heroSpotLight.transform.localPosition = initSpotlightPos;
    }

    IEnumerator GoToNextLevel()
    {
        yield return new WaitForSeconds(waitBeforeMoveTime);
        OnMoveForward();
        if (createSpeedLine)
        {
            // With the default speedLineCreateTime of 1, this waits zero seconds, so speed lines
            // are requested right after the move starts.
            yield return new WaitForSeconds(speedLineCreateTime - 1f);
            SingleInstance<PinballUtility>.Instance.CreateSpeedLine();
        }
    }

    public void OnMoveForward()
    {
        isMovingForward = true;

        // move to next stage's arrive point
        shipArrivePoint = SingleInstance<BattleController>.Instance.CurrentStage.ShipArrivalPoint;
        // Without an arrival point, the move, the shake, the effects and the sounds are all
        // skipped.
        if (shipArrivePoint == null)
        {
            Debug.LogError("Cannot find ship arrivePoints");
            return;
        }
        int curStageId = SingleInstance<BattleController>.Instance.CurrentStageId;
        // Only stage ids below the total get a move. Without one, OnFinishedMove is never called,
        // so the stage is not started from here and the rush particle is not stopped, although the
        // shake and effects below still play.
        if (curStageId < SingleInstance<BattleController>.Instance.TotalStageNum)
        {
            moveAnim.MoveTo(shipArrivePoint.position, moveForwardTime, EaseType.easeInOutQuad, null, OnFinishedMove);
        }
        SingleInstance<PinballUtility>.Instance.CameraShake(moveForwardTime, 0.3f, 30, 2, false);

        particleArkRushInstance = Instantiate(particleArkRushPrefab, particleArkRushTransform.position, particleArkRushTransform.rotation);
        // Passing false keeps the local transform values, and the next line then places the effect
        // exactly at the emitter.
        particleArkRushInstance.transform.SetParent(particleArkRushTransform, false);//方便调整emitter的缩放特效
        particleArkRushInstance.transform.localPosition = Vector3.zero;

        // Both sounds depend on m_Audio alone: the move sound plays on it and the loop plays on
        // s_Audio.
        if (m_Audio != null)
        {
            AudioManager.PlayAudio(m_Audio, sfx_moveforward);
            AudioManager.PlayAudio(s_Audio, sfx_movementLoop, true, 1.5f);
        }
    }

    void OnFinishedMove(GameObject go)
    {
        if (particleArkRushInstance != null)
        {
            // Stopping emission rather than destroying lets live particles finish before the timer
            // removes the object.
            particleArkRushInstance.GetComponent<ParticleSystem>().Stop();
        }
        particleArkRushDestroyTimer = particleArkRushDestroyTime;
        isMovingForward = false;

        // Hands control back to the battle controller once the ship has arrived.
        SingleInstance<BattleController>.Instance.StartStage();

        if (m_Audio != null)
        {
            AudioManager.Stop(m_Audio);
            AudioManager.Stop(s_Audio);
        }
    }

    public void SpawnReviveBlast()
    {
        if (fx_revive_prefab != null)
        {
            // Spawns at the hero stand point of the ship registered with the battle controller,
            // which need not be this one, using the prefab's own rotation.
            Instantiate(fx_revive_prefab, SingleInstance<BattleController>.Instance.Ship.heroStandPoint.position, fx_revive_prefab.transform.rotation);
        }
    }
}
