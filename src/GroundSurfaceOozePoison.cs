/*
 * Poison ooze patch, owned by a zombie, that weakens whoever owns the touching ball. Its ID makes
 * the base call RemoveGroundSurfaceObject when it is disabled. Each accepted ball entry either
 * adds a stack to the owner's existing dimish effect or creates one from the pool with this
 * patch's param and zombie owner, and the ball is then added to that effect. Any explosion
 * deactivates the patch.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class GroundSurfaceOozePoison : GroundSurfaceObject, IHasOwner<Zombie>, IEventSystemHandler
{
    public BattleEffect.BasicParam param;
    Zombie owner;

    protected override void Awake()
    {
        base.Awake();

        surfaceID = "oozePoison";
    }

    public override void AffectBall(GameObject ball)
    {
        base.AffectBall(ball);

        var pinball = ball.GetComponent<PinballGameLogic>();
        var affectedObject = pinball.GetOwner();
        // A ball without an owner, or whose owner has no GameObject, gets only the base tint.
        if (affectedObject == null || affectedObject.MyGameObject == null) return;

        IEffectable effTarget = affectedObject.MyGameObject.GetComponent<IEffectable>();
        if (effTarget != null)
        {
            // Repeated entries stack on the one effect instead of adding a second.
            if (effTarget.ContainsEffect(BattleEffectName.dimish))
            {
                BattleEffect effect = effTarget.GetEffect(BattleEffectName.dimish);
                effect.AddStack(1);
                ((BattleEffectDimish)effect).AddBall(ball.GetComponent<PinballPhysicalLogic>());
            }
            else
            {
                BattleEffect eff = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.dimish, param, owner);
                if (eff != null)
                {
                    ExecuteEvents.Execute<IEffectable>(affectedObject.MyGameObject, null, (x, y) =>
                    {
                        x.Add(eff, false);
                    });
                    ((BattleEffectDimish)eff).AddBall(ball.GetComponent<PinballPhysicalLogic>());
                }
            }
        }
    }
    public override void OnAffectedByExplosion(GameObject explosion)
    {
        SetActive(false);
    }
    public override void OnAffectedByExplosion(ElementType elementType)
    {
        SetActive(false);
    }

    public void SetOwner(Zombie _owner)
    {
        owner = _owner;
    }

    public Zombie GetOwner()
    {
        return owner;
    }
}
