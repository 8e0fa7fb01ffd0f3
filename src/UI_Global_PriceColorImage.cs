using UnityEngine;

/// <summary>
/// The shared look of prices and elements: text colours and icons per currency code (GC gold,
/// GM gems, VT vitality, ST survival ticket, WT weekly ticket), the colour of a price the player
/// cannot pay, colours per element and button images per powerup genre (both by enum value).
/// </summary>
public class UI_Global_PriceColorImage : SingleInstance<UI_Global_PriceColorImage>
{
    public Color tooPoorColor = Color.red;
    public Color goldTextColor = Color.white;
    public Color gemTextColor = Color.white;
    public Color otherTextColor = Color.white;

    public Sprite goldImage;
    public Sprite gemImage;
    public Sprite vitImage;
    public Sprite sTicketImage;
    public Sprite wTicketImage;

    public Color[] elementColors;
    public Sprite[] puGenreImages;

    /// <summary>
    /// tooPoorColor when the player has less of the currency than the price, else the
    /// currency's own text colour. Real money ("RM") is paid through the store, never from the bank.
    /// </summary>
    public Color getColorFromCodePrice(string code, int price)
    {
        int owned;
        ItemType type = Singleton<PlayFabManager>.Instance.cCodeToCurrency(code);
        Singleton<GlobalGameController>.Instance.CurrentPlayer.bank.TryGetValue(type, out owned);
        if (code != "RM" && owned < price)
        {
            return tooPoorColor;
        }
        switch (code)
        {
            case "GC": return goldTextColor;
            case "GM": return gemTextColor;
            default: return otherTextColor;
        }
    }

    public Sprite getImageFromCode(string code)
    {
        switch (code)
        {
            case "GC": return goldImage;
            case "GM": return gemImage;
            case "VT": return vitImage;
            case "ST": return sTicketImage;
            case "WT": return wTicketImage;
            default: return null;
        }
    }

    public Color elementColor(ElementType element)
    {
        return elementColors[(int)element];
    }

    public Sprite puGenreToButtonImage(PowerUp.Genre genre)
    {
        return puGenreImages[(int)genre];
    }
}
