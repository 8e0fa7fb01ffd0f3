using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A character that wears equipment (shields): equipment put on it is listed in Equipoments until
/// the character is disabled, and effects can take it all off and put it back.
/// </summary>
public class EquipmentOwner : MonoBehaviour, IEquipmentOwner
{
    protected List<ShieldLogic> equipments = new List<ShieldLogic>();

    public List<ShieldLogic> Equipoments { get { return equipments; } }

    protected virtual void Awake()
    {
        equipments.Clear();
    }

    public virtual void OnEnable()
    {
        equipments.Clear();
    }

    public virtual void OnDisable()
    {
        UnequipAll();
        equipments.Clear();
    }

    public void Equip(IEquipable equipable)
    {
        ShieldLogic shield = equipable as ShieldLogic;
        if (shield == null)
            return;
        shield.Equip(this, gameObject);
        if (!equipments.Contains(shield))
            equipments.Add(shield);
    }

    public void UnequipAll()
    {
        for (int i = 0; i < equipments.Count; i++)
        {
            equipments[i].Unequip();
        }
    }

    public void EquipAll()
    {
        for (int i = 0; i < equipments.Count; i++)
        {
            equipments[i].Equip(this, gameObject);
        }
    }
}
