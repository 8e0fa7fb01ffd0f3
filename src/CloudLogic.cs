/*
 * A lingering area cloud. While it is enabled, a coroutine runs every 1/applyRate seconds and may
 * damage each tracked object inside the trigger, adding the cloud's additional battle effect.
 * Update counts lifetime down, grows the projected decal after enable and shrinks the cloud at the
 * end. Pinball hits become elemental stimuli handled by subclass overrides; damageable objects are
 * tracked until they exit or die. The class also implements IEffectable, so battle effects aimed
 * at the cloud become elemental stimuli. On expiry it notifies the parent CloudHandlerLogic and
 * deactivates itself.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class CloudLogic : MonoBehaviour, IEffectable
{
	private bool isActive;
	public	float	lifetime;
	[HideInInspector]
	public	float	startLifetime;
	[HeaderAttribute("Mechanics")]
	public	float	stimulusReceiveDelay = 1.0f;
	[Range(0,1)]
	public	float	applyChance;
	public	float	applyRate;
	[HideInInspector]
	public 	float 	deathTime = 3.0f;
 	/// <summary>
 	/// Objects inside the trigger on damagableLayer. Other clouds can be in this list and are then
 	/// targeted like any other object.
 	/// </summary>
 	public	List<GameObject>	objectsInCloud = new List<GameObject>();
	/// <summary>
	/// Holds objects that died from this cloud's damage during one tick. They are removed from
	/// objectsInCloud only after the loop, because removing them inside the foreach would break the
	/// enumeration.
	/// </summary>
	private List<GameObject>	deadObjects = new List<GameObject>();
	
	[HeaderAttribute("Effect and Damage")]
	protected	BattleEffectName	additionalEffect;
	public  	BattleEffect.BasicParam effectParam;
	public		CalculatedDamageData	defaultDamageData;
	public 		LayerMask				damagableLayer;
	
	/// <summary>
	/// Seconds over which the projector far clip grows from 0 to its full value after enable.
	/// </summary>
	private float createTime = 15f;


	/// <summary>
	/// Set on enable; stimuli are ignored until stimulusReceiveDelay seconds have passed since
	/// then.
	/// </summary>
	private float stimulusTime;

	[HideInInspector]
	public float slowPercentage;


	private Projector myProjector;
	private float projectorFarClip;
 
	public void OnEnable()
	{

		applyRate = applyRate;
		startLifetime = lifetime;
		
		// Interval example: applyRate 2 gives a tick every 0.5 s. The loop ends once OnDisable
		// clears isActive.
		StartCoroutine(tick(1 / applyRate)); 

		myProjector = GetComponentInChildren<Projector>();
		// The authored far clip is saved and then zeroed, so the decal starts invisible and Update
		// can scale it up.
		projectorFarClip = myProjector.farClipPlane;
		myProjector.farClipPlane = 0;

		stimulusTime = Time.time;
	}

	bool canReceiveStimulus{
		get {
			// A zero timestamp, from an enable at game start, always allows stimuli.
			if(stimulusTime == 0)
				return true;
			else
				return Time.time - stimulusTime >= stimulusReceiveDelay;
		}
	}
 
	public void OnDisable()
	{
		isActive = false;
	}

	public void resetLifetime()
	{
		// OnEnable copies lifetime into startLifetime. Calling this before re-enabling an expired
		// cloud restores its full duration; without it, the cloud starts with a non-positive
		// lifetime and expires on its first Update.
		lifetime = startLifetime;
	}

	public void Update()
	{
		 if(lifetime > 0)
		{
			lifetime -= Time.deltaTime;


			// Growth example: startLifetime 20 with 3 s elapsed gives a far clip of full × 3/15,
			// which is 20% of full.
			if(lifetime >= startLifetime - createTime)
				myProjector.farClipPlane = projectorFarClip * (startLifetime - lifetime) / createTime;

			// Fade example: deathTime 3 and lifetime 1.5 halve both the scale and the far clip.
			// This runs after the growth step, so it wins when both apply.
			if(lifetime <= deathTime)
			{
				transform.localScale = Vector3.one * lifetime/deathTime;
				myProjector.farClipPlane = projectorFarClip * lifetime / deathTime;
			}
		}else{
			// The handler is told before deactivation. Deactivating also runs OnDisable, which
			// ends the tick loop.
			GetComponentInParent<CloudHandlerLogic>().currentCloudLifetimeExpired();
			gameObject.SetActive(false);
		}
	}

	void OnTriggerEnter(Collider col)
	{
		// Pinball objects are never tracked as targets; they only cause an element stimulus,
		// subject to the receive delay.
		if(col.GetComponent<PinballPhysicalLogic>())
		{
			IElemental icol = col.GetComponent<IElemental>();
			
			if(icol != null && canReceiveStimulus)
			{
				OnReceiveElementalStimulus(icol.GetElement());
			}
			return;
		}

		if(CustomMethods.HasLayer(col.gameObject, (int)damagableLayer))
		{
			objectsInCloud.Add(col.gameObject);
			return;
		}
	}

	private IEnumerator tick(float interval)
	{
		isActive = true;
		
		WaitForSeconds waitForInterval = new WaitForSeconds(interval);

		while (isActive)
		{
			objectsInCloud.RemoveAll(item => item == null); //Remove any vaules that are null to avoid the problem of fast moving null

			deadObjects.Clear();

			// A tracked cloud is skipped if it has the same additional effect or is already
			// fading. Otherwise it receives this cloud's effect, which its own Add turns into an
			// elemental stimulus.
			foreach(GameObject go in objectsInCloud)
			{
				// Each object rolls independently every tick; applyChance 0.25 hits it in about
				// one tick in four.
				if(go != null && Random.Range(0f, 1f) < applyChance)
				{
					//Check if any other active clouds are within AOE 
					if(go.GetComponent<CloudLogic>() != null)
					{
						//this second gameobject is a cloud

						//check if additional effects are the same
						if(go.GetComponent<CloudLogic>().additionalEffect == additionalEffect)
							continue;


						//check if the second gameobject is reaching its lifetime end
						if(go.GetComponent<CloudLogic>().lifetime < go.GetComponent<CloudLogic>().deathTime)
							continue;

						//From here on, the second gameobject is either a poison or static cloud that isnt reaching its lifetime end
						applyDamageAndEffects(go);
						continue;
					}


					applyDamageAndEffects(go);
				}
					
			}

			foreach (GameObject go in deadObjects)
			{
				objectsInCloud.Remove(go);
			}
			
			yield return waitForInterval;
		}
	}
	
	private void applyDamageAndEffects(GameObject obj)
	{
		// Effects are sent only to IEffectable handlers; the damage below is sent regardless.
		if(ExecuteEvents.CanHandleEvent<IEffectable>(obj.gameObject))
		{
			if(additionalEffect != BattleEffectName.none)
			{
				BattleEffect beobj = BattleEffectPool.Instance.Get(additionalEffect,effectParam, GlobalGameController.Instance.CurrentPlayer.CurrentHero);

				if (beobj != null)
				{
					beobj.param = effectParam;
					// slowPercentage is a percent: 30 becomes a 1 s chill with initDegree 0.3,
					// added before the main effect.
					if(slowPercentage > 0)
					{
						BattleEffect slow = BattleEffectPool.Instance.Get(BattleEffectName.chill, effectParam, GlobalGameController.Instance.CurrentPlayer.CurrentHero);
						slow.param.duration = 1;
						slow.param.initDegree = slowPercentage/100f;
				 		ExecuteEvents.Execute<IEffectable>(obj.gameObject, null, (x,y)=>x.Add(slow));
					}

			 		ExecuteEvents.Execute<IEffectable>(obj.gameObject, null, (x,y)=>x.Add(beobj));
				}
			}
		}
		
		
            ExecuteEvents.Execute<IOnAppyDamage>(obj, null, (x, y) => x.OnApplyDamage(defaultDamageData, true));

		// Dead targets are collected here and dropped from tracking after the tick's loop.
		if(ExecuteEvents.CanHandleEvent<IHealth>(obj) && obj.GetComponent<IHealth>().IsDead)
			deadObjects.Add(obj);
		
				
	}

	/// <summary>
	/// Objects that were never tracked are simply not found by Remove.
	/// </summary>
	private void OnTriggerExit(Collider col)
	{
		objectsInCloud.Remove(col.gameObject);
	}


	/// <summary>
	/// Subclasses decide what each element does to the cloud; the base ignores stimuli.
	/// </summary>
	public virtual void OnReceiveElementalStimulus(ElementType elementType)
	{

	}
	
	public virtual void OnReceiveBattleEffectStimulus(BattleEffectName effName)
	{

	}

	//for Hidden effectable 
	//It will be unused
    public List<BattleEffect> List {get{ return null; } }

    public bool ImmuneToAllEffects {get;set;}

    /// <summary>
    /// The IEffectable members from here to Add are inert stubs; only Add has behaviour.
    /// </summary>
    public 	void AddImmunedEffectGenere(BattleEffectGenre genre)
    {

    }

    public 	void RemoveImmunedEffectGenere(BattleEffectGenre genre)
    {

    }

    public 	bool ContainsEffect(BattleEffectName name)
    {
        return false;
    }

    public 	bool ContainsEffectOfElementType(ElementType element)
    {
        return false;
    }

    public 	int GetIndexOfEffect(BattleEffectName name)
    {
        return 0;
    }

	public 	BattleEffect GetEffect(BattleEffectName name)
	{
		return null;
	}


    public 	void Remove(BattleEffect effect)
    {

    }

    public 	void KillAll()
    {

    }

    public 	void KillAll(System.Predicate<BattleEffect> match)
    {

    }
	
	/// <summary>
	/// Maps an incoming battle effect to the element behind it. Oil and unlisted effects do
	/// nothing, and ignoreExistingEffect is not read.
	/// </summary>
	public void Add(BattleEffect effect, bool ignoreExistingEffect=false)
	{
		if(!canReceiveStimulus)
			return;

		switch(effect.EffectName)
		{
			case BattleEffectName.burn: OnReceiveElementalStimulus(ElementType.Fire); break;
			case BattleEffectName.chill: OnReceiveElementalStimulus(ElementType.Water); break;
			case BattleEffectName.shock: OnReceiveElementalStimulus(ElementType.Electricity); break;
			case BattleEffectName.frozen: OnReceiveElementalStimulus(ElementType.Water); break;
			case BattleEffectName.oil: break;
			case BattleEffectName.poisoned: OnReceiveElementalStimulus(ElementType.Nature); break;
		}
	}
}
