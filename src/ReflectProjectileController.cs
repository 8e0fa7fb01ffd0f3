/*
 * Blocks incoming zombie projectiles with a shield attached to the ship. The main trigger caches
 * one projectile, Update slides the shield along x toward it, and when the shield's sub-trigger
 * reports that same object, OnSubTriggerEnter plays the block feedback and redirects the
 * projectile, either back at its owner or straight up. After maxBlockAmount blocks the trigger
 * turns off and the shield drifts to a hidden offset until interval seconds have passed since the
 * last block.
 */
using UnityEngine;

public class ReflectProjectileController : MonoBehaviour, ISubTriggerOwner
{
    Collider trigger;

    int blockCount;

    [Header("Shield")]
    public GameObject shield;
    public Transform shieldAnchor;

    public ParticleSystem fx_shieldBlock;
    public int maxBlockAmount = 1;
    
    private bool isReadyForBlock;
    private GameObject cachedBlockTarget;
    /// <summary>
    /// Starting far in the past makes the first frames act as if no block happened recently, so the
    /// shield moves to its rest position at once.
    /// </summary>
    private float lastBlockTime = -99f;

    private Vector3 shieldPosition;

    public float interval = 40;
    public float shield_moveSmooth = 35f;
    public float shield_returnSmooth = 1f;
    public int shield_maxMoveWidth = 2;
    public float shield_minMoveShieldThreshold = 0.3f;
    
    private Vector3 shieldPositionOffset;
    private Vector3 shieldHiddenPositionOffset;

    private Animator shieldAnim;
    private int hash_shieldAnim_FlyBool;
    private int hash_shieldAnim_Block;

    [Header("Lvl 3+ Reflect projectile to attacker")]
    public bool reflectToAttacker;
    public int reflectDamageMultiplier = 10;


    [Header("SFX")]
    private AudioSource audioSource;
    public AudioClip sfx_block;
    
    void Awake()
    {
        trigger = GetComponent<Collider>();
        
        shieldPositionOffset = shield.transform.localPosition;
        shieldHiddenPositionOffset = shieldPositionOffset + Vector3.right * 5;
        
        
        audioSource = GetComponent<AudioSource>();
        
        shieldAnim = shield.GetComponentInChildren<Animator>();
        hash_shieldAnim_Block = Animator.StringToHash("Shield_Block");
    }

    void Start()
    {
        transform.SetParent(BattleController.Instance.Ship.transform);
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        shieldAnchor.transform.position = BattleController.Instance.Ship.leftFlipper.anchor.position;
    }
    void OnDisable()
    {
        // Dropping the cached target keeps a re-enabled shield from chasing a projectile seen
        // before it was disabled.
        cachedBlockTarget = null;
    }
    // Update is called once per frame
    void Update()
    {
        // Pending For Block
        if (!trigger.enabled && Time.time - lastBlockTime < interval)
        {
        }
        else
        {
            // Once the cooldown has passed, the shield is marked ready and the trigger comes back
            // on. With the defaults, that is 40 seconds after the block that used the last charge.
            if(!isReadyForBlock)
            {
                isReadyForBlock = true;
                if(!trigger.enabled)
                {
                    trigger.enabled = true;
                }
            }
        }
        
        // Update Shield Position
        if (cachedBlockTarget == null && Time.time - lastBlockTime > 1f)
        {
            // With nothing cached and more than a second since the last block, the shield eases in
            // local space toward its rest or hidden offset. While tracking, the same
            // shieldPosition field holds a world position instead.
            if (!isReadyForBlock)
            {
                shieldPosition = shieldHiddenPositionOffset;
            }
            else
            {
                shieldPosition = shieldPositionOffset;
            }
            shield.transform.localPosition = Vector3.Lerp(shield.transform.localPosition, shieldPosition, shield_returnSmooth * Time.deltaTime);
        }
        if (cachedBlockTarget == null || !cachedBlockTarget.activeSelf)
        {
            cachedBlockTarget = null;
            return;
        }
        Vector3 position = cachedBlockTarget.transform.position;
        // Tracking moves only on x and ignores differences up to 0.3 units. The target x is
        // clamped to between -2 and 2 in world space, and y and z stay where the shield is.
        if (Mathf.Abs(position.x - shield.transform.position.x) > shield_minMoveShieldThreshold)
        {
            shieldPosition.Set(Mathf.Clamp(cachedBlockTarget.transform.position.x, -shield_maxMoveWidth, shield_maxMoveWidth), shield.transform.position.y, shield.transform.position.z);
        }
        // The lerp factor is shield_moveSmooth × deltaTime. At 35 and a 60 fps frame, the shield
        // closes about 58% of the gap per frame.
        shield.transform.position = Vector3.Lerp(shield.transform.position, shieldPosition, shield_moveSmooth * Time.deltaTime);
    }

    void OnTriggerEnter(Collider other)
    {
        IAmmo incAmmoAttempt = other.GetComponent<IAmmo>();
    
        // Set Cache-> Wait Until Object Trigger ShieldHit
        if (cachedBlockTarget == null && incAmmoAttempt != null && blockCount < maxBlockAmount && other.gameObject.CompareTag(GlobalSettings.tag_zombie))
        {
            // Only one projectile is tracked at a time, and only while block charges remain.
            // Tracking starts from the shield's current position.
            cachedBlockTarget = other.gameObject;
            shieldPosition = shield.transform.position;

            //If Monster is going to attack the shield, stop it's current action FSM
            StopAllCoroutines();
        }
    }

    public void OnSubTriggerEnter(Collider other)
    {
        // Only the projectile cached by the main trigger is blocked; other objects touching the
        // shield are ignored.
        if (other.gameObject == cachedBlockTarget)
        {
            shieldAnim.Play(hash_shieldAnim_Block, -1, 0f);
            if (fx_shieldBlock != null)
            {
                fx_shieldBlock.Play();
            }
            if (audioSource != null)
            {
                AudioManager.PlayAudio(audioSource, sfx_block, false);
            }
            
            // Recording the block time holds the shield in place for a second before Update lets
            // it return.
            lastBlockTime = Time.time;
            IAmmo ammoGo = cachedBlockTarget.GetComponent<IAmmo>();

            if (reflectToAttacker && ammoGo.GetOwner() != null)
            {
                try
                {
                    ammoGo.SetAttackTarget(ammoGo.GetOwner().MyGameObject);
                    ammoGo.MoveTo(ammoGo.AttackTarget.transform.position + Vector3.up * 0.5f, 25.0f, 10.0f);
                    GenericAmmo ammoProj = cachedBlockTarget.GetComponent<GenericAmmo>();
                    ammoProj.DamageMultiplier = reflectDamageMultiplier;
                }
                catch
                {
                    // Setting projectile to drop on death if it fails to fly to it's owner
                    ammoGo.OnDeath(0,true);
                }
            }
            else
            {
                ammoGo.SetAttackTarget(null);
                ammoGo.MoveTo(cachedBlockTarget.transform.position + Vector3.up * 15.0f, 25.0f, 10.0f);
            }
            
            cachedBlockTarget = null;
            blockCount++;
            // Using the last charge resets the count and shuts the trigger until the interval has
            // passed; with maxBlockAmount 1, every block does this.
            if(blockCount >= maxBlockAmount)
            {
                blockCount = 0;
                trigger.enabled = false;
                isReadyForBlock = false;
            }
        }
    }

    public void OnSubTriggerExit(Collider other) { }
}
