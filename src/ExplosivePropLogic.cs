/*
 * Explosive prop. When IDeath.OnDeath fires, it shows its effect, counts the explosion toward
 * research progress, optionally shakes the camera and starts an explosion coroutine on the battle
 * controller. The explosion gathers colliders in a sphere of radius on damagableLayer. For each,
 * it applies a push or explosion force, knockdown, an extra battle effect, a ground-surface
 * reaction and damage chosen by tag. Start must run first, because it allocates the collider
 * buffer and fixes the damage, research bonus included. detonate sends maximum damage to the
 * prop's own IOnAppyDamage handlers.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;

public class ExplosivePropLogic : MonoBehaviour, IElemental, IDeath {

	public researchType myResearchType;
	public ParticleSystem fx_ready;
	public ParticleSystem fx_effect;

	[Header("Effects")]
	public BattleEffectName additionalEffect;
	public ElementType elementType;
	public BattleEffect.BasicParam effectParam;

	public CalculatedDamageData defaultDamageData;
	public LayerMask damagableLayer;

	public float radius;
	Collider[] colliderInRange;

	[Header("Special Effects")]
	public bool appliesForce;
	public bool appliesExplosionForce;
	public bool knocksZombieDown;
	public float knockdownDuration;

	[Header("Screen Shake")]
	public bool appliesShake;
	public float shakeDuration;

	public bool debugShowGizmos = true;
	public float forceStrength = 5000;
    public float upwardsExplosionForceMultiplier = 2;

	int bonusDamage;
	float bonusDuration;
	int defaultDamage;


	// Use this for initialization
	void Start () {
		defaultDamageData.source = gameObject;
		// OverlapSphereNonAlloc fills at most these 50 slots; any further colliders in range are
		// left out.
		colliderInRange = new Collider[50];
		if(fx_ready!=null&&!fx_ready.isPlaying)
			fx_ready.Play();


		// Research bonuses apply only to the prop_crate_explosive type; other types keep
		// bonusDamage 0 and their configured effect.
		if(myResearchType == researchType.prop_crate_explosive)
		{
			bonusDamage = Singleton<ResearchPool>.Instance.getInteger(researchType.prop_crate_explosive, upgradeType.crate_explosive_damage);
			bonusDuration = Singleton<ResearchPool>.Instance.getFloat(researchType.prop_crate_explosive, upgradeType.crate_explosive_fire);
            // Any fire duration above 0 switches the extra effect to burn, and the duration is
            // written even when it is 0.
            if (bonusDuration > 0)
            {
                additionalEffect = BattleEffectName.burn;
            }
			effectParam.duration = bonusDuration;
		}

		// For example, a base damage of 30 plus a bonus of 10 stores 40, which is the amount
		// zombies are hit with.
		defaultDamageData.damage += bonusDamage;
		defaultDamage = defaultDamageData.damage;


	}

	public void detonate()
	{
		ExecuteEvents.Execute<IOnAppyDamage>(gameObject, null, (x,y) => x.OnApplyDamage(CalculatedDamageData.Max, false));
	}

    //-----------SERVE AS Trigger Method----------------
    void IDeath.OnDeath(int deadWay = 0, bool random = true)
    {
        if (fx_effect != null)
        {
            fx_effect.gameObject.SetActive(true);
            // Unparenting keeps the effect in the scene on its own, apart from the prop's
            // hierarchy.
            fx_effect.gameObject.transform.SetParent(null);
        }

        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find(rdata => rdata.rType == researchType.prop_crate_explosive).increaseAmount(1, Singleton<ResearchPool>.Instance.getConditionUpgradeArray(researchType.prop_crate_explosive));

        // Runs on the BattleController, so the coroutine belongs to that object; the position is
        // captured at the moment of death.
        SingleInstance<BattleController>.Instance.StartCoroutine(explode(this, transform.position));

		if(appliesShake)
			SingleInstance<PinballUtility>.Instance.CameraShake(shakeDuration, 0.5f, 30, 0);


    }

    void IDeath.OnDisappear()
    {

    }
    //-----------End of Trigger Method
    IEnumerator explode(ExplosivePropLogic epl, Vector3 position){

        int numColliders = Physics.OverlapSphereNonAlloc(position, radius, colliderInRange, damagableLayer);

        // The loop yields once per collider, so with 10 colliders the blast is spread over 10
        // frames.
        for (int i = 0; i < numColliders; i++)
        {
            Collider col = colliderInRange[i];

            Rigidbody tempRigidBody = null;
            if (col != null)
            {

                tempRigidBody = col.GetComponent<Rigidbody>();

                // A plain push happens only when explosion force is off, so the two force modes
                // never stack; objects with ZombiePropLogic get no force from either mode.
                if (epl.appliesForce && (!epl.appliesExplosionForce))
                {
                    Vector3 forceDirection = col.transform.position - position;
                    forceDirection.Normalize();

                    if (tempRigidBody != null &&col.GetComponent<ZombiePropLogic>()==null)
                    {

                        applyForce(tempRigidBody, forceDirection);
                    }
                }

                if (epl.appliesExplosionForce && tempRigidBody!=null&&col.GetComponent<ZombiePropLogic>()==null)
				{
					
					applyExplosionForce(tempRigidBody, epl, position);
				}


				// FallDown knockdown is used only without explosion force; with it,
				// applyExplosionForce calls BlowIntoAir instead.
				if(epl.knocksZombieDown && (!epl.appliesExplosionForce)){
					ExecuteEvents.Execute<IFaintable>(col.gameObject, null, (x,y) => x.FallDown(epl.knockdownDuration));
				}
					

				// An extra effect is added only to objects that handle IEffectable and only when
				// an effect is configured.
				if(ExecuteEvents.CanHandleEvent<IEffectable>(col.gameObject)&&epl.additionalEffect != BattleEffectName.None)
				{
					BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(epl.additionalEffect);
					effect.param = epl.effectParam;
					if(effect!=null)
						ExecuteEvents.Execute<IEffectable>(col.gameObject, null, (x,y) => x.Add(effect));
				}
				if(ExecuteEvents.CanHandleEvent<IGroundSurface>(col.gameObject)){
					ExecuteEvents.Execute<IGroundSurface>(col.gameObject, null, (x,y) => x.OnAffectedByExplosion(GetElement()));

				}

                // Zombies get defaultDamage run through PropCalculate with the element and the
                // defender, which is null if there is no attribute container; props and enemies
                // get defaultDamageData unchanged.
                if (col.gameObject.CompareTag(GlobalSettings.tag_zombie))
                {

					Character defender = null;
					IAttributeContainerReference<Character> cont = col.GetComponent<IAttributeContainerReference<Character>>();
					if(cont!=null)
					{
						defender = cont.GetClassInstance();
					}
						
                    ExecuteEvents.Execute<IOnAppyDamage>(col.gameObject, null, (x,y) => x.OnApplyDamage(DamageCalculator.PropCalculate(elementType, defaultDamage, defender, defaultDamageData.source)));
                }
                else if (col.gameObject.CompareTag(GlobalSettings.tag_prop) || col.gameObject.CompareTag(GlobalSettings.tag_enemy))
                {
                    ExecuteEvents.Execute<IOnAppyDamage>(col.gameObject, null, (x,y) => x.OnApplyDamage(defaultDamageData));
                }


            }

            yield return null;

        }
			

    }

    public void applyForce(Rigidbody rb, Vector3 force)
    {

        // The impulse is the unit direction times forceStrength; with 5000, that is an impulse of
        // 5000 along the line from the blast.
        rb.AddForce(force * forceStrength, ForceMode.Impulse);

    }


	public void applyExplosionForce(Rigidbody rb, ExplosivePropLogic epl, Vector3 position){
		ExecuteEvents.Execute<IFaintable>(rb.gameObject, null, (x,y) => x.BlowIntoAir(epl.knockdownDuration,true));

		// The explosion force uses this prop's strength, radius and upward modifier from the blast
		// position.
		rb.AddExplosionForce (epl.forceStrength,position,epl.radius,epl.upwardsExplosionForceMultiplier, ForceMode.Impulse);

	}

	public ElementType GetElement ()
	{
		return elementType;
	}

	public void SetElement (ElementType element)
	{
		elementType = element;
	}

	void OnDrawGizmos()
	{
		if (debugShowGizmos)
		{
			// The radius gizmo is drawn only in edit mode.
			if (Application.isPlaying == false)
			{
				Gizmos.color = new Color(1, 0, 0, 0.25f);
				Gizmos.DrawSphere(transform.position, radius);

				Gizmos.color = Color.red;
				Gizmos.DrawWireSphere(transform.position, radius);
			}
		}

    }
}
