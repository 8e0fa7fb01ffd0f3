/*
 * Callers send these requests with ExecuteEvents.Execute to a character's object. Each component
 * there that implements the interface runs the request, and an object with none ignores it. Most
 * parameters have defaults, so a bare call plays the normal variant. Death picks its animation at
 * random by default, while a hit does not.
 */
using UnityEngine.EventSystems;

/// <summary>
/// Animation requests a character's animation component answers (CharacterAnimLogic and its
/// subclasses), sent through ExecuteEvents.
/// </summary>
public interface CharacterAnim : IEventSystemHandler
{
    void OnAnimAttack(float attackWay, float attackSpeed = 1);
    void OnAnimPrepareAttack(float prepareAttackWay = 0, int step = 0);
    void OnAnimSpell(float spellWay = 0, float spellSpeed = 1, bool autoIdleAfterSpell = true);
    void OnAnimIdle(IdleAnimWay idleWay = IdleAnimWay.normal);
    void OnAnimWalk(WalkAnimWay walkAnimWay = WalkAnimWay.normal);
    void OnAnimAlert();
    void OnAnimHit(HitAnimWay hitAnimWay = HitAnimWay.normal, bool pauseAnim = false, bool random = false);
    void OnAnimDeath(float dieWay = 0, bool random = true);
    void OnAnimFaint(FaintAnimWay faintAnimWay = FaintAnimWay.frozen);
    void OnAnimUnfaint();
    void OnAnimDance(DanceType danceType);
    void OnAnimDanceOver();
    void OnAnimOnFire();
    void OnAnimOffFire();
    void OnAnimFallDown(FallDownAnimWay falldownAnimWay = FallDownAnimWay.random);
    void OnAnimStandUp();
    void OnAnimDigIn();
    void OnAnimDigOut();
    void AddAnimatorSpeedModifier(AttributeModifier modifier);
    void RemoveAnimatorSpeedModifier(AttributeModifier modifier);
}
