using UnityEngine;

/// <summary>
/// Base of the ball modifiers that bring a second ball into play: the first enemy the main ball
/// hits spawns the clone, and a later hit brings back a clone that has left. While the clone is
/// out, the doll riding the main ball is hidden. On the clone itself the same modifier shows the
/// lightning shield.
/// </summary>
public class BallModifier_Clone : BallModifier
{
    [Header("Clone")]
    /// <summary>
    /// The main ball's model.
    /// </summary>
    public Transform ball_main;
    /// <summary>
    /// The model of the twin riding the main ball until the clone is out.
    /// </summary>
    public Transform ball_doll;
    public GameObject fx_lightingShield_prefab;
    /// <summary>
    /// Skills that take the clone's place switch cloning off.
    /// </summary>
    public bool canSpawnClone = true;

    protected GameObject fx_lightingShield_instance;
    protected GameObject cloneBall;
    protected PinballGameLogic cloneBallGameLogic;

    public GameObject CloneBall { get { return cloneBall; } }

    protected override void Awake()
    {
        base.Awake();
        if (fx_lightingShield_prefab != null)
        {
            fx_lightingShield_instance = Instantiate(fx_lightingShield_prefab, pinballGameLogic.transform);
            fx_lightingShield_instance.SetActive(false);
        }
    }

    /// <summary>
    /// Spawns the clone of the main ball; it carries its own copy of this modifier.
    /// </summary>
    protected virtual void CreateClone()
    {
        cloneBallGameLogic = pinballGameLogic.CloneBall();
        cloneBall = cloneBallGameLogic != null ? cloneBallGameLogic.gameObject : null;
        if (cloneBall != null && ball_doll != null)
            ball_doll.gameObject.SetActive(false);
    }

    public override void HitTarget(GameObject target)
    {
        base.HitTarget(target);
        if (pinballGameLogic.IsClone || !canSpawnClone || !CustomMethods.HasLayer(target, GlobalSettings.enemyLayer))
            return;
        if (cloneBall == null)
        {
            CreateClone();
        }
        else if (!cloneBall.activeSelf)
        {
            cloneBall.SetActive(true);
            cloneBall.transform.position = pinballGameLogic.transform.position + Vector3.forward;
            if (ball_doll != null)
                ball_doll.gameObject.SetActive(false);
        }
    }
}
