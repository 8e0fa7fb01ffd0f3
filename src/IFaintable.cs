using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A character that can be stunned (faint), knocked down, blown into the air or put into hit
/// recovery.
/// </summary>
public interface IFaintable : IEventSystemHandler
{
    bool CanAffectPhysicalEffect { get; }
    bool InFaint { get; set; }
    bool IsFallDown { get; set; }
    float FaintDuration { get; set; }
    float RestFaintDuration { get; }
    HitDegree MyHitDegree { get; set; }
    void RefreshTimer();
    bool EnterFaint(float duration);
    void ExitFaint();
    void FallDown(float duration = 10f, bool disableCollider = true, bool playAnim = true, FallDownAnimWay falldownAnimWay = FallDownAnimWay.random);
    bool BlowIntoAir(float duration, bool enableCollider = true, Action<GameObject, CharacterPhysics> delegateOnFallOnGround = null);
    void EnterHitRecovery(float faintTime, HitDegree hitDegree = HitDegree.mid, HitAnimWay hitAnimWay = HitAnimWay.normal, bool pauseAnim = false);
}
