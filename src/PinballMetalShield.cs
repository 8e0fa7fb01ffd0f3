/*
 * Makes a ball's shield run the ball modifier's hit logic. While the shield is activated and has
 * an owner, an enemy-layer collider with NormalBounceLogic is asked whether the ball's collider at
 * its current position counts as a hit, and HitTarget runs only if it does. Init must set the
 * owner, ball and modifier first.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PinballMetalShield : MonoBehaviour , IActive
{
    Character owner;
    GameObject ball;
    BallModifier ballMod;
    public GameObject trail;

    bool isActive;

    public void Init(Character _owner, GameObject _ball, BallModifier _ballMod)
    {
        owner = _owner;
        ball = _ball;
        ballMod = _ballMod;
    }

    public void SetActive(bool active)
    {
        isActive = active;
        trail.SetActive(active);
    }

    public bool IsActivated { get { return isActive; } }

    void OnTriggerEnter(Collider other)
    {
        if (!isActive || owner == null)
        {
            return;
        }
        if (CustomMethods.HasLayer(1 << other.gameObject.layer, GlobalSettings.enemyLayer))
        {
            var bouncer = other.gameObject.GetComponent<NormalBounceLogic>();
            if (bouncer == null)
            {
                return;
            }
            if (bouncer.CheckBallHitModifier(ball.GetComponent<Collider>(), ball.transform.position) == true)
            {
                ballMod.HitTarget(other.gameObject);
            }
        }
    }
}
