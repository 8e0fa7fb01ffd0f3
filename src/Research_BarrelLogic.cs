/*
 * Research-driven barrel prop: upgrade levels from ResearchPool add a coin drop on each hit. They
 * also give a chance, rolled at each enable, of making the barrel unstable. An unstable barrel
 * enables the specified death drop and pays gold straight to the player on death. Every death adds
 * one to prop_barrel research progress.
 */
using UnityEngine;
using UnityEngine.EventSystems;
public class Research_BarrelLogic : DropItemLogic, IDeath
{
    bool unstable;
    public static GameObject coinBurstPrefab;

    Collider[] colliderInRange;
    float explosionRatio;

    CrateAnimLogic cal;

    void Awake()
    {
        if (coinBurstPrefab == null)
        {
            // Loaded once into a static field shared by all barrels.
            coinBurstPrefab = Resources.Load<GameObject>("Prefabs/Particles/Particle_CoinBurst");
        }

        //Drop Gold every destroy gold
        int goldValue = Singleton<ResearchPool>.Instance.getInteger(researchType.prop_barrel, upgradeType.barrel_gold);
        if (goldValue > 0)
        {
            var spItemInfo = new DropItemInfo(DropItemGenre.coin, 100f, goldValue);
            spItemInfo.prefab = coinBurstPrefab;
            dropItemOnHitList.Add(spItemInfo);
        }

        cal = GetComponent<CrateAnimLogic>();
        specifiedDropItemInfo.dropRate = 0f;
        specifiedDropOnDeath = false;
    }
    void OnEnable()
    {
        int ran = Random.Range(0, 100);
        // ran runs from 0 to 99, so a barrel_explosion value of 30 makes 30 of the 100 outcomes
        // unstable.
        if (ran < Singleton<ResearchPool>.Instance.getFloat(researchType.prop_barrel, upgradeType.barrel_explosion))
        {
            setUnstable();
        }
    }
    private void OnDisable()
    {
        unstable = false;
        specifiedDropItemInfo.dropRate = 0f;
        specifiedDropOnDeath = false;
    }

    public void setUnstable()
    {
        unstable = true;
        specifiedDropItemInfo.dropRate = 100f;
        specifiedDropOnDeath = true;
    }

    public void spawnGold()
    {
        // Integer Random.Range excludes the upper bound, giving 10 to 24 gold.
        int goldAmount = Random.Range(10, 25);
        if (unstable)
        {
            Singleton<GlobalGameController>.Instance.CurrentPlayer.PickRewardInBattle(new Reward(ItemType.gold, goldAmount));
        }
    }

    public void OnDeath(int deadWay = 0, bool random = true)
    {
        spawnGold();
        // Expects researchSaveData to hold a prop_barrel entry, since Find returns null otherwise.
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find(rdata => (rdata.rType == researchType.prop_barrel)).increaseAmount(1, Singleton<ResearchPool>.Instance.getConditionUpgradeArray(researchType.prop_barrel));
    }

    public void OnDisappear()
    {

    }
}
