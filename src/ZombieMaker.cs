/*
 * Loads zombie definitions into the zombies list. In play mode, LoadAsset reads the file at
 * ZombieDatabase.path into a new ConfigurationDataRaw under the key "zombie", and JsonIO
 * deserializes that text. In the editor, JsonIO reads the file directly. SaveDatabase writes the
 * loaded database back to the same path.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

public class ZombieMaker : MonoBehaviour
{
	public ZombieData.ZombieCardStructure quickStruct;
	public string name;
	public int tier;

	public List<float> modelOffsets;
	public List<float> tierScales;

	public List<ZombieData> zombies;

	private ZombieDatabase database;
	private Dictionary<string, List<GameObject>> zombieInstanceDictionary;
	private ConfigurationDataRaw m_Configuration;

	private string templateZombieName = "Template";



	/// <summary>
	/// A new configuration object is created on each call, so the "zombie" key is added to a fresh
	/// lookup every time. zombies refers to the same list as database.pool, so edits made through
	/// it are included in SaveDatabase.
	/// </summary>
	public void LoadDatabase()
	{
		if (Application.isPlaying)
		{
			m_Configuration = new ConfigurationDataRaw ();

			string remotePath = "https://files.example/StreamingAssets/Zombies/ZombieDatabase.xml";
			LoadAsset ("zombie", remotePath, GetDataFilePathOnCurrentDevice (ZombieDatabase.path));

			string configData = m_Configuration.GetConfigurationFile ("zombie");
			database = JsonIO.Deserialization<ZombieDatabase> (configData);
		}
		else
		{
			database = JsonIO.Deserialization<ZombieDatabase>(JsonIO.ImportJsonFromFile(ZombieDatabase.path));
		}
		if (database == null)
		{
			Debug.LogError("Failed to load zombie database at path: " + ZombieDatabase.path);
			return;
		}

		zombies = database.pool;
	}

	/// <summary>
	/// Does nothing until a database has been loaded.
	/// </summary>
	public void SaveDatabase()
	{
    if (database != null) 
		{
			JsonIO.ExportObjectToJsonFile(database, ZombieDatabase.path, true);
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

		//assign the configuration data to our dictionary lookup
		m_Configuration.files.Add (name, www.text);
		www.Dispose ();



	}
}
