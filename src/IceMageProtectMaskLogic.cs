/*
 * Keeps a stacking shield whose level, from 0 to maxLevel, sets the tint alpha of every renderer
 * in shield_fxs and the object's scale. AddStack raises the level. Throttled ball hits through
 * OnBallHit take one level off, and so does ball-layer damage through BeforeDamaged, which also
 * cancels that damage. When a removal leaves the level at 0, Die plays the destroyed sound, spawns
 * the explosion, and then either deactivates the object or hands it to the battle's object pool.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class IceMageProtectMaskLogic : MonoBehaviour, IBallHit, IShield, IEventSystemHandler, IStackable
{
    public GameObject shieldAura;
    public GameObject particle_shield_hit;
    public GameObject particle_shield_explosion;
    public ParticleSystem particle_frostShield;
    public Renderer[] shield_fxs;
    public int maxLevel = 3;
    public Color maxColor;
    public Color minColor;
    /// <summary>
    /// Indexed directly by stack level, so it needs maxLevel + 1 entries; with the defaults, level
    /// 1 scales to 0.8 and level 3 to 1.
    /// </summary>
    public float[] scaleMultiplier = {0, 0.8f, 0.9f, 1f};
    public bool destroyOnDeath = true;
    public AudioClip sfx_destroyed;

    float lastBallHitTime = 0;
    /// <summary>
    /// A ball hit that arrives less than this many seconds after the last accepted one is ignored.
    /// </summary>
    float minBallHitInterval = 0.1f;
    bool isStackable = true;
    int stackLevel = 0;

    public void BeforeDamaged(ref CalculatedDamageData damageData, GameObject owner)
    {
        if (damageData.source != null && damageData.source.HasLayer(GlobalSettings.ballLayer)) 
        {
            // This path removes a level on every ball-layer hit whatever the current level, unlike
            // OnBallHit, which requires a positive level.
            RemoveStack(1); 
            damageData.damage = 0; 
        }
    }

    public void AddStack(int level = 1)
    {
        stackLevel += level;
        stackLevel = Mathf.Clamp(stackLevel, 0, maxLevel);
        SetShieldColor(stackLevel, MaxStackLevel);
    }

    public void RemoveStack(int level = 1)
    {
        // Caps the removal at the current level so the level never goes below 0; for example,
        // removing 5 from level 2 removes only 2.
        int removeValue = Mathf.Min(level, stackLevel);
        stackLevel -= removeValue;

        // Visuals are refreshed only while a level remains; at 0 the object dies instead, and the
        // hit particle plays only when the shield survives.
        if(stackLevel > 0) 
        {
            SetShieldColor(stackLevel, MaxStackLevel);
        }
        
        if(stackLevel <= 0)
        {
            Die();
        }
        else
        {
            Instantiate(particle_shield_hit, transform.position, Quaternion.identity);
        }
    }

    public void ClearStack()
    {
        // Only resets the counter; it neither updates the visuals nor calls Die.
        stackLevel = 0;
    }

    public bool IsStackable
    {
        get { return isStackable; }
        set { isStackable = value; }
    }

    public int StackLevel
    {
        get { return stackLevel; }
        set { stackLevel = value; }
    }

    public int MaxStackLevel
    {
        get { return maxLevel; }
        set { maxLevel = value; }
    }

    public void OnBallHit(Collider collider, Vector3 position)
    {
        if (Time.time - lastBallHitTime < minBallHitInterval)
            return;

        lastBallHitTime = Time.time;

        if(isStackable && stackLevel > 0) 
        {
            RemoveStack(1);
        }
    }

    void SetShieldColor(int _stackLevel, int _maxStackLevel)
    {
        // Maps levels 1..max onto 0..1 for the alpha lerp: with maxLevel 3, level 1 gives 0
        // (minColor alpha), level 2 gives 0.5 and level 3 gives 1 (maxColor alpha).
        float x = ((float)_stackLevel - 1) / ((float)_maxStackLevel - 1);
        float a = Mathf.Lerp(minColor.a, maxColor.a, x);

        for (int i = 0; i < shield_fxs.Length; i++)
        {
            Color color = shield_fxs[i].material.GetColor("_TintColor");
            // Only the alpha of each material's _TintColor changes; its RGB is kept.
            color.a = a;
            shield_fxs[i].material.SetColor("_TintColor", color);
        }

        try
        {
            transform.localScale = Vector3.one * scaleMultiplier[_stackLevel];
        }
        catch(System.ArgumentOutOfRangeException e)
        {
            Debug.LogException(e);
        }
    }

    void Die()
    {
        AudioManager.PlayAudio(AudioManager.Instance.audioSource_Env, sfx_destroyed);
        Instantiate(particle_shield_explosion, transform.position, particle_shield_explosion.transform.rotation);
        
        // With destroyOnDeath off, the object is only deactivated and does not go to the pool.
        if(destroyOnDeath == false)
        {
            gameObject.SetActive(false);
            return;
        }

        try
        {
            BattleController.Instance.gameObjectPool.AddObjectToPool(gameObject);
        }
        catch
        {
            Debug.LogErrorFormat("Failed to add ice protect mask to the pool.");
        }
    }
}
