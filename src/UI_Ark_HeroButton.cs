using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A hero's button in the hero panel and the prebattle deck: icon, level, stars, powerup, borrowed
/// (friend) and level shields, a check mark; an empty slot holds a hero without name. It quivers
/// while it may be replaced.
/// </summary>
public class UI_Ark_HeroButton : MonoBehaviour
{
    public Image heroIcon;
    public Image powerupImage;
    public Image checkMarkImage;
    public TextMeshProUGUI HeroLevelTMP;
    public GameObject levelShieldObject;
    public GameObject friendShieldObject;
    public GameObject[] stars;
    public bool displayStars;
    public float quiverAngle = 5f;
    public float quiverSpeed = 30f;

    public int myID;
    public UI_HeroInformationPanel.infoType myType;
    public Hero myHero = new Hero(null);

    private bool quivering;

    /// <summary>
    /// Shows the player's hero of the id, or the game's hero of that id when the player lacks it.
    /// </summary>
    public void loadHero(int id, UI_HeroInformationPanel.infoType type)
    {
        myID = id;
        myType = type;
        myHero = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.GetHero(id) ?? Singleton<HeroPool>.Instance.GetHero(id);
        heroIcon.gameObject.SetActive(true);
        heroIcon.sprite = myHero.Icon;
        HeroLevelTMP.text = myHero.Level.ToString();
        levelShieldObject.SetActive(true);
        friendShieldObject.SetActive(myHero.IsBorrowed);
        for (int i = 0; i < stars.Length; i++)
        {
            stars[i].SetActive(displayStars && i < myHero.Star);
        }
        setHiddenHero(false);
    }

    /// <summary>
    /// Loads the hero just put into the deck, and pops it.
    /// </summary>
    public void loadHeroReplacer(int id, UI_HeroInformationPanel.infoType type)
    {
        loadHero(id, type);
        UISpritePop pop = GetComponent<UISpritePop>();
        if (pop != null)
        {
            pop.Pop();
        }
    }

    public void setEmpty()
    {
        myID = 0;
        myHero = new Hero(null);
        heroIcon.gameObject.SetActive(false);
        levelShieldObject.SetActive(false);
        friendShieldObject.SetActive(false);
        setPowerup();
    }

    /// <summary>
    /// A hero not found yet shows as a dark silhouette.
    /// </summary>
    public void setHiddenHero(bool hidden)
    {
        heroIcon.color = hidden ? Color.black : Color.white;
    }

    public void setPowerup(PowerupMetaData powerup)
    {
        myHero.powerupData = powerup;
        setPowerup();
    }

    public void setPowerup()
    {
        bool hasPowerup = myHero.powerupData != null && myHero.powerupData.genre != PowerUp.Genre.none;
        powerupImage.gameObject.SetActive(hasPowerup);
        if (hasPowerup)
        {
            powerupImage.sprite = SingleInstance<UI_Global_PriceColorImage>.Instance.puGenreToButtonImage(myHero.powerupData.genre);
        }
    }

    public void beginQuiver()
    {
        quivering = true;
    }

    public void endQuiver()
    {
        quivering = false;
        transform.localRotation = Quaternion.identity;
    }

    void Update()
    {
        if (quivering)
        {
            transform.localRotation = Quaternion.Euler(0f, 0f, Mathf.Sin(Time.unscaledTime * quiverSpeed) * quiverAngle);
        }
    }
}
