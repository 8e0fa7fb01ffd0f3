namespace ZombieRollerz
{
    /// <summary>
    /// Catalog item that grants a hero; custom data "heroID" names it.
    /// </summary>
    public class HeroItem : Item
    {
        public int heroID;

        public HeroItem()
        {
            type = ItemType.HeroCharacter;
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
