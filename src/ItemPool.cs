using System;
using System.Collections.Generic;
using System.Reflection;
using PlayFab.ClientModels;
using ZombieRollerz;
using Random = UnityEngine.Random;

/// <summary>
/// The game's items, built from the backend catalog: each catalog entry becomes the Item kind its
/// custom data "type" names. Until Init has run, initialized is false and items is empty.
/// </summary>
public class ItemPool : Singleton<ItemPool>
{
    public bool initialized = false;
    public List<Item> items = new List<Item>();

    protected ItemPool() { }

    public List<Costume> CostumeList
    {
        get { return items.FindAll(i => i is Costume).ConvertAll(i => (Costume)i); }
    }

    /// <summary>
    /// Rebuilds items from the catalog.
    /// </summary>
    public void Init(List<CatalogItem> catalog)
    {
        items = new List<Item>(catalog.Count);
        foreach (CatalogItem catalogItem in catalog)
        {
            Item item = CreateItem(catalogItem);
            item.Init();
            items.Add(item);
        }
        initialized = true;
    }

    /// <summary>
    /// The catalog shipped with the game (Resources/Data/Catalog/Catalog.json), for a backend that
    /// serves no catalog of its own.
    /// </summary>
    public static List<CatalogItem> LoadCatalog()
    {
        return PlayFab.Json.JsonWrapper.DeserializeObject<List<CatalogItem>>(JsonIO.ImportJsonFromFile(UnityEngine.Application.dataPath + "/Resources/Data/Catalog/Catalog.json"));
    }

    /// <summary>
    /// An Item of the kind named by the custom data "type", holding the catalog entry's values.
    /// </summary>
    static Item CreateItem(CatalogItem catalogItem)
    {
        ItemType itemType = ItemType.unset;
        string typeName;
        if (!string.IsNullOrEmpty(catalogItem.CustomData) && PlayFabManager.deserializeString(catalogItem.CustomData).TryGetValue("type", out typeName))
        {
            EnumExtensions.TryParseEnum(itemType, typeName, out itemType);
        }
        Item item;
        switch (itemType)
        {
            case ItemType.HeroCharacter: item = new HeroItem(); break;
            case ItemType.soulStone: item = new SoulStone(); break;
            case ItemType.powerupStone: item = new PowerupStone(); break;
            case ItemType.xpPotion: item = new XpPotion(); break;
            case ItemType.costume: item = new Costume(); break;
            default: item = new Reward(itemType, 0).isCurrency ? new Currency() : new ConsumableItem(); break;
        }
        foreach (FieldInfo field in typeof(CatalogItem).GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            field.SetValue(item, field.GetValue(catalogItem));
        }
        foreach (PropertyInfo property in typeof(CatalogItem).GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            if (property.CanRead && property.CanWrite)
            {
                property.SetValue(item, property.GetValue(catalogItem));
            }
        }
        return item;
    }

    /// <summary>
    /// The item of a currency type, or null.
    /// </summary>
    public Item CurrencyItem(ItemType type)
    {
        return items.Find(i => i.Type == type);
    }

    /// <summary>
    /// The item a reward gives: stones by hero id (param_1) or by genre and tier (param_1,
    /// param_2), potions by grade (param_1), heroes by hero id, costumes by item id, anything else
    /// by type. Null when the pool holds none.
    /// </summary>
    public Item RewardToItem(Reward reward)
    {
        int number;
        int.TryParse(reward.param_1, out number);
        switch (reward.myRewardType)
        {
            case ItemType.soulStone:
                return items.Find(i => i is SoulStone && ((SoulStone)i).heroID == number);
            case ItemType.HeroCharacter:
                return items.Find(i => i is HeroItem && ((HeroItem)i).heroID == number);
            case ItemType.xpPotion:
                return items.Find(i => i is XpPotion && ((XpPotion)i).grade == number);
            case ItemType.costume:
                return items.Find(i => i.ItemId == reward.param_1);
            case ItemType.powerupStone:
                int tier;
                int.TryParse(reward.param_2, out tier);
                return items.Find(i => i is PowerupStone && ((PowerupStone)i).genre.ToString() == reward.param_1 && ((PowerupStone)i).tier == tier);
        }
        return CurrencyItem(reward.myRewardType);
    }

    /// <summary>
    /// A random soul stone of a hero HeroPool offers; param is a star grade to keep to, or empty
    /// for any.
    /// </summary>
    public Item RandomHeroStone(string param)
    {
        return RandomHeroStone(param, hero => true);
    }

    /// <summary>
    /// As RandomHeroStone, only of heroes the player owns; null when there is none.
    /// </summary>
    public Item RandomHeroStone_Owned(string param)
    {
        Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
        return RandomHeroStone(param, hero => player.heroInventory.Heros.Exists(h => h.ID == hero.ID));
    }

    /// <summary>
    /// As RandomHeroStone_Owned, only of heroes that can still evolve.
    /// </summary>
    public Item RandomHeroStone_Upgradeable(string param)
    {
        Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
        return RandomHeroStone(param, hero => player.heroInventory.Heros.Exists(h => h.ID == hero.ID && h.Tier < h.MaxTier));
    }

    Item RandomHeroStone(string param, Predicate<Hero> match)
    {
        int star;
        int.TryParse(param, out star);
        List<Item> stones = items.FindAll(i =>
        {
            SoulStone stone = i as SoulStone;
            if (stone == null || !Singleton<HeroPool>.Instance.HasAvailableHero(stone.heroID))
            {
                return false;
            }
            Hero hero = Singleton<HeroPool>.Instance.GetHeroTemplate(stone.heroID);
            return (star <= 0 || hero.Star == star) && match(hero);
        });
        return stones.Count > 0 ? stones[Random.Range(0, stones.Count)] : null;
    }

    public Item randomPUStone()
    {
        return randomPUStone(int.MinValue, int.MaxValue);
    }

    /// <summary>
    /// A random powerup stone of a tier from minTier to maxTier, or null.
    /// </summary>
    public Item randomPUStone(int minTier, int maxTier)
    {
        List<Item> stones = items.FindAll(i => i is PowerupStone && ((PowerupStone)i).tier >= minTier && ((PowerupStone)i).tier <= maxTier);
        return stones.Count > 0 ? stones[Random.Range(0, stones.Count)] : null;
    }
}
