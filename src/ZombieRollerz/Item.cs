/*
 * Wraps a PlayFab catalog item. Init parses CustomData into a dictionary and reads the item type,
 * and the name, description and icon getters fall back from custom data to the text database and
 * then to the catalog fields. Items can be ordered by a fixed rank per type, and
 * SerializedItemData holds an item's fields as plain strings.
 */
using System.Collections.Generic;
using PlayFab.ClientModels;
using Sprite = UnityEngine.Sprite;
using Resources = UnityEngine.Resources;

namespace ZombieRollerz
{
    public abstract class Item : CatalogItem
    {
        protected ItemType type;

        protected Dictionary<string, string> customDataDictionary;

        public ItemType Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// Must run before the type or custom-data lookups are used. With empty CustomData the
        /// dictionary stays null and the getters skip it.
        /// </summary>
        public virtual void Init()
        {
            if (string.IsNullOrEmpty(CustomData))
            {
                return;
            }

            customDataDictionary = PlayFabManager.deserializeString(CustomData);

            string _value;
            if (customDataDictionary.TryGetValue("type", out _value))
            {
                // Only the "type" entry sets the type; the other entries are kept for the text
                // lookups.
                EnumExtensions.TryParseEnum(type, _value, out type);
            }
        }

        public virtual string GetDisplayName()
        {
            string _name = string.Empty;
            if (customDataDictionary != null && customDataDictionary.TryGetValue(Singleton<TextDatabase>.Instance.Key_ItemName, out _name))
            {
                return _name;
            }

            // Falls back to the text database entry for ItemId plus "_n", then to the catalog
            // DisplayName.
            if (!Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(ItemId + "_n", out _name))
            {
                _name = DisplayName;
            }

            return _name;
        }

        public UnityEngine.Sprite GetIconSprite()
        {
            if (string.IsNullOrEmpty(ItemImageUrl))
            {
                return null;
            }

            Sprite sprite = null;

            // Hero and badge icons load from Resources under Sprites/. Other items look in the
            // shared sprite list, then the map list, and get null if neither has the URL.
            if (this is HeroItem || this is BadgeItem)
            {
                return Resources.Load<Sprite>("Sprites/" + ItemImageUrl);
            }

            if (!Singleton<GlobalGameController>.Instance.spriteList_Shared.dictionary.TryGetValue(ItemImageUrl, out sprite))
            {
                Singleton<GlobalGameController>.Instance.spriteList_Map.dictionary.TryGetValue(ItemImageUrl, out sprite);
            }

            return sprite;
        }

        public virtual string GetDescription
        {
            get
            {
                string _name = string.Empty;
                if (customDataDictionary != null && customDataDictionary.TryGetValue(Singleton<TextDatabase>.Instance.Key_ItemDescription, out _name))
                {
                    return _name;
                }

                // Uses the same order as GetDisplayName, with the "_d" suffix and the catalog
                // Description.
                if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(ItemId + "_d", out _name))
                {
                    return _name;
                }

                return Description;
            }
        }

        public int CompareTo(Item y)
        {
            return CompareType(type, y.type);
        }

        /// <summary>
        /// Compares the ranks from getValue; for example, gold (1) against gems (2) returns -1, so
        /// gold sorts first.
        /// </summary>
        public int CompareType(ItemType x, ItemType y)
        {
            int _valueX = getValue(x);
            int _valueY = getValue(y);
            if (_valueX > _valueY)
            {
                return 1;
            }

            if (_valueX < _valueY)
            {
                return -1;
            }

            return 0;
        }

        public ItemType getType()
        {
            return type;
        }

        public static int getValue(ItemType it)
        {
            switch (it)
            {
                case ItemType.gold:
                    return 1;

                case ItemType.gems:
                    return 2;

                case ItemType.survivalTicket:
                    return 3;

                case ItemType.weeklyTicket:
                    return 4;

                case ItemType.vitality:
                    return 5;

                case ItemType.realMoney:
                    return 6;

                case ItemType.xpPotion:
                    return 7;

                case ItemType.powerupStone:
                    return 9;

                case ItemType.soulStone:
                    return 10;

                case ItemType.badge:
                    return 63;
            }

            // Types not listed rank 0 and so come before gold.
            return 0;
        }
    }

    [System.Serializable]
    public class SerializedItemData
    {
        public string itemClass;
        public string itemID;
        public string itemType;
        public string displayName;
        public string description;
        public string imageUrl;
        public string customData;

        /// <summary>
        /// Sets only the class, id and type; the other fields stay null until assigned.
        /// </summary>
        public SerializedItemData(string _class, string _id, string _type)
        {
            itemClass = _class;
            itemID = _id;
            itemType = _type;
        }
    }
}
