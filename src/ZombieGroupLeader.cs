/*
 * Turns a zombie into a group leader at start: it enlarges the model, puts a flag on its head,
 * raises its HP through an attribute modifier, makes it immune to blind and, after a delay,
 * attaches an aura. On death the leader blinds, strips and weakens every non-leader zombie within
 * a horizontal radius, then removes its aura. Disabling or removing the component destroys the
 * flag and the aura it created.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ZombieGroupLeader : MonoBehaviour, IDeath
{
    #region Data

    /// <summary>
    /// Per-prefab overrides; a zero multiplier, a zero delay or an empty prefab array means the
    /// built-in default is used.
    /// </summary>
    [System.Serializable]
    public class OverrideData
    {
        public float overrideHpMultiplier;
        public float overrideScaleMultiplier;

        public GameObject[] override_auraPrefabs;
        public float override_auraInitialDelay;
    }
    public OverrideData overrideData;

    #endregion

    private IActive ownerActive;


    /// <summary>
    /// 머리 위에 표시될 깃발... 데코레이션 용
    /// </summary>
    private GameObject flag_instance;
    public static GameObject flag_prefab;


    /// <summary>
    /// Component
    /// </summary>
    [Header("Aura")]
    private BattleAura aura;

    [Header("Death Effect")]
    public float deathEffect_radius = 15f;

    [Header("Blind Effect On Death")]
    public BattleEffect.BasicParam deathEffect_blind_param;



    /// <summary>
    /// Shared by all leaders; Start uses a positive overrideScaleMultiplier in its place when
    /// scaling.
    /// </summary>
    public static float scaleMultiplier = 1.25f;
    private AttributeModifier hpMod;


    void Start()
    {
        GenericCharacterBody body = GetComponent<GenericCharacterBody>();

        // Without a body or head anchor the whole setup is skipped: no scale, flag, HP boost,
        // blind immunity or aura.
        if (body == null || body.headTop == null)
            return;

        float scale = scaleMultiplier;
        if (overrideData.overrideScaleMultiplier > 0)
            scale = overrideData.overrideScaleMultiplier;

        transform.localScale *= scale;

        if (flag_prefab == null)
            flag_prefab = Resources.Load<GameObject>("Prefabs/Items/zomibeLeader_flag");
        flag_instance = Instantiate(flag_prefab, body.headTop);

        // deathEffect_blind_param
        deathEffect_blind_param.duration = 15f; // 사망 후 지속의 경우 동물들은 15초 유지
        deathEffect_blind_param.initDegree = 3;


        // 체력강화
        IHealth health = GetComponent<IHealth>();
        float multiplier = 1f;
        if (overrideData.overrideHpMultiplier > 0)
        {
            multiplier = overrideData.overrideHpMultiplier;
        }
        else
        {
            // Smaller zombies get a larger boost: MaxHP 1000 gives 4000/1500, about 2.67, MaxHP
            // 3000 gives 6000/3500, about 1.71, and MaxHP 6000 gives 6000/6500, about 0.92, which
            // the clamp below lifts to 1.
            if (health.MaxHP < 2500)
            { multiplier = 4000f / (health.MaxHP + 500); }
            else
            { multiplier = 6000f / (health.MaxHP + 500); }
        }
        multiplier = Mathf.Max(multiplier, 1f);
        hpMod = new AttributeModifier(multiplier, AttributeModifierAlgorithmType.LinearMultiplication);
        IAttributeContainerReference<Character> reference = GetComponent<IAttributeContainerReference<Character>>();
        if (reference != null && reference.GetClassInstance() != null)
        {
            Character character = reference.GetClassInstance();
            // The health attribute is treated as HP, and MaxHP is synced from its modified value; with no
            // attribute container MaxHP stays unchanged.
            CustomAttribute hpAttribute = character.GetAttribute(CharacterAttributeName.Health);
            hpAttribute.AddModifier(hpMod);
            health.MaxHP = (int)hpAttribute.CurrentValue;
        }


        // 블라인드 면역
        gameObject.Execute<IEffectImmune>(delegate (IEffectImmune x)
        {
            x.AddImmunedEffectGenere(BattleEffectGenre.blind);
        });

        StartCoroutine(LoadAndInstantiateAura());
    }

    private void OnDisable()
    {
        // Runs both when the leader is disabled and when OnDisappear destroys this component, so
        // neither the flag nor the aura is left behind.
        if (aura != null && aura.gameObject != null)
        {
            Destroy(aura.gameObject);
            aura = null;
        }

        if (flag_instance != null)
        {
            Destroy(flag_instance);
        }
    }

    private IEnumerator LoadAndInstantiateAura()
    {
        if (transform.parent != null)
        {
            // A parent IActive, if present, gates when the aura appears; with no parent or no
            // IActive the wait below passes at once.
            ownerActive = transform.parent.GetComponent<IActive>();
        }

        GameObject auraPrefab = null;
        if (overrideData.override_auraPrefabs.Length > 0)
        {
            auraPrefab = CustomMethods.GetRandomItemFromArray(overrideData.override_auraPrefabs);
        }
        else
        {
            string path = string.Empty;
            path = "Prefabs/Items/aura_Shield";
            ResourceRequest request = Resources.LoadAsync<GameObject>(path);
            yield return request;
            auraPrefab = (GameObject)request.asset;
        }

        // The aura appears at least two seconds after loading, and later if the parent is not yet
        // activated.
        yield return new WaitForSeconds(2);
        yield return new WaitUntil(() => ownerActive == null || ownerActive.IsActivated);

        if (auraPrefab != null)
        {
            GameObject auraInstance = Instantiate(auraPrefab, transform);
            aura = auraInstance.GetComponent<BattleAura>();
            if (overrideData.override_auraInitialDelay > 0)
            {
                aura.initialDelay = overrideData.override_auraInitialDelay;
            }
        }
    }

    public void OnDeath(int deadWay = 0, bool random = true)
    {
        var allZombies = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies;

        foreach (GameObject zombie in allZombies)
        {
            if (zombie == this.gameObject)
            {
                continue;
            }
            float distance = CustomMethods.GetSquaredHorizontalDistance(transform.position, zombie.transform.position);
            // Squared distances avoid a square root; with radius 15 a zombie at squared distance
            // 200 is affected and one at 230 is not.
            if (distance <= deathEffect_radius * deathEffect_radius)
            {
                var zg = zombie.GetComponent<ZombieGroupLeader>();
                if (zg != null)
                {
                    continue;
                }
                if (zombie.CompareTag(GlobalSettings.tag_prop))
                {
                    continue;
                }

                // 근방의 좀비들에게 좋은일 하기
                BattleEffect blindEffect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.blind, null);
                blindEffect.param = deathEffect_blind_param;
                zombie.Execute<IEffectable>(delegate (IEffectable x)
                {
                    x.Add(blindEffect);
                });
                zombie.Execute<IEquipmentOwner>(delegate (IEquipmentOwner x)
                {
                    x.UnequipAll();
                });
                var damagable = zombie.GetComponent<DamagableZombieLogic>();
                if (damagable != null)
                {
                    // 쉴드도 제거
                    if (damagable.Shield != null)
                    {
                        
                        damagable.Shield.ClearStack();
                        damagable.ShowHpBar();
                    }
                }
                var health = zombie.GetComponent<IHealth>();
                // Cuts current HP to a third but never kills: 90 becomes 30, and anything that
                // would drop below 1 stays at 1.
                health.CurrentHP = Mathf.Max(1, health.CurrentHP / 3);
            }
        }

        if (aura != null && aura.gameObject != null)
        {
            aura.Stop();
            Destroy(aura.gameObject);
            aura = null;
        }
    }

    public void OnDisappear()
    {
        // Removes only this component, not the zombie; OnDisable runs on it first and clears the
        // flag and any aura.
        Destroy(this);
    }
}
