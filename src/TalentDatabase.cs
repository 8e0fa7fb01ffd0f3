/*
 * Serializable container for talent data, whose list serializes as talents_data_list with data
 * items, plus a static asset path under Resources.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;

public class TalentDatabase
{
    // List
    [XmlArray("talents_data_list"), XmlArrayItem("data")]
    public List<Talent.SerializedData> talentsData = new List<Talent.SerializedData>();

    public static string path = "Assets/Resources/" + string.Format("Data/Hero/Talents.json");
}
