namespace ZombieRollerz
{
    /// <summary>
    /// Stackable stone that levels the powerup of one genre at one tier; custom data "genre" and
    /// "tier" name them.
    /// </summary>
    public class PowerupStone : Item
    {
        public PowerUp.Genre genre;
        public int tier = 1;

        public PowerupStone()
        {
            type = ItemType.powerupStone;
        }

        public override void Init()
        {
            base.Init();
            string value;
            if (customDataDictionary == null)
            {
                return;
            }
            if (customDataDictionary.TryGetValue("genre", out value))
            {
                EnumExtensions.TryParseEnum(genre, value, out genre);
            }
            if (customDataDictionary.TryGetValue("tier", out value))
            {
                int.TryParse(value, out tier);
            }
        }

        /// <summary>
        /// The stone of a genre and tier in ItemPool, or null.
        /// </summary>
        public static PowerupStone getStone(PowerUp.Genre genre, int tier)
        {
            return Singleton<ItemPool>.Instance.items.Find(i => i is PowerupStone && ((PowerupStone)i).genre == genre && ((PowerupStone)i).tier == tier) as PowerupStone;
        }

        /// <summary>
        /// Stones a powerup of this tier needs for its next level: POWERUP_UPGRADE_PARAM per tier.
        /// </summary>
        public static int totalStonesNeededToNextLevel(int tier)
        {
            return tier * Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.POWERUP_UPGRADE_PARAM;
        }
    }
}
