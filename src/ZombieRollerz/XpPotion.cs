namespace ZombieRollerz
{
    /// <summary>
    /// Stackable potion giving a hero xp; custom data "xp" sets the amount and "grade" the grade
    /// rewards name it by.
    /// </summary>
    public class XpPotion : Item
    {
        public int xp;
        public int grade;

        public XpPotion()
        {
            type = ItemType.xpPotion;
        }

        public override void Init()
        {
            base.Init();
            string value;
            if (customDataDictionary == null)
            {
                return;
            }
            if (customDataDictionary.TryGetValue("xp", out value))
            {
                int.TryParse(value, out xp);
            }
            if (customDataDictionary.TryGetValue("grade", out value))
            {
                int.TryParse(value, out grade);
            }
        }

        public void Use(Hero hero)
        {
            hero.CurXP += xp;
        }
    }
}
