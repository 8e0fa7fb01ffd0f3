/*
 * Opening runs as a coroutine: OnHit returns if the chest is already open, otherwise hides the
 * hint and starts OnOpen. OnOpen marks the chest opened, plays the open animation and sound, and
 * asks an IDropItem on the same object for a drop. It then reports that drop, waits disappearDelay
 * seconds, reports the disappearance and deactivates the object. OnEnable clears both flags and
 * hides the hint, so a reactivated chest can be opened again.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// A treasure chest: once landed it opens when a ball hits it (while openOnHit), drops its item,
/// and disappears disappearDelay seconds later.
/// </summary>
public class TreasureLogic : MonoBehaviour, IBallHit
{
    public bool openOnHit = true;
    public Animator chestAnimator;
    public GameObject uiHint;
    public AudioClip sfx_Pressed;
    public AudioClip sfx_Open;
    public float disappearDelay = 2f;

    public System.Action<TreasureLogic> delegateOnTreasureChestLand;
    public System.Action<TreasureLogic> delegateOnTreasureDisappeared;
    /// <summary>
    /// Told the chest and the item it dropped (null for none).
    /// </summary>
    public System.Action<GameObject, GameObject> delgateOnTreasureOpened;

    protected bool isOpened;
    protected bool onHitForOnce;
    protected AudioSource m_Audio;

    protected virtual void Awake()
    {
        m_Audio = GetComponent<AudioSource>();
        if (chestAnimator == null)
            chestAnimator = GetComponentInChildren<Animator>();
    }

    protected virtual void OnEnable()
    {
        isOpened = false;
        onHitForOnce = false;
        HideUIHint();
    }

    /// <summary>
    /// Called when the chest's fall ends.
    /// </summary>
    public virtual void OnLand()
    {
        if (delegateOnTreasureChestLand != null)
            delegateOnTreasureChestLand(this);
    }

    public void OnBallHit(Collider ball, Vector3 position)
    {
        if (openOnHit)
            OnHit();
    }

    public virtual void OnHit()
    {
        // isOpened is set in OnOpen's first step, which runs inside StartCoroutine before it
        // returns, so a second hit in the same frame already stops here.
        if (isOpened)
            return;
        onHitForOnce = true;
        HideUIHint();
        StartCoroutine(OnOpen());
    }

    protected IEnumerator OnOpen()
    {
        isOpened = true;
        if (chestAnimator != null)
            chestAnimator.Play("Open", -1, 0f);
        if (m_Audio != null && sfx_Open != null)
            AudioManager.PlayAudio(m_Audio, sfx_Open);
        IDropItem dropItem = GetComponent<IDropItem>();
        GameObject droppedItem = dropItem != null ? dropItem.DropItemOnDeath() : null;
        if (delgateOnTreasureOpened != null)
            delgateOnTreasureOpened(gameObject, droppedItem);
        // WaitForSeconds follows Time.timeScale, so a slowed game delays the disappearance and a
        // paused game holds it.
        yield return new WaitForSeconds(disappearDelay);
        if (delegateOnTreasureDisappeared != null)
            delegateOnTreasureDisappeared(this);
        gameObject.SetActive(false);
    }

    protected void ShowUIHint()
    {
        if (uiHint != null)
            uiHint.SetActive(true);
    }

    protected void HideUIHint()
    {
        if (uiHint != null)
            uiHint.SetActive(false);
    }
}
