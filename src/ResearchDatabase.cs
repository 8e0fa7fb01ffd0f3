using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// XML root of the research definitions, the "research" configuration file.
/// </summary>
[XmlRoot("ResearchDatabase")]
public class ResearchDatabase
{
    [XmlArray("Pool")]
    [XmlArrayItem("Research")]
    public List<ResearchData> pool = new List<ResearchData>();

    public static string path = "Assets/Resources/Data/Research/ResearchDatabase.xml";
}
