/*
 * Loads the "talent" configuration file as JSON into a TalentDatabase and builds one Talent per
 * entry by reflection. Each object is an instance of the type named by the entry's className, made
 * through a constructor that takes the entry's SerializedData. Init must run before GetTalent,
 * which searches the built list by data.name. DuplicateTalent makes a new instance of an existing
 * talent's type from its data, so the copy has its own runtime fields.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public class TalentPool : Singleton<TalentPool>
{
    protected TalentPool()
    {
    }

    TalentDatabase m_TalentDatabase;
    public TalentDatabase Database
    {
        get
        {
            return this.m_TalentDatabase;
        }
    }

    public List<Talent> talents;

    public void Init()
    {
        string jsonFile = Singleton<GlobalGameController>.Instance.m_Configuration.GetConfigurationFile("talent");

        m_TalentDatabase = JsonIO.Deserialization<TalentDatabase>(jsonFile);

        talents = new List<Talent>(m_TalentDatabase.talentsData.Count);

        for (int i = 0; i < m_TalentDatabase.talentsData.Count; i++)
        {
            Talent talent = CreateTalentFromName(Database.talentsData[i]);

            // Entries that yield no talent are left out, such as a tier of 99 or an unknown class
            // name, so the list can be shorter than the data.
            if (talent != null)
            {
                talents.Add(talent);
            }
        }
    }

    public Talent GetTalent(string name)
    {
        // Returns the first talent whose name matches exactly, or null when none does.
        int index = talents.FindIndex((Talent t) => { return t.data.name.Equals(name); });
        if (index > -1)
        {
            return talents[index];
        }
        return null;
    }

    public static Talent CreateTalentFromName(Talent.SerializedData data)
    {
        if (data.prerequisiteTier >= 99)
        {
            return null;
        }

        Type t = Type.GetType(data.className);
        // Type.GetType returns null for a name it cannot resolve, and IsAssignableFrom(null) is
        // false, so such names give null instead of an exception.
        if (typeof(Talent).IsAssignableFrom(t))
        {
            // create instance
            try
            {
                // Only a missing constructor that takes SerializedData is caught and logged. Other
                // constructor exceptions propagate.
                object instance = Activator.CreateInstance(t, data);
                return (Talent)instance;
            }
            catch (MissingMethodException e)
            {
                Debug.LogErrorFormat("Failed to create talent {0} of Type {1}, exception {2}", data.name, data.className, e);
                return null;
            }
        }
        return null;
    }

    public static Talent DuplicateTalent(Talent source)
    {
        if (source == null)
        {
            return null;
        }

        Type t = source.GetType();

        if (typeof(Talent).IsAssignableFrom(t))
        {
            // create instance
            try
            {
                object instance = Activator.CreateInstance(t, source.data);
                return (Talent)instance;
            }
            catch (MissingMethodException e)
            {
                Debug.LogErrorFormat("Failed to create talent {0} of Type {1}, exception {2}", source.data.name, source.data.className, e);
                return null;
            }
        }
        return null;
    }
}
