namespace ZombieRollerz
{
    /// <summary>
    /// Stackable stone that evolves one hero; custom data "heroID" names it.
    /// </summary>
    public class SoulStone : Item
    {
        public int heroID;

        public SoulStone()
        {
            type = ItemType.soulStone;
        }

        public override void Init()
        {
            base.Init();
            string value;
            if (customDataDictionary != null && customDataDictionary.TryGetValue("heroID", out value))
            {
                int.TryParse(value, out heroID);
            }
        }
    }
}
