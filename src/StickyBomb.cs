using UnityEngine;

/// <summary>
/// A bomb meant to stick on a target's hat: once installed it rides along with the hat, and when
/// the hat is taken it drops and lands where it was spawned. Either way it is armed.
/// </summary>
public class StickyBomb : GenericBomb
{
    public void OnInstalled()
    {
        if (m_Rigidbody != null)
        {
            m_Rigidbody.isKinematic = true;
            m_Rigidbody.velocity = Vector3.zero;
        }
        SetActive(true);
    }

    public void OnInstallFailed()
    {
        if (m_Rigidbody != null)
            m_Rigidbody.isKinematic = false;
        SetActive(true);
    }
}
