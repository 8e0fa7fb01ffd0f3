using UnityEngine;
using System.Collections.Generic;
using ZombieRollerz;

public class ResearchMaker : MonoBehaviour {
    public List<ResearchData> researchs;
    ResearchDatabase researchDatabase;
    ConfigurationDataRaw m_Configuration;

    /// <summary>
    /// load research database from path: ResearchDatabase.path
    /// </summary>
    public void LoadResearchDatabase()
    {
        if (Application.isPlaying)
        {
            this.m_Configuration = new ConfigurationDataRaw();
            string urlresearch = "https://files.example/StreamingAssets/Research/ResearchDatabase.xml";

            LoadAsset("research", urlresearch, GetDataFilePathOnCurrentDevice(ResearchDatabase.path));
            // The text is fetched back under the same "research" name that LoadAsset stored it
            // under.
            string rcontent = this.m_Configuration.GetConfigurationFile("research");
            researchDatabase = XMLIO.Deserialization<ResearchDatabase>(rcontent);
        }
        else
        {
            researchDatabase = XMLIO.Load<ResearchDatabase>(ResearchDatabase.path);
        }

        // A failed load returns early and keeps the previous researchs list.
        if (researchDatabase == null)
        {
            Debug.LogError("Failed to load research database at path: " + ResearchDatabase.path);
            return;
        }
        researchs = researchDatabase.pool;
    }

    /// <summary>
    /// save research database into path: ResearchDatabase.path
    /// </summary>
    public void SaveResearchDatabase()
    {
        // Whether or not a database was loaded, the current researchs list is what gets written.
        if (researchDatabase != null)
        {
            researchDatabase.pool = researchs;
            XMLIO.Export<ResearchDatabase>(researchDatabase, ResearchDatabase.path);
        }
        else
        {
            researchDatabase = new ResearchDatabase();
            researchDatabase.pool = researchs;
            XMLIO.Export<ResearchDatabase>(researchDatabase, ResearchDatabase.path);
        }
    }

    private string GetDataFilePathOnCurrentDevice(string path)
    {
        return "file://" + path;
    }

    private void LoadAsset(string name, string url, string localPath)
    {
        // The text is read once the request has finished and stored under name.
        using (WWW reader = new WWW(localPath))
        {
            while (!reader.isDone) { }

            // Dictionary.Add throws if the name is already stored. LoadResearchDatabase creates a
            // fresh ConfigurationDataRaw each time, so repeated loads don't collide.
            this.m_Configuration.files.Add(name, reader.text);
        }
    }
}
