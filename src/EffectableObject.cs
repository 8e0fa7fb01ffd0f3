/*
 * Runs the battle effects attached to a game object and shows color tints on it. Add screens each
 * incoming effect through activity, invulnerability, immunity and its relation to listed effects,
 * then scales its duration, reports it and starts it; Update ticks active effects and KillAll ends
 * them. Color mods are sorted by priority, merged into one mod and written onto per-renderer
 * material copies made in Awake, with the shared originals kept for restoring. OnDisable ends
 * effects, clears tints and restores immunity before a later enable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class EffectableObject : MonoBehaviour, IEffectable,IEffectImmune,IChangeColorMod,IActive,IDeath,IBallHit {
	//battle effect
	public static event Action<EffectableObject,BattleEffect> OnBattleEffectAdded;
	public float effectDurationFadeMultiplier = 0.7f;
	public float effectDurationFadeInterval = 30;
	float effectDurationMultiplier = 1;
	/// <summary>
	/// Bit flags of genres this object refuses; an effect is blocked when its genre shares any bit
	/// with these.
	/// </summary>
	[HideInInspector]
	public BattleEffectGenre immunedBattleEffect;
	public List<ElementType> immunedElementType;
	public bool IgnoreToHeroEffect { get; set;}
	public bool IgnoreToZombieEffect{ get; set;}
	/// <summary>
	/// Effects currently attached. Die or Update on an effect may take it out of this list
	/// mid-loop, so the loops below recheck the slot afterwards.
	/// </summary>
	protected List<BattleEffect> list = new List<BattleEffect>(); 

	//color mod
	public Renderer[] tintRenderers;//usually body / head
	protected Material[] originalMats;
	protected Material[] tintMats;
	/// <summary>
	/// Kept ascending by priority, so when mods are merged the later, higher-priority entry wins
	/// each channel.
	/// </summary>
	public List<EffectableObjectColorMod> colorModList = new List<EffectableObjectColorMod>();
	/// <summary>
	/// The merged result that gets written to the material copies; reset to neutral values before
	/// every rebuild.
	/// </summary>
	EffectableObjectColorMod tempColorMod;
	int colorID;
	int additiveColorID;
	int rimColorID;
	int rimPowerID;
	int grayScaleID;

	//invulnerable
	IInvulnerable invulnerable;
	//immunedBattleEffect 
	BattleEffectGenre initImmunedBattleEffects;
	InfoQueue infoQueue;
	Coroutine durationFadeCoroutine;
	IAttributeContainerReference<Character> characterRef;

	void Awake(){
		//color mod
		if (tintRenderers != null) {
			// With a null array PushColorChange, RemoveColorChange and ResetColorChange return
			// early; an empty one means every child renderer.
			if (tintRenderers.Length == 0)
				tintRenderers = GetComponentsInChildren<Renderer> ();
			int len = tintRenderers.Length;
			tintMats = new Material[len];
			originalMats = new Material[len];
			for (int i = 0; i < len; i++) {
				if (tintRenderers[i] != null) {
					InstantiateBackupMaterial(i);
				}
				ElementRenderer elementRenderer = tintRenderers[i] != null ? tintRenderers[i].GetComponent<ElementRenderer>() : null;
				if(elementRenderer != null){
					elementRenderer.delegateOnRendererElementChanged = OnElementRendererChanged;
				}
			}
			colorID = Shader.PropertyToID ("_Color");
			additiveColorID = Shader.PropertyToID ("_AdditiveColor");
			rimColorID = Shader.PropertyToID ("_RimColor");
			rimPowerID = Shader.PropertyToID ("_RimPower");
			grayScaleID = Shader.PropertyToID ("_GrayScale");
		}

		invulnerable = GetComponent<IInvulnerable> ();
		initImmunedBattleEffects = immunedBattleEffect;
		infoQueue = GetComponent<InfoQueue> ();
		characterRef = GetComponent<IAttributeContainerReference<Character>> ();
	}
		
	void OnEnable(){
		effectDurationMultiplier = 1;
	}

	void OnDestroy(){
		// The tint copies were made with new Material and belong to this object, so they are
		// destroyed with it.
		if (tintMats == null)
			return;
		for (int i = 0; i < tintMats.Length; i++) {
			if (tintMats [i] != null)
				Destroy (tintMats [i]);
		}
	}

	void OnElementRendererChanged (ElementRenderer elementRenderer,ElementType element) {
		// After the element changes, backups and copies are rebuilt from the renderer's current
		// shared material, then the copies' properties are set back to that backup.
		InitBackupMaterial ();
		ResetTempColorMod ();
	}

	void InstantiateBackupMaterial(int id){
		if (id < tintRenderers.Length) {
			Material sharedMaterial = tintRenderers [id].sharedMaterial;
			originalMats [id] = sharedMaterial;
			Material newMaterial = new Material (sharedMaterial);
			// The previous copy is destroyed unless it is the shared asset itself, so rebuilding
			// never destroys the original and never leaves old copies alive.
			if (tintMats [id] != null && tintMats [id] != sharedMaterial)
				Destroy (tintMats [id]);
			tintMats [id] = newMaterial;
		}
	}

	void OnDisable(){
		IgnoreToHeroEffect = false;
		IgnoreToZombieEffect = false;
		// Stopping coroutines also ends the duration fade loop before effects are killed and tints
		// removed.
		StopAllCoroutines ();
		KillAll ();
		ResetColorChange ();
		immunedBattleEffect = initImmunedBattleEffects;
		ImmuneToAllEffects = false;
		effectDurationMultiplier = 1;
	}
	public List<BattleEffect> List{get{return list;}}
	/// <summary>
	/// With the defaults the multiplier goes 1, 0.7, 0.49, 0.343 and then stays at 0.3, one step
	/// every 30 seconds while the object is active.
	/// </summary>
	IEnumerator EffectDurationFadeCoroutine(){
		while (IsActivated) {
			yield return new WaitForSeconds (effectDurationFadeInterval);
			effectDurationMultiplier *= effectDurationFadeMultiplier;
			effectDurationMultiplier = Mathf.Max (0.3f, effectDurationMultiplier);
		}
	}

	public void InitBackupMaterial(){
		for (int i = 0; i < tintRenderers.Length; i++) {
			if (tintRenderers[i] != null) {
				InstantiateBackupMaterial(i);
			}
		}
	}

	bool isActive;
	public void SetActive(bool active){

		isActive = active;
		if (active == false) {
			// Deactivating an object outside the enemy layer ends only the effects a Zombie sent,
			// keeping the rest.
			if(!CustomMethods.HasLayer(gameObject, GlobalSettings.enemyLayer))
				KillAll (be => be.Sender is Zombie);
		}
	}
	public bool IsActivated {
		get { return isActive; }
	}
		
	#region color mod
	/// <summary>
	/// Walks the sorted list forward so each later mod overwrites a flagged channel; rim is taken
	/// whole and gray scale turns on if any mod asks. Example: priority 1 sets main red, priority 5
	/// sets main blue, result blue.
	/// </summary>
	void ApplyColorMod(){
		if (tintRenderers == null)
			return;
		ResetTempColorMod ();
		for (int i = 0; i < colorModList.Count; i++) {
			if (colorModList [i].changeMain) {
				tempColorMod.changeMain = true;
				tempColorMod.main = colorModList [i].main;
			}
			if (colorModList [i].changeAdditive) {
				tempColorMod.changeAdditive = true;
				tempColorMod.additive = colorModList [i].additive;
			}
			if (colorModList [i].rim.changeRim) {
				tempColorMod.rim = colorModList [i].rim;
			}
			if (colorModList [i].grayScale) {
				tempColorMod.grayScale = true;
			}
		}
		ApplyTempColorMod ();
	}
	public void PushColorChange(EffectableObjectColorMod colorMod){
		//Note: colorMod.name not  used as reqrence name, but is used as reference id to remove this colorMod, use Class name instead
		if (tintRenderers == null)
			return;

        // A mod whose name already exists replaces that entry in place without re-sorting, keeping
        // its old slot; only new names are appended and sorted.
        bool needToAdd = true;
		for (int i = 0; i < colorModList.Count; i++) {
			if (colorModList [i].name == colorMod.name) {
				needToAdd = false;
				colorModList [i] = colorMod;
				break;
			}
		}
		if (needToAdd) {
			colorModList.Add (colorMod);
			colorModList.Sort (SortColorModeMethod);
		}
		ApplyColorMod ();
	}
	int SortColorModeMethod(EffectableObjectColorMod a,EffectableObjectColorMod b){
		if (a.priority < b.priority)
			return -1;
		else if (a.priority == b.priority)
			return 0;
		else
			return 1;
	}
	public void RemoveColorChange(string name){//!!! name not id
		if (tintRenderers == null) {
			return;
		}
        int id = colorModList.FindIndex (mod => mod.name == name);
		if (id > -1) {
			// Removing the only mod is a full reset to the original materials.
			if (colorModList.Count == 1) {
                ResetColorChange ();
			} else {
				ResetToOriginalMaterial ();
				ResetTempColorMod ();
				// The other mods are merged from the highest priority down, each channel taken
				// from the first mod that sets it, matching ApplyColorMod's result without the
				// removed entry.
				for (int i = colorModList.Count - 1; i >= 0; i--) {
					if (i == id)
						continue;
					if (!tempColorMod.changeMain) {
						if (colorModList [i].changeMain) {
							tempColorMod.changeMain = true;
							tempColorMod.main = colorModList [i].main;
						}
					}
					if (!tempColorMod.changeAdditive) {
						if (colorModList [i].changeAdditive) {
							tempColorMod.changeAdditive = true;
							tempColorMod.additive = colorModList [i].additive;
						}
					}
					if (!tempColorMod.rim.changeRim) {
						if (colorModList [i].rim.changeRim) {
							tempColorMod.rim = colorModList [i].rim;
						}
					}
					if (!tempColorMod.grayScale) {
						if (colorModList [i].grayScale) {
							tempColorMod.grayScale = true;
						}
					}
				}
				ApplyTempColorMod ();
                colorModList.RemoveAt (id);
			}
		}
	}
	public void ResetColorChange(){
		if (tintRenderers == null)
			return;
        // Renderers end up on the original shared materials, with the copies reset to match them.
        colorModList.Clear ();
		ResetToOriginalMaterial ();
		ResetTempColorMod ();
    }
	void ApplyTempColorMod(){
        // Only flagged channels are written; the rest keep the values ResetTempColorMod copied
        // from the originals, and gray scale is cleared only by that reset.
        for (int i = 0; i < tintRenderers.Length; i++) {
			if (tintRenderers [i] != null) {
				if (tempColorMod.changeMain) {
					tintMats [i].color = tempColorMod.main;
                }
				if (tempColorMod.changeAdditive) {
					tintMats [i].SetColor (additiveColorID, tempColorMod.additive);
                }
				if (tempColorMod.rim.changeRim) {
					tintMats [i].SetColor (rimColorID, tempColorMod.rim.rimColor);
					tintMats [i].SetFloat (rimPowerID, tempColorMod.rim.rimPower);
                }
				if (tempColorMod.grayScale) {
					tintMats [i].SetInt (grayScaleID, 1);
                }
				tintRenderers [i].material = tintMats [i];
			}
		}
	}
	void ResetTempColorMod(){
        tempColorMod.changeMain = false;
		tempColorMod.changeAdditive = false;
		tempColorMod.rim.changeRim = false;
		tempColorMod.main = Color.white;
		tempColorMod.additive = Color.black;
		tempColorMod.grayScale = false;
		// Each copy is set back from its backup only for properties both materials have, so
		// shaders lacking a property are skipped.
		for (int i = 0; i < tintMats.Length; i++) {
			if (i < originalMats.Length && tintMats [i] != null) {
				if (tintMats [i].HasProperty (colorID) && originalMats[i].HasProperty(colorID)) {
					tintMats [i].color = originalMats [i].color;
				}
				if (tintMats [i].HasProperty (additiveColorID) && originalMats[i].HasProperty(additiveColorID)) {
					tintMats [i].SetColor (additiveColorID, originalMats [i].GetColor (additiveColorID));
				}
				if (tintMats [i].HasProperty (rimColorID) && originalMats[i].HasProperty(rimColorID)) {
					tintMats [i].SetColor (rimColorID, originalMats [i].GetColor (rimColorID));
				}
                if (tintMats[i].HasProperty(rimPowerID) && originalMats[i].HasProperty(rimPowerID)) {
                    tintMats[i].SetFloat(rimPowerID, originalMats[i].GetFloat(rimPowerID));
                }
				if (tintMats [i].HasProperty (grayScaleID) && originalMats[i].HasProperty(grayScaleID)) {
					tintMats [i].SetInt (grayScaleID, 0);
				}
			}
		}
	}

	void ResetToOriginalMaterial(){
		for (int i = 0; i < tintRenderers.Length; i++) {
			if (tintRenderers [i] != null) {
				tintRenderers [i].material = originalMats [i];
			}
		}
	}
	#endregion

	#region immuned effects
	bool CanAddEffectGenere(BattleEffectGenre genre){
		// Zero overlap between the genre flags and the immunity flags means the genre is allowed.
		var temp = genre & immunedBattleEffect;
		return temp == BattleEffectGenre.none;
	}
	public bool ImmuneToAllEffects { get; set;}
	public bool IsImmuneToEffect (BattleEffectGenre genre){
		return ((((int)immunedBattleEffect) & ((int)genre)) > 0 || ImmuneToAllEffects);

	}

	public void AddImmunedEffectGenere(BattleEffectGenre genre){
		immunedBattleEffect |= genre;
	}
	public void RemoveImmunedEffectGenere(BattleEffectGenre genre){
		// Clears only the given bits, leaving any other immunities in place.
		immunedBattleEffect = (BattleEffectGenre)((int)immunedBattleEffect & ~(int)genre);
	}
	#endregion

	public bool ContainsEffect(BattleEffectName name){
		for (int i = 0; i < list.Count; i++) {
			if (list [i].EffectName == name)
				return true;
		}
		return false;
	}
	public bool ContainsEffectOfElementType(ElementType element){
		for (int i = 0; i < list.Count; i++) {
			if (list [i].Element == element)
				return true;
		}
		return false;
	}
	public int GetIndexOfEffect(BattleEffectName name){
		for (int i = 0; i < list.Count; i++) {
			if (list [i].EffectName == name)
				return i;
		}
		return -1;
	}
	public BattleEffect GetEffect(BattleEffectName name){
		for (int i = 0; i < list.Count; i++) {
			if (list [i].EffectName == name)
				return list [i];
		}
		return null;
	}
		

	bool CanAddEffect(BattleEffect effect){
		// Inactive targets, immune genres and any listed effect with a strong relation refuse the
		// effect.
		if (isActive == false)
			return false;
		if (CanAddEffectGenere (effect.EffectGenre) == false) {
			return false;
		}
		if (list.Count == 0) {
			return true;
		}
		for (int i = 0; i < list.Count; i++) {
			Relation relation = BattleEffectRelation.GetBattleEffectRelation (list [i].EffectGenre, effect.EffectGenre);
			if (relation == Relation.strong) {
				return false;
			}
		}
		return true;
	}

	public void Add(BattleEffect effect,bool ignoreExistingEffect = false){
		if (effect == null)
			return;
		// Rejected effects are told to Die rather than just dropped; an inactive target blocks
		// only effects that require activation.
		if ((isActive == false && effect.requireActivatedTarget == true)
		    || (invulnerable != null && invulnerable.Invulnerable == true) 
		    || (immunedElementType.Count>0 && immunedElementType.Contains(effect.Element))
		    || ImmuneToAllEffects) {
			effect.Die ();
			return;
		}
		bool needToAdd = true;
		if (effect.Sender == null) {
			// Effects with no sender are credited to the current player's hero, so the hero-ignore
			// check below applies to them.
			effect.Sender = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero;
		}
		if (IgnoreToHeroEffect == true && effect.Sender is Hero) {
			needToAdd = false;
		} else if (IgnoreToZombieEffect == true && effect.Sender is Zombie) {
			needToAdd = false;
		} else if (CanAddEffectGenere(effect.EffectGenre) == false) {
			needToAdd = false;
		} else if (ignoreExistingEffect == false) {

			// Compared with each listed effect in turn: same name stacks or is dropped, a strong
			// relation drops the newcomer, a weak one kills the existing effect and keeps
			// scanning, none lets both coexist.
			for (int i = 0; i < list.Count; i++) {
				BattleEffect existingEffect = list [i];
				Relation relation = BattleEffectRelation.GetBattleEffectRelation (
					                    existingEffect.EffectGenre,
					                    effect.EffectGenre);
				if (existingEffect.EffectName == effect.EffectName) {
					if (existingEffect.IsStackable) {
						if (effect is BattleEffectChill) {
							// A stacking chill that can upgrade to freeze passes that ability to
							// the chill already present.
							if (((BattleEffectChill)effect).canUpgradeToFreeze) {
								if (existingEffect is BattleEffectChill) {
									((BattleEffectChill)existingEffect).canUpgradeToFreeze = true;
								}
							}
						}
						existingEffect.AddStack (1);
						effect.Die ();
					}
					needToAdd = false;
					break;
				} else if (relation == Relation.strong) {
					effect.Die ();
					needToAdd = false;
					break;
				} else if (relation == Relation.weak) {
					existingEffect.Die ();
					// If Die took the effect out of the list, the index steps back so the effect
					// that slid into slot i is not skipped.
					if (i >= list.Count || list [i] != existingEffect)
						i--;
				} else if (relation == Relation.none) {
				}

			}

		}
		if (needToAdd) {
			list.Add (effect);
			if (effect.durationFade) {
				// Example: duration 10 with multiplier 0.49 becomes 4.9; duration 2 with 0.3 gives
				// 0.6, raised to the floor of 1.
				effect.param.duration = Mathf.Max (1,effect.param.duration*effectDurationMultiplier);
			}


            if (characterRef != null) {
                // A positive resistance to the effect's element shortens it by a factor no lower
                // than 0.3; any exception here is swallowed and leaves the duration as it was.
                try//if is summoner(exist even without character while dying
                {
                    var damagable = characterRef.GetClassInstance();
                    CharacterAttributeName attributeName;
                    if (ElementRelation.GetElementResistanceAttributeOfElement(effect.Element, out attributeName))
                    {
                        var resisValue = damagable.GetAttribute((int)attributeName).CurrentValue;

                        if (resisValue > 0)
                        {
                            var multiplier = Mathf.Max(0.3f, DamageCalculator.DamageMultiplierElementResistance(resisValue));

                            effect.param.duration *= multiplier;
                        }
                    }
                }
                catch
                {

                }
            }

			// Quests get one apply event and the current number of listed effects.
			Singleton<QuestPool>.Instance.advanceBattleEffectQuest (1, effect.EffectName, BattleEffectQuest.countType.apply);
			Singleton<QuestPool>.Instance.advanceBattleEffectQuest (list.Count,effect.EffectName,BattleEffectQuest.countType.count);

			if (OnBattleEffectAdded != null) {
				OnBattleEffectAdded (this, effect);
			}
			// The effect starts only after it is listed and listeners are told.
			effect.Start (gameObject);
		} else {
			effect.Die ();
		}
	}

	public void Remove(BattleEffect effect){
		list.Remove (effect);
	}
	public void Remove(BattleEffectName effect){
		// Only the first effect with that name is ended; the list is not changed here directly.
		BattleEffect be = list.Find (eff => eff.EffectName == effect);
		if (be != null) {
			be.Die ();
		}
	}

	void SwitchEffect(ref List<BattleEffect> list,int a,int b,ref BattleEffect _temp){
		_temp = list [a];
		list [a] = list [b];
		list [b] = _temp;
	}
	void Update(){
		for(int i = 0;i < list.Count;i++){
			BattleEffect be = list [i];
			// Inactive effects stay listed but are not ticked; the index steps back when an update
			// removed the current effect.
			if (be.IsActivated) {
				be.Update ();
				if (i >= list.Count || list [i] != be)
					i--;
			}
		}
	}


	public void KillAll(){
		// Walks backwards so entries removed by Die don't shift unvisited ones, then clears
		// whatever remains.
		for(int i = list.Count -1 ; i >= 0;i--){
			list [i].Die ();
		}
		list.Clear ();
	}


	public void KillAll(Predicate<BattleEffect> match){
		for (int i = list.Count -1 ; i >= 0; i --) {
			if (match.Invoke (list [i])) {
				list [i].Die ();
			}
		}
	}


	#region IDeath implementation
	public void OnDeath (int deadWay = 0, bool random = true)
	{
		// Death ends only effects flagged dieOnTargetDeath; the rest keep running.
		KillAll (be => be.dieOnTargetDeath == true);
	}
	#endregion
	#region IDisappear implementation
	public void OnDisappear ()
	{
		
	}
	#endregion


	#region IBallHit implementation
	public void OnBallHit (Collider ball, Vector3 position)
	{
		for (int i = 0; i < list.Count; i++) {
			list[i].OnBallHit (ball, position);
		}
	}
	#endregion
}
