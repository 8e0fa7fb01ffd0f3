using UnityEngine;

/// <summary>
/// A hat holding a bomb on a character's head. When the carrier dies the bomb falls to the ground
/// where the carrier stood and the hat is put away.
/// </summary>
public class WatermelonHat : MonoBehaviour
{
    protected GameObject bomb;
    protected DamagableLogic carrierHealth;

    public void InstallBomb(GameObject carrier, GameObject _bomb, DamagableLogic _carrierHealth, Transform hatAnchor)
    {
        bomb = _bomb;
        carrierHealth = _carrierHealth;
        transform.SetParent(hatAnchor);
        transform.localPosition = Vector3.zero;
        if (bomb != null)
        {
            bomb.transform.SetParent(transform);
            bomb.transform.localPosition = Vector3.zero;
        }
        if (carrierHealth != null)
            carrierHealth.delegateOnDeath += HandleOnCarrierDeath;
    }

    void HandleOnCarrierDeath(DamagableLogic carrier)
    {
        carrier.delegateOnDeath -= HandleOnCarrierDeath;
        if (bomb != null)
        {
            Vector3 position = carrier.transform.position;
            position.y = 0f;
            bomb.transform.SetParent(null);
            bomb.transform.position = position;
            bomb = null;
        }
        carrierHealth = null;
        transform.SetParent(null);
        gameObject.SetActive(false);
    }

    void OnDisable()
    {
        if (carrierHealth != null)
            carrierHealth.delegateOnDeath -= HandleOnCarrierDeath;
        carrierHealth = null;
    }
}
