using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The player's party of heroes for a battle, in order, and which of them is on the ship. A hero
/// added once the battle has begun is brought into the battle at once.
/// </summary>
public class HeroSequence
{
    public const int MAX_HERO_NUM = 4;

    /// <summary>
    /// Raised with the new current hero after a switch.
    /// </summary>
    public static event Action<Hero> OnSwitchedHero;
    public static event Action<Hero> OnHeroAddedInBattle;

    public List<Hero> heros = new List<Hero>();
    public int maxHeroNum;
    public bool initilalized;

    protected int currentOrder;

    public HeroSequence(int _maxHeroNum)
    {
        maxHeroNum = _maxHeroNum;
    }

    public int CurrentOrder
    {
        get { return currentOrder; }
        set { currentOrder = value; }
    }

    public Hero CurrentHero
    {
        get { return currentOrder >= 0 && currentOrder < heros.Count ? heros[currentOrder] : null; }
    }

    public IHealth CurrentHeroHealth
    {
        get { return CurrentHero != null ? CurrentHero.MyHealth : null; }
    }

    public HeroLogic CurrentHeroLogic
    {
        get { return CurrentHero != null && CurrentHero.MyGameObject != null ? CurrentHero.MyGameObject.GetComponent<HeroLogic>() : null; }
    }

    /// <summary>
    /// The sum of the heroes' ratings.
    /// </summary>
    public int Rating
    {
        get { return heros.Sum(h => h.Rating); }
    }

    public bool ContainsHero(Hero hero)
    {
        return heros.Contains(hero);
    }

    /// <summary>
    /// Adds a hero not in the party while there is room. During a battle the hero is created and
    /// summoned to the prepare point.
    /// </summary>
    public bool AddHero(Hero hero)
    {
        if (hero == null || heros.Contains(hero) || heros.Count >= maxHeroNum)
            return false;
        heros.Add(hero);
        if (SingleInstance<BattleController>.Instance != null && SingleInstance<BattleController>.Instance.IsBattleBegan)
        {
            GameObject go = hero.InstantiateGameObject();
            if (go != null)
                go.GetComponent<HeroLogic>().EnterPreparePointAfterSummonedInBattle();
            if (OnHeroAddedInBattle != null)
                OnHeroAddedInBattle(hero);
        }
        return true;
    }

    static bool IsDefeated(Hero hero)
    {
        return hero.MyHealth != null && hero.MyHealth.IsDead;
    }

    public bool HasAvailableHero()
    {
        return heros.Exists(h => !IsDefeated(h));
    }

    public int GetDefeatedHeroAmount()
    {
        return heros.Count(IsDefeated);
    }

    /// <summary>
    /// Makes the hero at this order the current one; the previous hero leaves the ship and the new
    /// one takes its place there.
    /// </summary>
    public void ChooseHero(int order)
    {
        if (order < 0 || order >= heros.Count || order == currentOrder)
            return;
        HeroLogic previous = CurrentHeroLogic;
        bool onShip = previous != null && previous.onShip;
        if (onShip)
            previous.ExitShip();
        currentOrder = order;
        if (onShip)
            CurrentHeroLogic.EnterShip();
        if (OnSwitchedHero != null)
            OnSwitchedHero(CurrentHero);
    }

    /// <summary>
    /// Switches to the next hero still standing, after the current one in order.
    /// </summary>
    public void ChooseNextHero()
    {
        for (int i = 1; i < heros.Count; i++)
        {
            int order = (currentOrder + i) % heros.Count;
            if (!IsDefeated(heros[order]))
            {
                ChooseHero(order);
                return;
            }
        }
    }

    /// <summary>
    /// Takes the heroes of a party chosen before the battle, skipping empty slots and, when only
    /// unlocked heroes may be used, unavailable ones.
    /// </summary>
    public void FillFromTempSequence(Hero[] tempSequence, UseHeroMode useHeroMode)
    {
        heros.Clear();
        currentOrder = 0;
        for (int i = 0; i < tempSequence.Length; i++)
        {
            Hero hero = tempSequence[i];
            if (hero != null && (useHeroMode == UseHeroMode.canUseAllHeros || hero.IsAvailable))
                AddHero(hero);
        }
    }

    /// <summary>
    /// Fills the free places with heroes of the inventory not yet in the party.
    /// </summary>
    public void AutoFill()
    {
        Player.HeroInventory inventory = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory;
        while (heros.Count < maxHeroNum)
        {
            int id = inventory.GetUnusedHeroId(heros.Select(h => h.ID).ToArray(), _ => true);
            if (id == 0 || !AddHero(inventory.GetHero(id)))
                break;
        }
    }

    /// <summary>
    /// The prologue is played with the first hero alone.
    /// </summary>
    public void GeneratePrologueLevelHeroSequence()
    {
        heros.Clear();
        currentOrder = 0;
        AddHero(Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.FirstHero);
    }

    public void InstantiateAllHeros()
    {
        for (int i = 0; i < heros.Count; i++)
        {
            heros[i].InstantiateGameObject();
        }
    }

    /// <summary>
    /// Starts the battle with the first hero; every hero waits at the prepare point.
    /// </summary>
    public void OnBattleBegan()
    {
        currentOrder = 0;
        for (int i = 0; i < heros.Count; i++)
        {
            if (heros[i].MyGameObject != null)
                heros[i].MyGameObject.GetComponent<HeroLogic>().EnterPreparePoint();
        }
    }
}
