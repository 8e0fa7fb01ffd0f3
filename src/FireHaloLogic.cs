/*
 * Spreads a burn from one burning target to nearby zombies. SetSource binds the originating burn
 * and prepares a weaker, infected burn, and Update then runs a proximity check every refreshTime
 * seconds. A zombie within fireHaloRadius catches fire only while the source burn is active and
 * hotter than fireContagiousSize. It must also be able to take effects and must not already be
 * burning.
 */
using UnityEngine;

public class FireHaloLogic : MonoBehaviour, IHasOwner<Character>
{
    Character sender;

    public BattleEffectBurn source;

    float refreshTimer = 0;
    public float refreshTime = 1f;//进行一次检查的时间间隔
    public float fireHaloRadius = 2;//野火的范围
    /// <summary>
    /// Settings for spread burns: 75% of the source duration, degree 1, flagged as infected; a
    /// 4-second source burn spreads as 3-second burns.
    /// </summary>
    private BattleEffect.BasicParam burnEffectData;
    public float fireContagiousSize = 0.6f;//火焰烈度超过

    public void SetSource(BattleEffectBurn _source)
    {
        source = _source;
        sender = source.Sender;
        burnEffectData.duration = source.param.duration * 0.75f;
        burnEffectData.initDegree = 1;
        burnEffectData.isInfected = true;//野火是被传播来的
    }

    void OnEnable()
    {
        // The first check happens on the second frame after enabling, when the timer drops below
        // zero; SetSource must have run by then because the check reads source.
        refreshTimer = 0;
    }

    void Update()
    {
        if (refreshTimer < 0)
        {
            refreshTimer = refreshTime;
            CheckZombiesNearby();
        }
        else
        {
            refreshTimer -= Time.deltaTime;
        }
    }

    void CheckZombiesNearby()
    {
        Vector3 vec;
        float sqrD;
        for (int i = 0; i < SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count; i++)
        {
            var target = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies[i];
            // The source's own target is never reinfected.
            if (target == source.Target)
                continue;
            vec = target.transform.position - transform.position;
            sqrD = Vector3.SqrMagnitude(vec);
            // Comparing squared distances avoids a square root; radius 2 compares against 4.
            if (sqrD <= fireHaloRadius * fireHaloRadius)
            {
                //如果灼烧效果能传播
                if (source.IsActivated && source.FireDegree > fireContagiousSize)
                {
                    var effectable = target.GetComponent<IEffectable>();
                    if (effectable == null || (effectable != null && effectable.ContainsEffect(BattleEffectName.burn)))
                    {
                        continue;
                    }
                    //创建野火
                    BattleEffect e = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.burn, burnEffectData, sender);
                    (e as BattleEffectBurn).override_fx_burn_prefab = source.override_fx_burn_prefab;
                    (e as BattleEffectBurn).fireDamageIntervalMod = source.fireDamageIntervalMod;
                    if (source.appendBlindEffect)
                    {
                        (e as BattleEffectBurn).appendBlindEffect = true;
                    }
                    effectable.Add(e);
                }
            }
        }
    }

    public void SetOwner(Character _sender)
    {
        sender = _sender;
    }

    public Character GetOwner()
    {
        return sender;
    }
}
