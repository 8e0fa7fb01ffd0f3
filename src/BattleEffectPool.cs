/*
 * Keeps one list of reusable BattleEffect instances for each effect name, in a singleton. Get
 * returns the first instance whose IsActivated is false, or creates one with
 * BattleEffect.GetEffect and adds it to the list. Add only calls Die on the instance.
 * AddPooledList fills a list ahead of time, and KillAll and Clear end the pooled effects and
 * release their static references. Awake creates the dictionary, so it must run before any other
 * call.
 */
using System.Collections.Generic;
using UnityEngine;


public class BattleEffectPool : Singleton<BattleEffectPool> {

    Dictionary<BattleEffectName, List<BattleEffect>> dictionary;

    protected BattleEffectPool() { }

    void Awake() {
        dictionary = new Dictionary<BattleEffectName, List<BattleEffect>>();
    }

    /// <summary>
    /// Returns at once if the list already holds at least _amount entries; otherwise it adds
    /// _amount more. For example, an existing 10 with _amount 30 becomes 40. Names for which
    /// GetEffect returns null add nothing.
    /// </summary>
    public void AddPooledList(BattleEffectName name, int _amount = 30) {

        List<BattleEffect> theList = null;

        if (dictionary.ContainsKey(name)) {
            if (dictionary[name].Count >= _amount)
                return;
            theList = dictionary[name];
        } else {
            theList = new List<BattleEffect>(_amount);
            dictionary.Add(name, theList);
        }

        for (int i = 0; i < _amount; i++) {

            BattleEffect be = BattleEffect.GetEffect(name);
            if (be != null) {

                be.SetActive(false);
                theList.Add(be);
            }
        }
    }


    public void Add(BattleEffect instance) {
        instance.Die();
    }

    /// <summary>
    /// Like the other Get, but it overwrites param so a reused instance does not keep the previous
    /// caller's values.
    /// </summary>
    public BattleEffect Get(BattleEffectName name, BattleEffect.BasicParam param, Character sender) {
        BattleEffect inst = Get(name, sender);
        if (inst != null)
        {
            inst.param = param;
        }
        return inst;
    }
    public BattleEffect Get(BattleEffectName name, Character sender = null) {

        List<BattleEffect> theList = null;
        dictionary.TryGetValue(name, out theList);

        if (theList != null) {

            for (int i = 0; i < theList.Count; i++) {

                BattleEffect be = theList[i];

                // A linear scan, so the first inactive instance in the list is the one returned.
                if (!be.IsActivated) {

                    be.SetActive(true);
                    be.Sender = sender;
                    
                    return be;
                }
            }

            // When every instance is busy, a new one is made and kept, so the list grows.
            BattleEffect currentInstance = BattleEffect.GetEffect(name);

            currentInstance.Sender = sender;
            theList.Add(currentInstance);

            return currentInstance;
        }

        // The first request for a name makes its list, keyed by the new instance's EffectName.
        BattleEffect battleEffect = BattleEffect.GetEffect(name);
        theList = new List<BattleEffect>();
        
        battleEffect.Sender = sender;
        theList.Add(battleEffect);
        dictionary.Add(battleEffect.EffectName, theList);

        return battleEffect;
    }

    public BattleEffect Spawn(BattleEffectName name) {

        BattleEffect battleEffect = this.Get(name, null);
        if (battleEffect != null) {
            return battleEffect;
        }

        return null;
    }

    public BattleEffect Spawn(string name, Vector3 position, Quaternion rotation, Transform parent) {

        return null;
    }

    /// <summary>
    /// ClearReference runs once for each name because the references it clears are static and
    /// shared by all instances of that type.
    /// </summary>
    public void KillAll() {

        foreach (KeyValuePair<BattleEffectName, List<BattleEffect>> kvp in this.dictionary) {

            for (int i = 0; i < kvp.Value.Count; i++) {
                kvp.Value[i].Die();
            }

            //clear the reference of read model
            if(kvp.Value.Count > 0) {
                kvp.Value[0].ClearReference();
            }
        }
    }

    /// <summary>
    /// Because the lists are dropped after KillAll, later Get calls build new instances.
    /// </summary>
    public void Clear() {
        KillAll();
        dictionary.Clear();
    }
}
