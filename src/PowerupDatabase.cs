/*
 * Serves as the XML root for powerup definitions, with pool written as a Pool element of Powerup
 * items and path naming the file under Assets/Resources that the loaders read and the exporters
 * write.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

[XmlRootAttribute("PowerupDatabase")]
public class PowerupDatabase
{
	[XmlArrayAttribute("Pool")]
	[XmlArrayItemAttribute("Powerup")]
	//powerups to be indexed
	public List<PowerUp.Attributes> pool = new List<PowerUp.Attributes>();

	//constructor
	public PowerupDatabase()
	{
		pool = new List<PowerUp.Attributes>();
	}

	//path to where the powerups are stored
	public static string path = string.Format("{0}Data/Powerups/PowerupDatabase.xml", "Assets/Resources/");
}
