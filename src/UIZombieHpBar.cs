/*
 * Health bar for an enemy that shows rank through two icons and can reveal a separate special bar.
 * OnEnable hides the special bar and both icons, so a reused bar returns to the base look until
 * SetTier is called again. curTier keeps the last tier set and backs the Tier property.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIZombieHpBar : MonoBehaviour, IEvolvable
{
    public Image icon_elite;
    public Image icon_master;    
    public DamagableObjectHPBar bar_hp;
    public UIBar bar_special;
    
    protected int curTier;
    /// <summary>
    /// Defaults to 3, which matches the highest tier that SetTier draws an icon for.
    /// </summary>
    protected int maxTier = 3;

    void Awake()
    {
        if(bar_hp == null)
        {
            bar_hp = GetComponentInChildren<DamagableObjectHPBar>();
        }
    }

    void OnEnable()
    {
        ShowSpecialBar(false);
        if(icon_elite != null)
        {
            icon_elite.enabled = false;
        }
        if (icon_master != null)
        {
            icon_master.enabled = false;
        }
    }

    public void ShowSpecialBar(bool show)
    {
        // SetActive is called only when the bar's state would actually change.
        if(bar_special != null && bar_special.gameObject.activeSelf != show)
        { 
            bar_special.gameObject.SetActive(show);
        }
    }


    /// <summary>
    /// Tier 1 hides both icons, 2 shows only the elite icon, and 3 shows only the master icon. Any
    /// other value is stored in curTier but leaves the icons as they are.
    /// </summary>
    public virtual void SetTier(int _tier)
    {
        curTier = _tier;
        if (_tier == 1)
        {
            icon_master.enabled = icon_elite.enabled = false;
        }
        else if (_tier == 2)
        {
            icon_elite.enabled = true;
            icon_master.enabled = false;

        }
        else if(_tier == 3)
        {
            icon_elite.enabled = false;
            icon_master.enabled = true;
        }
    }

    public int Tier
    {
        get
        {
            return curTier;
        }
    }

    public int MaxTier
    {
        get
        {
            return maxTier;
        }
        set
        {
            maxTier = value;
        }
    }
}
