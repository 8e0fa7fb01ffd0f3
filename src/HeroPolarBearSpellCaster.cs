using UnityEngine;

/// <summary>
/// The polar bear's casting, driven by its animation: it takes a bottle in hand, throws it ahead
/// (the bottle flies as ammo of the hero), and jumps.
/// </summary>
public class HeroPolarBearSpellCaster : HeroSpellCaster
{
    public GameObject bottleInHand;
    public GameObject bottlePrefab;
    public float throwDistance = 10f;
    public float throwSpeed = 15f;
    public float throwHeight = 3f;
    public ParticleSystem fx_jump;

    public void TakeBottle()
    {
        if (bottleInHand != null)
            bottleInHand.SetActive(true);
    }

    public void ThrowBottle()
    {
        Vector3 from = transform.position;
        if (bottleInHand != null)
        {
            from = bottleInHand.transform.position;
            bottleInHand.SetActive(false);
        }
        if (bottlePrefab == null)
            return;
        GameObject bottle = Instantiate(bottlePrefab, from, Quaternion.identity);
        IAmmo ammo = bottle.GetComponent<IAmmo>();
        if (ammo != null)
        {
            ammo.SetOwner(hero);
            ammo.MoveTo(transform.position + transform.forward * throwDistance, throwSpeed, throwHeight);
        }
    }

    public void OnJumpStart()
    {
        if (fx_jump != null)
            fx_jump.Play();
    }
}
