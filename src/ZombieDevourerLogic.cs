/*
 * Burrowing zombie that opens a pooled hole effect at ground level when it digs in or out, scaling
 * it between fx_hole_size_min and fx_hole_size_max by the spell caster's growth progress. Diving
 * runs as a coroutine that waits, sinks the body, shrinks the hole and calls
 * delegateOnDiveUnderground. Crawling out reuses an open hole or spawns one, then restarts the
 * crawl coroutine. The spell caster fetched in Awake also decides when hit stagger is ignored.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(ZombieDevourerSpellCaster))]
public class ZombieDevourerLogic : ZombieLogic
{
    /// <summary>
    /// Hole effect currently open; null once a dive has finished.
    /// </summary>
    public GameObject Fx_Hole
    {
        get
        {
            return fx_hole;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        devourerSpellCaster = GetComponent<ZombieDevourerSpellCaster>();
    }

    protected override IEnumerator DiveUndergroundCoroutine()
    {
        m_Rigidbody.isKinematic = true;
        ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimDigIn());

        if (fx_hole_prefab != null)
        {
            Vector3 fxHolePos = transform.position;
            fxHolePos.y = 0;
            fx_hole = BattleController.Instance.gameObjectPool.Spawn(fx_hole_prefab, fxHolePos, fx_hole_prefab.transform.rotation);
            fx_hole.GetComponent<TombHoleLogic>().SetSize(transform);
            fx_hole.GetComponent<TombHoleLogic>().Expand();
            fx_hole.transform.rotation = Quaternion.Euler(0, Random.Range(0.0f, 360.0f), 0);
            // Mathf.Lerp clamps progress to 0..1, so progress 0.5 gives scale 3.0 with the default
            // bounds.
            fx_hole.transform.localScale = Vector3.one * Mathf.Lerp(fx_hole_size_min, fx_hole_size_max, devourerSpellCaster.GrowupProgress);
        }

        // Waits diveTime minus one second, then sinks at 3 units per second of unscaled time, so
        // slow motion does not delay it, until y reaches -3.
        yield return new WaitForSeconds(diveTime - 1);
        while (transform.position.y > -3)
        {
            transform.Translate(Vector3.down * 3 * Time.unscaledDeltaTime);
            yield return null;
        }
        DiveUndergroundImmediatelly();
        if (fx_hole != null)
        {
            // The hole is shrunk and forgotten, so a later crawl-out spawns a fresh one.
            fx_hole.GetComponent<TombHoleLogic>().Shrink();
            fx_hole = null;
        }
        if (delegateOnDiveUnderground != null)
            delegateOnDiveUnderground(this);
    }

    public override void CrawlOntoGround(System.Action<ZombieLogic> onOutOfGround = null)
    {
        Vector3 fxHolePos = transform.position;
        fxHolePos.y = 0;
        // An already open hole is kept rather than spawning a second one.
        if (fx_hole_prefab != null && fx_hole == null)
        {
            fx_hole = BattleController.Instance.gameObjectPool.Spawn(fx_hole_prefab, fxHolePos, fx_hole_prefab.transform.rotation);
            fx_hole.GetComponent<TombHoleLogic>().SetSize(transform);
            fx_hole.GetComponent<TombHoleLogic>().Expand();
            fx_hole.transform.rotation = Quaternion.Euler(0, Random.Range(0.0f, 360.0f), 0);
            fx_hole.transform.localScale = Vector3.one * Mathf.Lerp(fx_hole_size_min, fx_hole_size_max, devourerSpellCaster.GrowupProgress);
        }

        m_Rigidbody.isKinematic = false;
        ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimDigOut());

        delegateOnCrawledOutOfGround = onOutOfGround;
        // Only one crawl coroutine may run; a repeated call restarts it.
        if (crawlCoroutine != null) StopCoroutine(crawlCoroutine);
        crawlCoroutine = StartCoroutine(CrawlCoroutine());
    }

    /// <summary>
    /// Sets the attack target, then growls with probability sfx_grunt_rate, e.g. 0.25 gives roughly
    /// one growl in four alerts.
    /// </summary>
    public override void Alert(GameObject target, bool spawnAttentionFX = true)
    {
        ((IAttackTarget)characterAttackable).SetAttackTarget(target);

        // SFX of grunt randomly
        if (m_Audio != null && Random.Range(0.0f, 1.0f) < sfx_grunt_rate)
            AudioManager.PlayAudio(m_Audio, sfx_grunt, false);
    }

    public override void EnterHitRecovery(float faintTime, HitDegree hitDegree = HitDegree.mid, HitAnimWay hitAnimWay = HitAnimWay.normal, bool pauseAnim = false)
    {
        // Returning early leaves faintTime unused, so none of these actions is interrupted.
        if (characterAttackable.IsAttacking || devourerSpellCaster.IsApproachingToFood || devourerSpellCaster.IsSummoning || isCrawling)
            return;
        base.EnterHitRecovery(faintTime, hitDegree, hitAnimWay, pauseAnim);
    }

    [Header("Zombie Devourer")]
    public float fx_hole_size_min = 2.5f;
    public float fx_hole_size_max = 3.5f;

    ZombieDevourerSpellCaster devourerSpellCaster;
}
