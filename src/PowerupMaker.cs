/*
 * Gives the editor a way to load and save powerup definitions, following the same pattern as
 * ZombieMaker but with XMLIO. In play mode the file at PowerupDatabase.path is read into a fresh
 * ConfigurationDataRaw under the key "powerup" and deserialized from that text. In the editor,
 * XMLIO.Load reads the path directly. The loaded pool is exposed as powerups for editing.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

public class PowerupMaker : MonoBehaviour
{
	public List<PowerUp.Attributes>	powerups;

	public PowerUp.Attributes myAttr;

	private PowerupDatabase powerupDatabase;
	private ConfigurationDataRaw m_Configuration;

	/// <summary>
	/// Because the configuration object is new on each call, the "powerup" key is added to an empty
	/// lookup every time.
	/// </summary>
	public void LoadPowerupDatabase()
	{
		if (Application.isPlaying)
		{
			m_Configuration = new ConfigurationDataRaw ();

			string remotePath = "https://files.example/StreamingAssets/Powerups/PowerupDatabase.xml";
			LoadAsset ("powerup", remotePath, GetDataFilePathOnCurrentDevice (PowerupDatabase.path));

			string configData = m_Configuration.GetConfigurationFile ("powerup");
			powerupDatabase = XMLIO.Deserialization<PowerupDatabase>(configData);
		}
		else
		{
			//a method to deserailize the XML
			powerupDatabase = XMLIO.Load<PowerupDatabase>(PowerupDatabase.path);
		}

		//error check
		if(powerupDatabase == null)
		{
			Debug.LogError("Failed to load powerup database at path: " + PowerupDatabase.path);
			return;
		}

		//index each type of power up
		powerups = powerupDatabase.pool;

	}


	/// <summary>
	/// Copies powerups back into the pool before exporting, so a list replaced in the inspector is
	/// the one that gets written.
	/// </summary>
	public void SavePowerupDatabase()
	{
		//if there is a database
		if(powerupDatabase != null)
		{
			//set the database to our list
			powerupDatabase.pool = powerups;
			//export it as an XML
			XMLIO.Export<PowerupDatabase>(powerupDatabase, PowerupDatabase.path);
		}
	}

	//returns the path of the data file on this device
	string GetDataFilePathOnCurrentDevice(string path)
	{
		string prefix = "file://";
		return prefix + path;
	}

	//the function that will load our data
	//we need to pass in a name we can use to access this data later
	//the url we want to download from
	//and a local path that will be read on this device
	void LoadAsset(string name, string url, string localPath)
	{
		//declare a www and assign it to the file we want to load
		WWW www = new WWW (localPath);
		while (!www.isDone) { }

		//assign the xml configuration data to our dictionary lookup
		m_Configuration.files.Add (name, www.text);
		www.Dispose ();
	}
}
