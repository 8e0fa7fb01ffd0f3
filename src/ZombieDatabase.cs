/*
 * XML-mapped list of zombie definitions, with a lookup by name.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// A database containing zombie data.
/// </summary>
[XmlRoot("ZombieDatabase")]
public class ZombieDatabase {

    [XmlArray("Pool")]
    [XmlArrayItem("Zombie")]
    public List<ZombieData> pool = new List<ZombieData>();

    public ZombieDatabase()
    {
        this.pool = new List<ZombieData>();
    }
    
    public ZombieData Find(string name) {
        for (int i = 0; i < pool.Count; i++) {
            ZombieData zr = pool[i];
            
            // Linear scan with case-sensitive exact equality that returns the first match, or
            // null.
            if (zr.name.Equals(name)) {

                return zr;
            }
        }
        
        return null;
    }

    public static string path = "Assets/Resources/" + string.Format("Data/Zombie/ZombieDatabase.json");
}
