/*
 * Research-driven crate: upgrades add a coin drop on each hit. At each enable, a 10% roll, when
 * the crate_splinters upgrade is above zero, makes the crate unstable. An unstable crate enables
 * the specified death drop and shakes at random intervals. On death it damages zombie-tagged
 * objects within radius by a share of their max HP, and every death adds one to prop_crate
 * research progress.
 */
using UnityEngine;
using UnityEngine.EventSystems;
public class Research_CrateLogic : DropItemLogic, IDeath
{
    public LayerMask damagableLayer;
    public float radius;
    bool unstable;
    public static GameObject coinBurstPrefab;
    Collider[] colliderInRange;
    float explosionRatio;

    CrateAnimLogic cal;

    void Awake()
    {
        if(coinBurstPrefab == null)
        {
            coinBurstPrefab = Resources.Load<GameObject>("Prefabs/Particles/Particle_CoinBurst");
        }

        //Drop Gold every destroy gold
        int coinPerDestroy = Singleton<ResearchPool>.Instance.getInteger(researchType.prop_crate, upgradeType.crate_drop);
        if (coinPerDestroy > 0)
        {
            var spItemInfo = new DropItemInfo(DropItemGenre.coin, 100f, coinPerDestroy);
            spItemInfo.prefab = coinBurstPrefab;
            dropItemOnHitList.Add(spItemInfo);
        }

        cal = GetComponent<CrateAnimLogic>();
        specifiedDropItemInfo.dropRate = 0f;
        specifiedDropOnDeath = false;
    }
    private void OnEnable()
    {
        int ran = Random.Range(0, 100);
        // ran runs from 0 to 99, so only values 0 to 9 pass: 10 of 100 outcomes.
        if(ran < 10)
        {
            explosionRatio = Singleton<ResearchPool>.Instance.getFloat(researchType.prop_crate, upgradeType.crate_splinters);
            if(explosionRatio > 0f)
            {
                setUnstable();
            }
        }
    }
    private void OnDisable()
    {
        // Stops the shaker; instability is rolled again on the next OnEnable.
        StopAllCoroutines();
        unstable = false;
        specifiedDropItemInfo.dropRate = 0f;
        specifiedDropOnDeath = false;
    }

    public void setUnstable()
    {
        // The hit buffer is made only for unstable crates, the only case in which dealDamage reads
        // it; OverlapSphereNonAlloc drops hits beyond 25.
        colliderInRange = new Collider[25];
        unstable = true;
        specifiedDropItemInfo.dropRate = 100f;
        specifiedDropOnDeath = true;
        StartCoroutine(shaker());

    }

    public System.Collections.IEnumerator shaker()
    {
        // Shakes are spaced 0.75 to 1.5 seconds apart, redrawn after each one; the loop runs until
        // the coroutine is stopped.
        float counter = Random.Range(0.75f, 1.5f);
        while (true)
        {
            if (counter <= 0f)
            {
                if (cal != null)
                {
                    cal.Shake();
                }
                counter = Random.Range(0.75f, 1.5f);
            }
            counter -= Time.deltaTime;
            yield return null;
        }
    }

    public void dealDamage()
    {
        if (unstable)
        {
            int hits = Physics.OverlapSphereNonAlloc(transform.position, radius, colliderInRange, damagableLayer);
            for (int i = 0; i < hits; i++)
            {
                var col = colliderInRange[i];
                if (col.gameObject.CompareTag(GlobalSettings.tag_zombie))
                {
                    float dmg = 0;
                    if (col.GetComponent<IHealth>() != null)
                    {
                        // explosionRatio is a percent of max HP: MaxHP 150 with ratio 15 gives
                        // 22.5, which CeilToInt rounds up to 23.
                        dmg = col.GetComponent<IHealth>().MaxHP * explosionRatio / 100f;
                    }

                    // A zombie without IHealth still receives the event, with zero damage.
                    CalculatedDamageData damageData = new CalculatedDamageData(Mathf.CeilToInt(dmg), Relation.none, false);

                    ExecuteEvents.Execute<IOnAppyDamage>(col.gameObject, null,
                        (x, y) => x.OnApplyDamage(damageData, true)
                        );
                }
            }
        }
    }

    public void OnDeath(int deadWay = 0, bool random = true)
    {
        dealDamage();
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find(rdata => (rdata.rType == researchType.prop_crate)).increaseAmount(1, Singleton<ResearchPool>.Instance.getConditionUpgradeArray(researchType.prop_crate));
    }

    public void OnDisappear()
    {

    }
}
