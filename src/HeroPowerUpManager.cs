using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Makes the power-up objects of the battle: one new instance of the prefab of a genre each time
/// a hero's ball (or a clone of it) takes that power-up.
/// </summary>
public class HeroPowerUpManager : MonoBehaviour
{
    public List<PowerUp> powerupPrefabs = new List<PowerUp>();

    /// <summary>
    /// Null for Genre.none or a genre without a prefab.
    /// </summary>
    public PowerUp GetPowerupInstance(PowerUp.Genre genre)
    {
        if (genre == PowerUp.Genre.none)
            return null;
        PowerUp prefab = powerupPrefabs.Find(p => p != null && p.genre == genre);
        if (prefab == null)
            return null;
        return Instantiate(prefab, transform);
    }
}
