/*
 * Sticks a spawned bomb to an enemy by placing a pooled watermelon hat on the enemy's hat anchor,
 * and tells the bomb whether the install worked.
 */
using UnityEngine;

public class TalentBallMod_Bomb_StickyBomb : TalentBallMod_Bomb
{
    private GameObject hat_prefab;
    private string hat_prefab_path = "Prefabs/Items/item_watermelonHat";
    public TalentBallMod_Bomb_StickyBomb(Talent.SerializedData _data)
    {
        data = _data;
    }
    public override void Start(BallModifier ballMod)
    {
        base.Start(ballMod);
        if (hat_prefab == null)
        {
            // The prefab is loaded on Start; if loading fails, every bomb reports an install
            // failure.
            hat_prefab = Resources.Load<GameObject>(hat_prefab_path);
        }
    }
    public override void DecorateBomb(GameObject bomb, GameObject target)
    {
        base.DecorateBomb(bomb, target);

        // Spawn hat for the enemy
        var enemy = target.GetComponent<GenericCharacterBody>();
        // An anchor that already has a child counts as taken, so this talent never adds a second
        // hat; the IHealth lookup runs last, only after the body checks pass.
        if (hat_prefab != null && enemy != null && enemy.hat != null && enemy.hat.childCount == 0 && !target.GetComponent<IHealth>().IsDead)
        {
            GameObject hat = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(hat_prefab, enemy.hat.position, hat_prefab.transform.rotation, enemy.hat);
            hat.GetComponent<WatermelonHat>().InstallBomb(target, bomb, target.GetComponent<DamagableLogic>(), enemy.hat);
            bomb.GetComponent<StickyBomb>().OnInstalled();
        }
        else
        {
            bomb.GetComponent<StickyBomb>().OnInstallFailed();
        }
    }
}
