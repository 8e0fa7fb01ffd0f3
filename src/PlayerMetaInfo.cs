using System.Collections.Generic;

/// <summary>
/// Settings kept on the device beside the save: language, login method and account ids, and the
/// counters of the promotion offers. PlayerSaveIO reads and writes it.
/// </summary>
[System.Serializable]
public class PlayerMetaInfo
{
    public enum LoginMethod
    {
        deviceId,
        nativeSocial
    }

    public Language language = Language.enUS;
    public bool autoAssignedLanguage;
    public LoginMethod loginMethod = LoginMethod.deviceId;
    /// <summary>
    /// Older flags for the login method, read once by PlayerSaveIO.LoadMeta.
    /// </summary>
    public bool useSocialAccount;
    public bool useDeviceId;
    public string savedID = string.Empty;
    public string savedUsername = string.Empty;
    public uint localUserTitleDataVersion;
    /// <summary>
    /// Seconds since 1970 when the account was created, and the play time spent since.
    /// </summary>
    public double realTimeCreation = (System.DateTime.Now - new System.DateTime(1970, 1, 1)).TotalSeconds;
    public float timeInvestment;
    public List<string> analyticToggleList = new List<string>();
    public List<string> playerEventActivityHistoryList = new List<string>();
    /// <summary>
    /// Id of the last borrowed hero that expired, 0 for none.
    /// </summary>
    public int expiredBorrowedHero;
    public bool showHeroStoneDot = true;
    public int promotion_playerLoseAmount;
    public bool promotion_FirstPaymentPoint;
    public bool promotion_SecondPaymentPoint;
    public bool promotion_ThirdPaymentPoint;
    public float[] promotionConditionList;
}
