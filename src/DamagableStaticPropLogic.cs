/*
 * Gives a static prop plain integer health with filters on who may hurt it. Balls from the player
 * count only in fever mode, zombie balls only when allowed, and attacks from ZombieTroy only when
 * canBeDamagedByTroy is set. When health drops to zero or below, IDeath dispatch runs OnDeath,
 * which spawns the death effect and then destroys the object through OnDisappear.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DamagableStaticPropLogic : MonoBehaviour, IOnAppyDamage, IHealth, IDeath {
	public int maxHP;

	public GameObject fx_death;

	public bool canBeDamagedByZombieBall;

	public bool canBeDamagedByTroy = true;

	bool isDead;

	int curHP;

	void Awake () {
		OnAwake();
	}

	protected virtual void OnAwake () {
		curHP = maxHP;
	}

	public void OnHealed(int amount)
	{
		curHP += amount;

		// Caps healing at maxHP: with maxHP 10 and curHP 8, healing 5 gives 10.
		curHP = Mathf.Min(curHP, maxHP);
	}

	public void Revive(float reviveHPMultiplier)
	{
		// Truncates toward zero: with maxHP 10 and a multiplier of 0.55, HP becomes 5.
		curHP = (int)(maxHP * reviveHPMultiplier);
	}

	#region Implementation of IHealth

	public bool IsDead
	{
		get => isDead;
		set => isDead = value;
	}

	public int MaxHP
	{
		get => maxHP;
		set => maxHP = value;
	}

	public int CurrentHP
	{
		get => curHP;
		set => curHP = value;
	}
	#endregion

	#region Implementation of IDeath

	public void OnDeath(int deadWay = 0, bool random = true)
	{
		isDead = true;

		if (fx_death != null)
			SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_death, transform.position, fx_death.transform.rotation, null);

		ExecuteEvents.Execute<IDeath>(gameObject, null, (x, y) => x.OnDisappear());
	}

	public void OnDisappear()
	{
		Destroy(gameObject);
	}

	#endregion

	#region Implementation of IOnAppyDamage

	public void OnApplyDamage(CalculatedDamageData damageData, bool showDamageFx = true)
    {
		if (isDead)
            return;

		// Ball-layer sources are filtered by tag; a ball with any other tag passes through to the
		// Troy check.
		if (damageData.source != null && CustomMethods.HasLayer(damageData.source, GlobalSettings.ballLayer))
		{
			if (damageData.source.CompareTag(GlobalSettings.tag_player))
			{
				if (SingleInstance<BattleController>.Instance.feverManager.InFever == false)
				{
					return;
				}
			}
			else if (damageData.source.CompareTag(GlobalSettings.tag_zombie))
            {
                if (canBeDamagedByZombieBall == false)
                {
                    return;
                }
            }
		}

		if (canBeDamagedByTroy == false && damageData.source != null && damageData.source.GetComponent<ZombieTroy>() != null)
        {
			return;
        }
            

        curHP -= damageData.damage;

        // Zero or negative HP fires OnDeath on every IDeath component here, and the isDead check
        // above then blocks further hits.
        if (curHP <= 0)
        {
            ExecuteEvents.Execute<IDeath>(gameObject, null, (x, y) => x.OnDeath());
        }
    }

	#endregion
}
