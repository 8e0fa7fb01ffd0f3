/*
 * The three nested classes give different names to indexes taken from CharacterAttributeName, so
 * several constants share one value: Type.ATTACK, Id.ATK and AttributeType.phyAtk are all the
 * Attack index. Being const, each value is compiled into the code that uses it.
 */
namespace Kingdom
{
    /// <summary>
    /// Attribute indexes for Character.GetAttribute, grouped as damage calculation (Type), zombie
    /// setup (Id) and equipment (AttributeType) name them.
    /// </summary>
    public static class Attribute
    {
        public static class Type
        {
            public const int ATTACK = (int)CharacterAttributeName.Attack;
            public const int ELEMENTAL_ATTACK = (int)CharacterAttributeName.ElementAttack;
            /// <summary>
            /// DEFENCE, DEF and Defence all name the Armor index.
            /// </summary>
            public const int DEFENCE = (int)CharacterAttributeName.Armor;
            public const int CRIT_CHANCE = (int)CharacterAttributeName.CritChance;
            public const int CRIT_DAMAGE = (int)CharacterAttributeName.CritDamage;
        }

        public static class Id
        {
            public const int MAX_HP = (int)CharacterAttributeName.Health;
            public const int ATK = (int)CharacterAttributeName.Attack;
            public const int ELE_ATK = (int)CharacterAttributeName.ElementAttack;
            /// <summary>
            /// SPEED and AttributeType.Speed both read MovementSpeed.
            /// </summary>
            public const int SPEED = (int)CharacterAttributeName.MovementSpeed;
            public const int DEF = (int)CharacterAttributeName.Armor;
        }

        public static class AttributeType
        {
            public const int phyAtk = (int)CharacterAttributeName.Attack;
            public const int Speed = (int)CharacterAttributeName.MovementSpeed;
            public const int Defence = (int)CharacterAttributeName.Armor;
        }
    }
}
