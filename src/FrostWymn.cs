/*
 * Runs a frost serpent projectile. Init sets the freeze duration, flat damage and owner. Every
 * enemy the serpent enters takes that damage, gains a frozen effect or a frozen stack, adds one
 * combo and releases a soul that follows the serpent. Souls that reach it attach under its first
 * child, so Explode later finds them as children and flings each one outward. onHitObject lets
 * other code react to every hit, and the hit count resets each time the object is enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class FrostWymn : MonoBehaviour, IHasOwner<Character>
{
    int hitEnemyCount;
    public int HitEnemyCount
    {
        get
        {
            return hitEnemyCount;
        }
    }
    CalculatedDamageData damageData;
    Character owner;

    public BattleEffect.BasicParam frozenEffectParam;
    public GameObject fx_hit;

    public float soulExplosionSpeed = 10f;
    [Header("Sould")]
    public GameObject fx_soul;

    public delegate void OnHitObject(FrostWymn frostWymn, GameObject target);
    public OnHitObject onHitObject;

    [Header("Audio")]
    public AudioSource audioSource_looping;
    public AudioSource audioSource_oneshot;
    public AudioClip audio_looping;
    public AudioClip audio_impact;
    public AudioClip audio_explosion;

    void OnEnable()
    {
        hitEnemyCount = 0;
        // The loop sound runs for as long as the object is enabled and stops in OnDisable.
        AudioManager.PlayAudio(audioSource_looping, audio_looping, true);
    }

    void OnDisable()
    {
        AudioManager.Stop(audioSource_looping);
    }

    public void Init(Character _owner, float frozenDuration, int damage)
    {
        frozenEffectParam.duration = frozenDuration;
        damageData.damage = damage;
        SetOwner(_owner);
    }

    public void Explode()
    {
        var souls = GetComponentsInChildren<FrostWymnSoul>();
        // With no attached souls, nothing is emitted and no explosion sound plays.
        if (souls.Length == 0)
            return;
        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_FX, audio_explosion, false);
        for (int i = souls.Length - 1; i >= 0; i--)
        {
            var soul = souls[i];
            // Each soul flies straight away from the serpent's centre.
            var vec = soul.transform.position - transform.position;
            vec.Normalize();
            soul.StartCoroutine(soul.Emit(vec, soulExplosionSpeed));
        }
    }

    #region 碰撞检测
    void OnTriggerEnter(Collider other)
    {
        if (CustomMethods.HasLayer(other.gameObject, GlobalSettings.enemyLayer))
        {
            hitEnemyCount++;
            AudioManager.PlayAudio(audioSource_oneshot, audio_impact, false);
            SingleInstance<BattleController>.Instance.comboManager.AddCombo(1);

            ExecuteEvents.Execute<IOnAppyDamage>(other.gameObject, null, (x, y) => x.OnApplyDamage(damageData, true));

            // The hit effect appears one unit above the enemy's position.
            SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_hit, other.transform.position + Vector3.up);

            var effectable = other.GetComponent<IEffectable>();
            if (effectable != null)
            {
                BattleEffect e = effectable.GetEffect(BattleEffectName.frozen);
                // An enemy that is already frozen gets one more stack instead of a second frozen
                // effect.
                if (!effectable.ContainsEffect(BattleEffectName.frozen))
                {
                    e = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.frozen, frozenEffectParam, owner);
                    effectable.Add(e);
                }
                else
                {
                    e.AddStack(1);
                }
            }

            var soulPos = other.transform.position;
            // Souls spawn at height 1 and keep that height while following, since FrostWymnSoul
            // moves them only horizontally.
            soulPos.y = 1;
            var fx_soulObj = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_soul, soulPos);
            if (fx_soulObj != null)
                fx_soulObj.GetComponent<FrostWymnSoul>().SetTarget(gameObject);
            if (onHitObject != null) onHitObject(this, other.gameObject);
        }
    }
    #endregion

    public void SetOwner(Character _owner)
    {
        owner = _owner;
    }

    public Character GetOwner()
    {
        return owner;
    }

}
