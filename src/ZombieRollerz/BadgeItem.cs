namespace ZombieRollerz
{
    /// <summary>
    /// The solo badge of one hero, shown as loot of solo levels. Not a catalog item: it takes its
    /// name and icon from the hero.
    /// </summary>
    public class BadgeItem : Item
    {
        public int heroID;

        public BadgeItem(int _heroID)
        {
            heroID = _heroID;
            type = ItemType.badge;
            ItemId = "badge_" + _heroID;
            Hero hero = Singleton<HeroPool>.Instance.GetHeroTemplate(_heroID);
            if (hero != null)
            {
                DisplayName = hero.Name;
                ItemImageUrl = hero.BaseData.soloBadgeIcon;
            }
        }
    }
}
