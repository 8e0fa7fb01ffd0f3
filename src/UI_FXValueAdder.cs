using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows what the player just got on the map: "+amount" with the currency's icon where it was
/// claimed, gone after lifetime seconds.
/// </summary>
public class UI_FXValueAdder : MonoBehaviour
{
    public GameObject amountPrefab;
    public float lifetime = 1f;

    public void createAmount(ItemType type, int amount, Vector3 position)
    {
        GameObject fx = Instantiate(amountPrefab, transform);
        fx.transform.position = position;
        fx.GetComponentInChildren<Text>().text = "+" + amount;
        Image icon = fx.GetComponentInChildren<Image>();
        if (icon != null)
        {
            icon.sprite = SingleInstance<UI_Global_PriceColorImage>.Instance.getImageFromCode(PlayFabManager.ItemTypeToVirtualCurrency(type));
        }
        Destroy(fx, lifetime);
    }
}
