/*
 * Handles an enemy's shield equipment. It moves between Init, Equipped, Unequipped and Broken
 * states, and counts ball hits until it breaks. While equipped it registers a ball-hit modifier on
 * the owner's bounce logic and takes on the owner's element. A break raises the hit count past
 * MaxHitAmount, hides the shield, clears the modifier, and weakens the owner with more speed, less
 * defence and a long stagger. It also spawns a flying shield effect. The dropped shield model is
 * returned to its recorded local transform each time the shield is equipped, reset or broken.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ShieldLogic : MonoBehaviour, IEquipable, IDeath, IBallHit, IElemental
{
    public int maxHitAmount = 3;
    /// <summary>
    /// The allowed hits grow by one for every owner tier above 1. For example, the default of 3 at
    /// tier 3 gives 5. Without an IEvolvable owner there is no bonus.
    /// </summary>
    public int MaxHitAmount { get { int tierBonus = ownerEvolvable == null ? 0 : ownerEvolvable.Tier - 1; return maxHitAmount + tierBonus; } }
    public float ignoreBallHitAngle = 90f;
    public GameObject droppedShield;
    public GameObject fx_fly;

    public Renderer main_renderer;
    public ElementalMaterial element_mat;
    public ParticleSystem particle_shield;
    /// <summary>
    /// These record the dropped model's local transform once, on the first Equip, so later restores
    /// put it back where it started.
    /// </summary>
    Vector3 droppedShieldInitLocalPosition;
    Quaternion droppedShieldInitLocalRotation;
    Vector3 droppedShieldInitLocalScale;
    private Renderer m_Renderer;
    ShieldBallHitModifer shieldBallHitMod;
    IEquipmentOwner owner;
    GameObject ownerGameObject;
    IEvolvable ownerEvolvable;
    int hitCount;
    ZombieShieldAnimLogic shieldAnimLogic;
    bool initialized = false;
    bool initializedTransform = false;
    /// <summary>
    /// These are created once in Init, so the same modifier instances are added to the owner on
    /// every break.
    /// </summary>
    AttributeModifier speedModOnBroken;
    AttributeModifier defModOnBroken;
    private ElementType m_Element;
    EquipmentState state = EquipmentState.Init;


    void Awake()
    {
        if (initialized == false)
        {
            Init();
        }
        if (droppedShield != null)
        {
            droppedShield.SetActive(false);
        }
    }

    void OnEnable()
    {
        // Re-enabling the shield starts the hit count from zero again.
        hitCount = 0;
    }

    void Init()
    {
        initialized = true;
        m_Renderer = GetComponent<Renderer>();
        shieldBallHitMod = new ShieldBallHitModifer();
        shieldBallHitMod.ignoredBallHitAngle = ignoreBallHitAngle;
        shieldBallHitMod.shield = gameObject;
        shieldAnimLogic = GetComponentInParent<ZombieShieldAnimLogic>();
        speedModOnBroken = new AttributeModifier(0.5f, AttributeModifierAlgorithmType.Addition);
        defModOnBroken = new AttributeModifier(-4, AttributeModifierAlgorithmType.Addition);
    }

    public ElementType GetElement()
    {
        return m_Element;
    }

    public void SetElement(ElementType element)
    {
        // An element with no matching material is ignored, and the current element and materials
        // stay the same.
        var mat = element_mat.GetMat(element);
        if (mat == null)
            return;
        m_Element = element;
        main_renderer.material = mat;
        if (droppedShield != null)
            droppedShield.GetComponentInChildren<Renderer>().material = mat;
    }

    public void OnBallHit(Collider ball, Vector3 position)
    {
        if (state != EquipmentState.Equipped)
            return;
        if (particle_shield != null)
            particle_shield.Play();
        // A normal hit counts 1. One more is added if the ball's owner is strong against the
        // shield's element, and one more for a direct shot, which also adds a combo. For example,
        // a direct shot that is strong against the shield counts 3 and breaks a tier 1 shield at
        // once.
        hitCount++;
        if (ElementRelation.GetElementRelation(ball.GetComponent<IHasOwner<Character>>().GetOwner().GetElementType(), GetElement()) == Relation.strong)
        {
            hitCount++;
        }
        var pinball = ball.GetComponent<PinballGameLogic>();
        if (pinball != null && pinball.IsDirectShoot)
        {
            hitCount++;
            SingleInstance<BattleController>.Instance.comboManager.AddCombo();
        }
        if (hitCount >= MaxHitAmount)
        {
            //shield is now broken
            OnDeath();
        }
        else
        {
            //shield is blocking, play the block animation
            if (shieldAnimLogic != null)
            {
                shieldAnimLogic.OnAnimBlock();
            }
        }
    }

    public EquipmentState State { get { return state; } }

    public void Equip(IEquipmentOwner _owner, GameObject _ownerGameObject)
    {
        if (initializedTransform == false && droppedShield != null)
        {
            initializedTransform = true;
            droppedShieldInitLocalPosition = droppedShield.transform.localPosition;
            droppedShieldInitLocalRotation = droppedShield.transform.localRotation;
            droppedShieldInitLocalScale = droppedShield.transform.localScale;
        }
        // Equipping does nothing while the shield is already equipped or broken. Only Reset brings
        // a broken shield back to Init.
        if (state != EquipmentState.Equipped && state != EquipmentState.Broken)
        {
            if (initialized == false) { Init(); }
            state = EquipmentState.Equipped;
            owner = _owner;
            ownerGameObject = _ownerGameObject;
            shieldBallHitMod.owner = ownerGameObject;
            // The owner's tier is read from here each time MaxHitAmount is evaluated.
            ownerEvolvable = ownerGameObject.GetComponent<IEvolvable>();
            m_Renderer.enabled = true;
            if (droppedShield != null)
            {
                droppedShield.transform.SetParent(transform.parent);
                droppedShield.transform.localPosition = droppedShieldInitLocalPosition;
                droppedShield.transform.localRotation = droppedShieldInitLocalRotation;
                droppedShield.transform.localScale = droppedShieldInitLocalScale;
                droppedShield.SetActive(false);
            }
            if (owner != null)
            {
                IElemental elemental = ownerGameObject.GetComponent<IElemental>();
                if (elemental != null)
                {
                    SetElement(elemental.GetElement());
                }
                NormalBounceLogic bounce = ownerGameObject.GetComponent<NormalBounceLogic>();
                if (bounce != null)
                {
                    bounce.PushBallHitMod(shieldBallHitMod);
                }
            }
        }
    }

    public void Unequip()
    {
        if (state == EquipmentState.Equipped)
        {
            state = EquipmentState.Unequipped;
            m_Renderer.enabled = false;
            if (droppedShield != null)
            {
                droppedShield.SetActive(true);
                // An unequipped shield leaves its model free in the world, detached from the
                // enemy, instead of restoring it as a break does.
                droppedShield.transform.SetParent(null);
            }
            if (Owner != null)
            {
                NormalBounceLogic bounce = ownerGameObject.GetComponent<NormalBounceLogic>();
                if (bounce != null)
                {
                    bounce.ClearBallHitMod(shieldBallHitMod);
                }
            }
        }
    }

    /// <summary>
    /// Returns the shield to Init so it can be equipped again. This also restores and hides the
    /// dropped model and removes the ball-hit modifier.
    /// </summary>
    public void Reset()
    {
        state = EquipmentState.Init;
        m_Renderer.enabled = true;
        if (droppedShield != null)
        {
            droppedShield.transform.SetParent(transform.parent);
            droppedShield.transform.localPosition = droppedShieldInitLocalPosition;
            droppedShield.transform.localRotation = droppedShieldInitLocalRotation;
            droppedShield.transform.localScale = droppedShieldInitLocalScale;
            droppedShield.SetActive(false);
        }
        if (Owner != null)
        {
            NormalBounceLogic bounce = ownerGameObject.GetComponent<NormalBounceLogic>();
            if (bounce != null)
            {
                bounce.ClearBallHitMod(shieldBallHitMod);
            }
        }
    }

    public IEquipmentOwner Owner
    {
        get
        {
            return owner;
        }
    }

    public void OnDeath(int deadWay = 0, bool random = true)
    {
        // The Broken state guards this block, so the penalties and effects are applied only once
        // until Reset.
        if (state != EquipmentState.Broken)
        {
            state = EquipmentState.Broken;
            m_Renderer.enabled = false;
            if (droppedShield != null)
            {
                droppedShield.transform.SetParent(transform.parent);
                droppedShield.transform.localPosition = droppedShieldInitLocalPosition;
                droppedShield.transform.localRotation = droppedShieldInitLocalRotation;
                droppedShield.transform.localScale = droppedShieldInitLocalScale;
                droppedShield.SetActive(false);
            }
            if (Owner != null)
            {
                NormalBounceLogic bounce = ownerGameObject.GetComponent<NormalBounceLogic>();
                if (bounce != null)
                {
                    bounce.ClearBallHitMod(shieldBallHitMod);
                }
                Character c = ownerGameObject.GetComponent<IAttributeContainerReference<Character>>().GetClassInstance();
                c.GetAttribute(Kingdom.Attribute.AttributeType.Speed).AddModifier(speedModOnBroken);
                c.GetAttribute(Kingdom.Attribute.AttributeType.Defence).AddModifier(defModOnBroken);
                // The owner staggers for 2 seconds as a heavy hit with the longer animation.
                ExecuteEvents.Execute<IFaintable>(ownerGameObject, null, (x, y) => x.EnterHitRecovery(2f, HitDegree.heavy, HitAnimWay.longer, false));
            }
            if (shieldAnimLogic != null)
            {
                shieldAnimLogic.OnShieldBroken();
            }
            if (fx_fly != null)
            {
                GameObject fly = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_fly, transform.position);
                // The flying piece copies the shield's current material and the owner's scale, so
                // it looks like the shield that just broke.
                fly.GetComponent<Renderer>().material = main_renderer.material;
                fly.transform.localScale = ownerGameObject.transform.localScale;
            }
        }
    }

    public void OnDisappear()
    {

    }
}
