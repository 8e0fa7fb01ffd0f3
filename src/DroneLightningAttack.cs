/*
 * Runs a strike drone whose beginThunder turns on a lightning object and its colliders, so every
 * attackable collider that enters takes damage and the drone's effect, and then starts a cooldown.
 * Update counts the cooldown down, grows an indicator particle to show readiness and raises the
 * static OnCanThunder event once the strike is ready again. The colliders close after half a
 * second and the lightning hides after three. In fever mode the cooldown is one second and each
 * hit deals double damage, burns and knocks the enemy down.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;

public class DroneLightningAttack : Drone {

    public LayerMask attackableLayer;
    public float damageMultiplier = 1f;

    public Collider[] colliders;

    public GameObject thunder;
    public GameObject clouds;
    bool thunderState;
    float stateTimer;

    public bool canFever;

    public ParticleSystem indicator;
    float particleNormalSize = 0.75f;
    float particlePopTimer;

    public float thunderTimer;

    // Update is called once per frame
    void Update()
    {
        if(thunderTimer>0)
        {
            thunderTimer -= Time.deltaTime;
            // The indicator grows with the elapsed cooldown: stateTimer 4 and thunderTimer 1 give
            // (3/4)*0.75 = 0.5625.
            indicator.startSize = (((stateTimer - thunderTimer) / stateTimer)) * particleNormalSize;
            if (thunderTimer <= 0)
                particlePopTimer = 0.15f;
        }
        else
        {
            // thunderState makes the ready event fire once per cooldown rather than every frame.
            if(!thunderState)
            {
                if (OnCanThunder != null)
                    OnCanThunder();
                thunderState = true;
            }
        }
        if(particlePopTimer>0)
        {
            particlePopTimer -= Time.deltaTime;
            // Size sits above normal by timer/0.5, e.g. 0.15 left gives 1.05, easing back toward
            // 0.75 as the timer runs out.
            indicator.startSize = particleNormalSize + particlePopTimer / 0.5f;
        }
    }

    public delegate void canThunder();

    public static event canThunder OnCanThunder;

    public bool beginThunder(float thunderCooldown)
    {
        // Returns false while still cooling down, so the caller knows no strike happened.
        if(thunderTimer<=0)
        {
            if (!canFever)
                thunderTimer = thunderCooldown;
            else
                thunderTimer = 1f;
            stateTimer = thunderTimer;
            CancelInvoke("endThunder");
            Invoke("endThunder", 3f);
            // The colliders deal damage only during the first half second, though the visual lasts
            // three seconds.
            Invoke("disableColliders", 0.5f);
            thunder.SetActive(true);
            // In fever the ready flag is not reset, so OnCanThunder is not raised again after
            // fever strikes.
            if(!canFever)
                thunderState = false;
            ParticleSystem[] childParticles = thunder.GetComponentsInChildren<ParticleSystem>();
            foreach(ParticleSystem p in childParticles)
            {
                p.Play();
            }
            setColliders(true);
            return true;
        }
        return false;
    }

    public void endThunder()
    {
        thunder.SetActive(false);
        setColliders(false);
    }

    void disableColliders()
    {
        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i].enabled = false;
        }
    }

    public void setColliders(bool state)
    {
        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i].enabled = state;
        }
    }

    void ApplyDamageToTarget(GameObject target)
    {
        // Each call deals CalculatedDamageData.One.
        ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => x.OnApplyDamage(CalculatedDamageData.One));
    }

    protected void OnTriggerEnter(Collider other)
    {
        if (CustomMethods.HasLayer((1 << other.gameObject.layer), attackableLayer.value))
        {
            Instantiate(hitEffect, other.transform.position, transform.rotation);
            ApplyDamageToTarget(other.gameObject);
            if (canFever)
            {
                // This second call doubles the damage in fever.
                ApplyDamageToTarget(other.gameObject);
                
                if(ExecuteEvents.CanHandleEvent<IEffectable>(other.gameObject))
                {
                    BattleEffect burn = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.burn, normalEffect.attributeOptions, Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
                    if (burn != null)
                        ExecuteEvents.Execute<IEffectable>(other.gameObject, null, (x, y) => x.Add(burn));
                    
                }
                // The knockdown lasts as long as the drone's normal effect duration.
                ExecuteEvents.Execute<IFaintable>(other.gameObject, null, (x, y) => x.FallDown(normalEffect.attributeOptions.duration, true, true, FallDownAnimWay.random));
            }
            ApplyEffect(other);
        }
    }
}
