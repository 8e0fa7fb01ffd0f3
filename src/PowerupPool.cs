/*
 * Holds the powerup definitions at run time. Init deserializes the "powerup" file text that
 * GlobalGameController's configuration already holds, so that configuration must be loaded first.
 * Init copies the pool into its own list, so edits to powerups do not reach the database that
 * SavePowerupDatabase exports.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

public class PowerupPool : Singleton<PowerupPool>
{
	public List<PowerUp.Attributes> powerups;

	private PowerupDatabase powerupDatabase;
	protected PowerupPool(){}

	public void Init()
	{
		LoadPowerupDatabase();

		//index each type of power up
		powerups = powerupDatabase != null ? new List<PowerUp.Attributes> (powerupDatabase.pool) : new List<PowerUp.Attributes> ();

		transform.position = Vector3.one * 999;
	}

	/// <summary>
	/// Searches in list order, so the first entry with a matching genre wins; when none matches, it
	/// returns Attributes.Empty.
	/// </summary>
	public PowerUp.Attributes getPowerup(PowerUp.Genre genre)
	{
		foreach (PowerUp.Attributes p in powerups)
		{
			if (p.genre == genre)
				return p;
		}

		return PowerUp.Attributes.Empty;
	}
		
	public void LoadPowerupDatabase()
	{
		//a method to deserailize the XML
		string configData = Singleton<GlobalGameController>.Instance.m_Configuration.GetConfigurationFile ("powerup");
		powerupDatabase = XMLIO.Deserialization<PowerupDatabase>(configData);

		//error check
		if(powerupDatabase == null)
		{
			Debug.LogError("Failed to load powerup database at path: " + PowerupDatabase.path);
		}

	}


	public void SavePowerupDatabase()
	{
		//if there is a database
		if(powerupDatabase != null)
		{
			//export it as an XML
			XMLIO.Export<PowerupDatabase>(powerupDatabase, PowerupDatabase.path);
		}
	}
}
