/*
 * Base for hero talents, built around a SerializedData record that subclasses fill from their
 * constructors. Subclasses parse param_1 to param_3 into their own settings. The icon is loaded
 * from Resources on first request and kept until ClearIcon unloads it. The description comes from
 * the text database under the class name plus "_d", falling back to descriptionRaw. Select,
 * Deselect and Clear do nothing here and are hooks for subclasses.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ScriptableObject is not used due to convenience of performance improvement
/// </summary>
public class Talent {

    public enum Type {
        ballMod, skill, passive
    }

    [System.Serializable]
    public struct SerializedData {
        public string name;
        public string className;
        public Type type;
        public int hero_id;
        public int prerequisiteTier;
        public string ui_icon_path;

        public string param_1;
        public string param_2;
        public string param_3;
        public string descriptionRaw;

        public List<AttributeTendency> attributeTendency;

        /// <summary>
        /// Defaults for a new entry: a ballMod talent for hero 10001 at tier 1, with empty params
        /// and no attribute tendencies.
        /// </summary>
        public SerializedData(string _name) {
            name = _name;
            className = "Talent";
            type = Type.ballMod;
            hero_id = 10001;
            prerequisiteTier = 1;
            ui_icon_path = "UI_heroview_details_skill_fire01";
            param_1 = string.Empty;
            param_2 = string.Empty;
            param_3 = string.Empty;
            descriptionRaw = "description";
            attributeTendency = null;
        }
    }

    public bool isActivated = false;
    public Talent.SerializedData data;
    protected Sprite icon;


    #region Utility
    public Sprite GetIcon()
    {
        if (icon == null)
        {
            // The path is "Sprites/" plus ui_icon_path. A failed load leaves icon null, so the
            // next call tries again.
            icon = Resources.Load<Sprite>("Sprites/" + data.ui_icon_path);
        }

        return icon;
    }

    public void ClearIcon()
    {
        if (icon != null) {
            Resources.UnloadAsset(icon);
        }
        icon = null;
    }

    public virtual string GetDescription()
    {
        string desc;
        if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(data.className + "_d", out desc)) {
            return desc;
        }

        return data.descriptionRaw;
    }

    /// <summary>
    /// Check before pick a talent, only for tier and other condition.
    /// </summary>
    /// <returns></returns>
    public virtual bool CheckPrerequisite(Hero hero)
    {
        // A missing hero is logged and fails the check.
        if (hero == null) {
            Debug.LogError("The variable: hero is not assigned.");
            return false;
        }

        return hero.Tier >= data.prerequisiteTier;
    }

    #endregion

    #region Working Process
    public virtual void Select(Hero hero) {}
    public virtual void Deselect(Hero hero) {}
    public virtual void Clear() { }

    #endregion

}
