/*
 * Plays the reveal of a single gacha pull: the side items fly one at a time from the gacha ball
 * into slots, then the primary reward flies in and is revealed. The primary reward is a hero if
 * one is among the items, otherwise the rolled skill, and an already owned skill can be swapped
 * for its dust reward. Each spawn waits on a handshake: the coroutine starts the ball animation,
 * then polls canSpawnObject, which the animation's half- or full-opened event sets and the
 * coroutine clears again. showPanel subscribes those events and hidePanel unsubscribes them and
 * resets the per-pull state. skipAnimation stops the running coroutines and builds the final state
 * at once, and a later press closes the panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ZombieRollerz;

public class UI_GachaRewardPanel : SingleInstance<UI_GachaRewardPanel>
{
    /// <summary>
    /// Effects and slot for the dust reward that replaces an already owned skill in a single pull.
    /// </summary>
    [Header("Duplicate Loot")]
    public GameObject duplicateLootDustExplosion;

    public GameObject duplicateLootGoldExplosion;

    public GameObject duplciateLootGemExplosion;

    /// <summary>
    /// Before any reveal, beginLootAnimation moves the skill panel to this point, so it is also
    /// where the final skip effect appears.
    /// </summary>
    public Transform normalLootPrimaryPosition;

    public UI_LootTemplate duplicateLoot;

    /// <summary>
    /// Seconds the replaced skill stays visible before the dust reward takes its place. During a
    /// skip, a second skip press cuts this wait short.
    /// </summary>
    public float duplicateWaitTime;

    /// <summary>
    /// Seconds between the last side item being started and the skill's primary animation; a hero
    /// primary starts without this wait.
    /// </summary>
    [Header("Primary Loot")]
    public float delayAfterOtherLootIsShown;

    public GameObject flyingPrimaryLootFXPrefab;

    public Color normalColor;

    public Color epicColor;

    public Color legendaryColor;

    /// <summary>
    /// Flight time in unscaled seconds, so the animation runs even when the game's timeScale is
    /// zero.
    /// </summary>
    public float primaryFlyTime;

    public AnimationCurve primaryFlyingAnimationCurve;

    /// <summary>
    /// Appear times are waits after the flight before the reveal effect spawns. A value of zero or
    /// a missing prefab skips the effect.
    /// </summary>
    public float primaryNormalAppearTime;

    public GameObject primaryNormalFX;

    public float primaryEpicAppearTime;

    public GameObject primaryEpicFX;

    public float primaryLegendaryAppearTime;

    public GameObject primaryLegendaryFX;

    public Image statusTag;

    public Sprite statusNew;

    public Sprite statusUpgrade;

    public Sprite statusOwned;

    public Transform skillPanel;

    public TextMeshProUGUI oldskillhint;

    public UI_SkillButton_Inventory skillItem;

    public Transform heroPanel;

    public Image heroImage;

    public Image heroBGImage;

    public Transform heroStarPanel;

    public TextMeshProUGUI heroName;

    [Header("Animation")]
    public UI_OpenGachaAnimation gachaAnimation;

    public AudioClip audio_shake;

    public AudioClip audio_pop;

    public AudioClip audio_lootReveal;

    public AudioClip audio_primaryLootReveal;

    public AudioClip audio_duplicateCurrencyExplosion;

    /// <summary>
    /// The side items are laid out in contentPanel's children, matched to item positions by sibling
    /// index.
    /// </summary>
    [Header("Other Loot")]
    public GameObject flyingLootFXPrefab;

    public Transform contentPanel;

    public Transform gachaBall;

    /// <summary>
    /// Every spawned effect is parented here, so skipAnimationCoroutine and hidePanel can clear
    /// them all by destroying its children.
    /// </summary>
    public Transform fxPanel;

    public float openDelay;

    public float animationDelay;

    public float flyTime;

    public float delayBetweenLoot;

    public AnimationCurve flyingAnimationCurve;

    public float normalAppearTime;

    public GameObject normalFX;

    public float epicAppearTime;

    public GameObject epicFX;

    public float legendaryAppearTime;

    public GameObject legendaryFX;

    [Header("Other")]
    public GameObject background;

    public GameObject foreground;

    /// <summary>
    /// Minimum seconds after a skip press before a further press may close the panel.
    /// </summary>
    public float closePanelDelay;

    /// <summary>
    /// True from the start of beginLootAnimation until its primary step returns; while set, a skip
    /// press starts the skip path instead of closing.
    /// </summary>
    bool isAnimating;

    /// <summary>
    /// Set while skipAnimationCoroutine runs; a skip press in that time only sets fastForward,
    /// which ends the duplicate wait early.
    /// </summary>
    bool isSkipping;

    bool fastForward;

    bool primaryLootWasSkill;

    bool showedReplacePanel;

    bool isDuplicate;

    bool showOldSkillHint;

    bool shownPrimary;

    /// <summary>
    /// Handshake flag: set by halfOpened or fullOpened when the ball animation reaches its opened
    /// point, consumed (reset to false) by the waiting coroutine before it spawns anything.
    /// </summary>
    bool canSpawnObject;

    bool is10Pull;

    SkillMetaData primaryLootSMD;

    /// <summary>
    /// Same object passed to beginLootAnimation, so the item list filtering done there is visible
    /// to the skip path too.
    /// </summary>
    GatchaResult storedGResult;

    /// <summary>
    /// The first hero found among the items; when set it becomes the primary reward and is taken
    /// out of the side item list.
    /// </summary>
    Item heroItem;

    /// <summary>
    /// One flag per side item slot, index 0 to 3, set once that slot's reveal effect has spawned,
    /// so the skip path doesn't spawn a second one.
    /// </summary>
    bool[] shownIndices = new bool[4];

    /// <summary>
    /// Entry point for a pull: shows the panel (which subscribes the opening events) before the
    /// animation coroutine starts waiting on them.
    /// </summary>
    public void initGachaLoot(GatchaResult gResult, bool _is10Pull)
    {
        is10Pull = _is10Pull;
        storedGResult = gResult;
        showPanel();

        StartCoroutine(beginLootAnimation(gResult));
    }

    /// <summary>
    /// Resets the duplicate slot to hidden and non-interactive, then loads it with the dust reward
    /// only for a single pull whose skill gave dust.
    /// </summary>
    void setDuplicateLoot(GatchaResult gResult)
    {
        duplicateLoot.bgImage.enabled = false;
        duplicateLoot.gameObject.SetActive(false);
        skillItem.skillButton.interactable = true;

        duplicateLoot.lootImage.raycastTarget = false;
        duplicateLoot.GetComponent<UI_TooltipHandler>().canTriggerByPress = false;

        // No dust means nothing to swap in, and 10-pulls never show the swap, so both leave
        // isDuplicate as it was.
        if (gResult.skillInfo.dust <= 0)
            return;

        if (is10Pull)
            return;

        isDuplicate = true;
        // By this point dust is above zero, so the reward is the skill dust amount, e.g. 40 dust
        // shows as "x40".
        Reward duplicateReward = new Reward(ItemType.gold, 1);
        if (gResult.skillInfo.dust > 0)
            duplicateReward = new Reward(ItemType.skillDust, gResult.skillInfo.dust);

        duplicateLoot.setItem(duplicateReward);
        duplicateLoot.lootAmount.text = "x" + duplicateReward.amount.ToString();
    }

    /// <summary>
    /// Drives a full pull. It prepares the slots, waits openDelay, then for each side item runs a
    /// half ball opening and starts that item's flight without awaiting it. After the side items it
    /// runs the primary reward.
    /// </summary>
    public IEnumerator beginLootAnimation(GatchaResult gResult)
    {
        isAnimating = true;
        skillPanel.gameObject.SetActive(false);
        heroPanel.gameObject.SetActive(false);

        setDuplicateLoot(gResult);

        skillPanel.transform.position = normalLootPrimaryPosition.position;
        // Zero-amount entries are dropped first, so slot count and indexes only cover items that
        // are shown.
        gResult.itemsInfo.RemoveAll(grii => grii.amount <= 0);

        heroItem = findHeroItem(gResult.itemsInfo);
        // Removes the first entry with the hero's id, so the hero is shown in its own panel rather
        // than in a slot.
        if (heroItem != null)
            gResult.itemsInfo.Remove(gResult.itemsInfo.Find(grii => grii.id == heroItem.ItemId));

        foreach (Transform contentTransform in contentPanel)
        {
            // Slots are matched by sibling index: with three items, children 0 to 2 are activated
            // and blanked, the rest hidden.
            if (contentTransform.GetSiblingIndex() < gResult.itemsInfo.Count)
            {
                contentTransform.gameObject.SetActive(true);

                UI_LootTemplate normalLootTemp = contentTransform.GetComponent<UI_LootTemplate>();
                normalLootTemp.bgImage.enabled = false;

                normalLootTemp.lootImage.raycastTarget = false;
                normalLootTemp.lootImage.enabled = false;
                normalLootTemp.lootAmount.text = string.Empty;
                normalLootTemp.lootImage.raycastTarget = false;
                normalLootTemp.GetComponent<UI_TooltipHandler>().canTriggerByPress = false;
            }
            else
            {
                contentTransform.gameObject.SetActive(false);
            }
        }

        yield return new WaitForSeconds(openDelay);

        int index = 0;
        foreach (var grii in gResult.itemsInfo)
        {
            gachaAnimation.playHalf();
            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, audio_shake, false);

            // Waits until the half-opened event fires for this shake; clearing the flag afterwards
            // makes the next item wait for its own event.
            while (!canSpawnObject)
            {
                yield return null;
            }
            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, audio_pop, false);

            canSpawnObject = false;
            // Started, not yielded, so several items can be in flight at once, spaced by
            // delayBetweenLoot.
            StartCoroutine(beginOtherLootAnimation(grii, index));
            index++;

            yield return new WaitForSeconds(delayBetweenLoot);
        }

        if (heroItem != null)
        {
            HeroItem hItem = heroItem as HeroItem;

            heroImage.sprite = hItem.GetIconSprite();
            heroName.text = hItem.GetDisplayName();

            Hero hero = HeroPool.Instance.GetHero(hItem.heroID);

            heroBGImage.color = SingleInstance<UI_Global_PriceColorImage>.Instance.elementColor(hero.Element);

            // Shows one star per point of the hero's star value: with Star 3, children 0 to 2 are
            // shown and the rest hidden.
            foreach (Transform starTransform in heroStarPanel)
            {
                if (starTransform.GetSiblingIndex() < hero.Star)
                {
                    starTransform.gameObject.SetActive(true);
                }
                else
                {
                    starTransform.gameObject.SetActive(false);
                }
            }

            primaryLootWasSkill = false;
            yield return StartCoroutine(beginPrimaryLoot(false));
        }
        else
        {
            // The skill is looked up by id and its level set from the pull result before
            // setSkillTag compares it with the previously owned level.
            primaryLootSMD = SkillPool.Instance.GetSkill(gResult.skillInfo.id);
            primaryLootSMD.Level = storedGResult.skillInfo.level;

            skillItem.setSkill(primaryLootSMD);
            // A duplicate skill button is made non-interactive because the skill is about to be
            // swapped for dust.
            if (isDuplicate)
                skillItem.skillButton.interactable = false;
            else
                skillItem.skillButton.interactable = true;

            primaryLootWasSkill = true;
            // Called after setDuplicateLoot, so its isDuplicate value is the one the reveal uses.
            setSkillTag(primaryLootSMD);

            yield return new WaitForSeconds(delayAfterOtherLootIsShown);
            yield return StartCoroutine(beginPrimaryLoot(true));
        }

        isAnimating = false;
    }

    /// <summary>
    /// Plays the full ball opening, waits for the full-opened handshake, flies one effect to the
    /// skill or hero panel, then waits the appear time. Finally it starts the reveal.
    /// </summary>
    public IEnumerator beginPrimaryLoot(bool isSkill)
    {
        gachaAnimation.playFull();
        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, audio_shake, false);
        while (!canSpawnObject)
        {
            yield return null;
        }

        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, audio_pop, false);

        canSpawnObject = false;
        GameObject fxInstance = Instantiate(flyingPrimaryLootFXPrefab, gachaBall.position, Quaternion.identity);
        fxInstance.transform.SetParent(fxPanel);

        float timer = 0.0f;
        Vector3 destinationPosition = Vector3.zero;

        if (isSkill)
        {
            destinationPosition = skillPanel.position;
            // Only a skill tints the flying particles, by the skill's own rarity; a hero keeps the
            // prefab's colour.
            ParticleSystem.MainModule ma = fxInstance.GetComponent<ParticleSystem>().main;

            if (primaryLootSMD.SkillRarity == SkillMetaData.Rarity.normal)
                ma.startColor = normalColor;

            if (primaryLootSMD.SkillRarity == SkillMetaData.Rarity.epic)
                ma.startColor = epicColor;

            if (primaryLootSMD.SkillRarity == SkillMetaData.Rarity.legendary)
                ma.startColor = legendaryColor;
        }
        else
        {
            destinationPosition = heroPanel.position;
        }

        // Progress is timer divided by flight time, fed through the curve: with a 0.5 second
        // flight, at 0.25 seconds the curve is evaluated at 0.5. The position is snapped
        // afterwards because the last step can overshoot.
        while (timer < primaryFlyTime)
        {
            timer += Time.unscaledDeltaTime;
            float evaluation = primaryFlyingAnimationCurve.Evaluate(timer / primaryFlyTime);
            fxInstance.transform.position = Vector3.Lerp(gachaBall.position, destinationPosition, evaluation);

            yield return null;
        }
        fxInstance.transform.position = destinationPosition;

        timer = 0.0f;

        float appearTime = 0.0f;
        GameObject fxRevealInstance = null;
        GameObject fxRevealToCreate = null;

        // rarityOfLoot always returns normal, so the normal appear time and effect are the ones
        // used here.
        if (rarityOfLoot() == SkillMetaData.Rarity.legendary)
        {
            appearTime = primaryLegendaryAppearTime;
            fxRevealToCreate = primaryLegendaryFX;
        }
        else if (rarityOfLoot() == SkillMetaData.Rarity.epic)
        {
            appearTime = primaryEpicAppearTime;
            fxRevealToCreate = primaryEpicFX;
        }
        else
        {
            appearTime = primaryNormalAppearTime;
            fxRevealToCreate = primaryNormalFX;
        }

        if (appearTime > 0.0f && fxRevealToCreate != null)
        {
            while (timer < appearTime)
            {
                timer += Time.unscaledDeltaTime;
                yield return null;
            }

            if (isSkill)
                fxRevealInstance = Instantiate(fxRevealToCreate, skillPanel.position, Quaternion.identity);
            else
                fxRevealInstance = Instantiate(fxRevealToCreate, heroPanel.position, Quaternion.identity);

            fxRevealInstance.transform.SetParent(fxPanel);
            // Marks that the primary reveal effect has appeared; the skip path then leaves out the
            // duplicate swap.
            shownPrimary = true;

            Destroy(fxInstance);
        }

        // Started rather than yielded, so beginLootAnimation clears isAnimating while this reveal
        // may still be in its duplicate wait.
        StartCoroutine(revealPrimaryLoot(isSkill));
    }

    /// <summary>
    /// Shows the primary panel and, for a duplicate skill, after duplicateWaitTime replaces the
    /// skill button with the dust reward slot and enables its tooltip.
    /// </summary>
    public IEnumerator revealPrimaryLoot(bool isSkill)
    {
        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, audio_primaryLootReveal, false);
        if (isSkill)
        {
            skillPanel.gameObject.SetActive(true);

            if(showOldSkillHint)
            {
                // The hint text is filled with the dust amount; showOldSkillHint is only set by
                // setSkillTag for a single-pull upgrade.
                oldskillhint.text = string.Format(TextDatabase.Instance.uielementData.skilloldreplaced, storedGResult.skillInfo.dust);
                oldskillhint.gameObject.SetActive(true);
            }

            if (isDuplicate)
            {
                yield return new WaitForSeconds(duplicateWaitTime);
                GameObject fxRevealInstance = null;

                AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, audio_duplicateCurrencyExplosion, false);
                if (storedGResult.skillInfo.dust > 0)
                    fxRevealInstance = Instantiate(duplicateLootDustExplosion, duplicateLoot.transform.position, Quaternion.identity);

                if (fxRevealInstance != null)
                {
                    fxRevealInstance.transform.SetParent(fxPanel);
                    fxRevealInstance.transform.localScale = Vector3.one;
                }
                
                skillItem.gameObject.SetActive(false);

                duplicateLoot.gameObject.SetActive(true);

                duplicateLoot.lootImage.raycastTarget = true;
                duplicateLoot.GetComponent<UI_TooltipHandler>().canTriggerByPress = true;

                fxRevealInstance = Instantiate(primaryNormalFX, duplicateLoot.transform.position, Quaternion.identity);
                fxRevealInstance.transform.SetParent(fxPanel);
            }
        }
        else
        {
            heroPanel.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Returns the first entry whose pool item is a HeroItem, or null. Each entry is looked up by a
    /// linear search of the item pool.
    /// </summary>
    public Item findHeroItem(List<GatchaResult.ItemInfo> griiList)
    {
        foreach (var grii in griiList)
        {
            Item foundItem = ItemPool.Instance.items.Find(it => it.ItemId == grii.id);
            if (foundItem != null && foundItem is HeroItem)
            {
                return foundItem;
            }
        }
        return null;
    }

    /// <summary>
    /// Flies one side item from the ball to slot index, optionally spawns a reveal effect, then
    /// fills the slot.
    /// </summary>
    public IEnumerator beginOtherLootAnimation(GatchaResult.ItemInfo grii, int index)
    {
        // Waits one frame before spawning the flying effect.
        yield return null;

        GameObject fxInstance = Instantiate(flyingLootFXPrefab, gachaBall.position, Quaternion.identity);
        fxInstance.transform.SetParent(fxPanel);

        float timer = 0.0f;
        Vector3 destinationPosition = contentPanel.GetChild(index).transform.position;

        while (timer < flyTime)
        {
            timer += Time.unscaledDeltaTime;
            float evaluation = flyingAnimationCurve.Evaluate(timer / flyTime);
            fxInstance.transform.position = Vector3.Lerp(gachaBall.position, destinationPosition, evaluation);

            yield return null;
        }
        fxInstance.transform.position = destinationPosition;

        timer = 0.0f;

        float appearTime = 0.0f;
        GameObject fxRevealInstance = null;
        GameObject fxRevealToCreate = null;

        if (rarityOfLoot() == SkillMetaData.Rarity.legendary)
        {
            appearTime = legendaryAppearTime;
            fxRevealToCreate = legendaryFX;
        }
        else if (rarityOfLoot() == SkillMetaData.Rarity.epic)
        {
            appearTime = epicAppearTime;
            fxRevealToCreate = epicFX;
        }
        else
        {
            appearTime = normalAppearTime;
            fxRevealToCreate = normalFX;
        }

        if (appearTime > 0.0f && fxRevealToCreate != null)
        {
            while (timer < appearTime)
            {
                timer += Time.unscaledDeltaTime;
                yield return null;
            }
            // Recorded only when the reveal effect actually spawns; with a zero appear time the
            // skip path would still add one.
            shownIndices[index] = true;
            //show pop FX
            fxRevealInstance = Instantiate(fxRevealToCreate, destinationPosition, Quaternion.identity);
            fxRevealInstance.transform.SetParent(fxPanel);
        }

        Destroy(fxInstance);
        revealOtherLoot(grii, index, destinationPosition);
    }

    /// <summary>
    /// Fills slot index with the pool item's icon, amount and tooltip and makes it pressable. An id
    /// missing from the pool is logged and the slot stays blank.
    /// </summary>
    public void revealOtherLoot(GatchaResult.ItemInfo grii, int index, Vector3 position)
    {
        UI_LootTemplate normalLootTemp = contentPanel.GetChild(index).GetComponent<UI_LootTemplate>();

        Item theItem = ItemPool.Instance.items.Find(it => it.ItemId == grii.id);
        if (theItem != null)
        {
            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, audio_lootReveal, false);

            normalLootTemp.bgImage.enabled = false;
            normalLootTemp.lootImage.sprite = theItem.GetIconSprite();
            normalLootTemp.lootImage.enabled = true;
            normalLootTemp.lootAmount.text = "x" + grii.amount.ToString();

            normalLootTemp.setToolTipText(theItem.GetDescription);

            normalLootTemp.lootImage.raycastTarget = true;
            normalLootTemp.GetComponent<UI_TooltipHandler>().canTriggerByPress = true;
        }
        else
        {
            Debug.LogError("GachaPanel: Item with ID:" + grii.id + " was not found.");
        }
    }

    /// <summary>
    /// Gives the rarity that both loot animations use to pick appear times and effects; it returns
    /// normal in every case.
    /// </summary>
    public SkillMetaData.Rarity rarityOfLoot()
    {
        return SkillMetaData.Rarity.normal;
    }

    /// <summary>
    /// Behaviour depends on state: during a skip it fast-forwards the duplicate wait; during the
    /// animation it jumps to the end; otherwise it closes the panel.
    /// </summary>
    public void skipAnimation()
    {
        if (isSkipping)
        {
            fastForward = true;
            return;
        }

        if (isAnimating)
        {
            lastTimePressedSkip = Time.time;
            // Stops the main sequence and every side item and primary coroutine before the skip
            // coroutine rebuilds their end state.
            StopAllCoroutines();
            StartCoroutine(skipAnimationCoroutine());

            isAnimating = false;
            isSkipping = true;
        }
        else
        {
            // Prevents the press that skipped from also closing: with a 0.5 second delay and a
            // skip at 10.0, presses before 10.5 are ignored. Time.time is scaled, unlike the
            // animation timers.
            if (Time.time - lastTimePressedSkip> closePanelDelay)
                hidePanel();
        }
    }

    float lastTimePressedSkip;

    /// <summary>
    /// Clears effects, sets the ball to its opened frame, and fills every slot one per frame. It
    /// then sets up and shows the primary reward, including the duplicate swap if it hadn't
    /// happened yet.
    /// </summary>
    public IEnumerator skipAnimationCoroutine()
    {
        skillPanel.gameObject.SetActive(false);
        heroPanel.gameObject.SetActive(false);

        foreach (Transform fxTransform in fxPanel)
        {
            Destroy(fxTransform.gameObject);
        }

        // The hero entry was already removed from this shared list by beginLootAnimation before
        // its first wait, so the slot count here matches that.
        storedGResult.itemsInfo.RemoveAll(grii => grii.amount <= 0);

        foreach (Transform templateTransform in contentPanel)
        {
            if (templateTransform.GetSiblingIndex() < storedGResult.itemsInfo.Count)
            {
                templateTransform.gameObject.SetActive(true);

                UI_LootTemplate temp = templateTransform.GetComponent<UI_LootTemplate>();
                temp.bgImage.enabled = false;
                temp.lootImage.enabled = false;
                temp.lootAmount.text = string.Empty;
                temp.lootImage.raycastTarget = false;
            }
            else
            {
                templateTransform.gameObject.SetActive(false);
            }
        }

        gachaAnimation.setToOpenedFrame();
        yield return null;

        GameObject fxRevealInstance = null;
        int index = 0;
        foreach (var grii in storedGResult.itemsInfo)
        {
            UI_LootTemplate temp = contentPanel.GetChild(index).GetComponent<UI_LootTemplate>();
            Item theItem = ItemPool.Instance.items.Find(it => it.ItemId == grii.id);
            if (theItem != null)
            {
                temp.bgImage.enabled = false;
                temp.lootImage.sprite = theItem.GetIconSprite();
                temp.lootImage.enabled = true;
                temp.lootAmount.text = "x" + grii.amount.ToString();

                temp.lootImage.raycastTarget = true;
                temp.setToolTipText(theItem.GetDescription);
                temp.GetComponent<UI_TooltipHandler>().canTriggerByPress = true;

                // Only slots whose reveal effect hadn't spawned before the skip get one now.
                if (!shownIndices[index])
                {
                    fxRevealInstance = Instantiate(normalFX, temp.transform.position, Quaternion.identity);
                    fxRevealInstance.transform.SetParent(fxPanel);
                }
            }
            else
            {
                Debug.LogError("GachaPanel: Item with ID:" + grii.id + " was not found.");
            }
            index++;

            yield return null;
        }

        if (heroItem != null)
        {
            HeroItem hItem = heroItem as HeroItem;

            heroImage.sprite = hItem.GetIconSprite();
            heroName.text = hItem.GetDisplayName();

            Hero hero = HeroPool.Instance.GetHero(hItem.heroID);

            heroBGImage.color = SingleInstance<UI_Global_PriceColorImage>.Instance.elementColor(hero.Element);

            foreach (Transform starTransform in heroStarPanel)
            {
                if (starTransform.GetSiblingIndex() < hero.Star)
                {
                    starTransform.gameObject.SetActive(true);
                }
                else
                {
                    starTransform.gameObject.SetActive(false);
                }
            }

            primaryLootWasSkill = false;
            heroPanel.gameObject.SetActive(true);
        }
        else
        {
            // Repeats the primary setup from beginLootAnimation, since the skip may come before
            // that step ran; setSkillTag recomputes isDuplicate.
            primaryLootSMD = SkillPool.Instance.GetSkill(storedGResult.skillInfo.id);
            primaryLootSMD.Level = storedGResult.skillInfo.level;

            skillItem.setSkill(primaryLootSMD);
            if (isDuplicate)
                skillItem.skillButton.interactable = false;
            else
                skillItem.skillButton.interactable = true;

            primaryLootWasSkill = true;
            setSkillTag(primaryLootSMD);
            skillPanel.gameObject.SetActive(true);
        }

        if (primaryLootWasSkill)
        {
            skillPanel.gameObject.SetActive(true);

            if (showOldSkillHint)
            {
                oldskillhint.text = string.Format(TextDatabase.Instance.uielementData.skilloldreplaced, storedGResult.skillInfo.dust);
                oldskillhint.gameObject.SetActive(true);
            }

            // shownPrimary means the primary's reveal effect had already spawned; only when it
            // hadn't is the swap played here. The wait runs unscaled and ends early if fastForward
            // is set by another skip press.
            if (isDuplicate && !shownPrimary)
            {
                float timer = 0;
                while (!fastForward && timer < duplicateWaitTime)
                {
                    timer += Time.unscaledDeltaTime;
                    yield return null;
                }
                // Reset so a later skip doesn't start with the flag already set.
                fastForward = false;

                duplicateLoot.gameObject.SetActive(true);

                if (storedGResult.skillInfo.dust > 0)
                    fxRevealInstance = Instantiate(duplicateLootDustExplosion, duplicateLoot.transform.position, Quaternion.identity);

                if (fxRevealInstance != null)
                {
                    fxRevealInstance.transform.SetParent(fxPanel);
                    fxRevealInstance.transform.localScale = Vector3.one;
                }

                duplicateLoot.gameObject.SetActive(true);

                skillItem.gameObject.SetActive(false);

                duplicateLoot.lootImage.raycastTarget = true;
                duplicateLoot.GetComponent<UI_TooltipHandler>().canTriggerByPress = true;
                fxRevealInstance = Instantiate(primaryNormalFX, duplicateLoot.transform.position, Quaternion.identity);
                fxRevealInstance.transform.SetParent(fxPanel);
            }
        }
        else
        {
            heroPanel.gameObject.SetActive(true);
        }

        fxRevealInstance = Instantiate(primaryNormalFX, skillPanel.transform.position, Quaternion.identity);
        fxRevealInstance.transform.SetParent(fxPanel);

        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, audio_primaryLootReveal, false);
        // Cleared last, so skip presses until here fast-forward instead of closing the panel.
        isSkipping = false;
    }

    /// <summary>
    /// Handlers for the ball animation's static events; they release the coroutine waiting on
    /// canSpawnObject.
    /// </summary>
    public void halfOpened()
    {
        canSpawnObject = true;
    }

    public void fullOpened()
    {
        canSpawnObject = true;
    }

    /// <summary>
    /// Hides the bundle promotion panel if it is up, shows this panel, pushes it on the panel stack
    /// and resets the ball animation. It then subscribes to the opening events.
    /// </summary>
    public void showPanel()
    {
	    if (SingleInstance<UI_CanvasOverlay>.Instance.bundlePromotionPanel.foreground.activeSelf)
        {
            SingleInstance<UI_CanvasOverlay>.Instance.bundlePromotionPanel.hidePanel();
        }
        background.SetActive(true);
        foreground.SetActive(true);

        SingleInstance<UI_PanelController>.Instance.addPanelToStack(new UI_Panel(UI_Panel.panelType.gachaRewardPanel));

        gachaAnimation.Initialize();

        // The events are static, so hidePanel must remove these handlers again or each later
        // showPanel would add another copy.
        UI_OpenGachaAnimation.onFullOpened += fullOpened;
        UI_OpenGachaAnimation.onHalfOpened += halfOpened;
    }

    /// <summary>
    /// Unsubscribes, refreshes the shop, destroys effects and resets the per-pull flags, then stops
    /// all coroutines.
    /// </summary>
    public void hidePanel()
    {
        UI_OpenGachaAnimation.onFullOpened -= fullOpened;
        UI_OpenGachaAnimation.onHalfOpened -= halfOpened;

        if (SingleInstance<MapCanvas>.Instance.GatchaShop != null)
        {
            SingleInstance<MapCanvas>.Instance.GatchaShop.updateGachaButtons();
        }

	    foreach (Transform fxTransform in fxPanel)
	    {
		    Destroy(fxTransform.gameObject);
	    }

        isDuplicate = false;
        resetShownIndices();

        SingleInstance<MapCanvas>.Instance.UIArkPanel.recountShopDots();
        heroItem = null;

        showedReplacePanel = false;
        oldskillhint.gameObject.SetActive(false);
        SingleInstance<MapCanvas>.Instance.GatchaShop.openedFakeGacha = false;

        StopAllCoroutines();

        SingleInstance<UI_PanelController>.Instance.removePanelFromStack(UI_Panel.panelType.gachaRewardPanel);

        // In a 10-pull the background stays up and control returns to the 10-pull panel; otherwise
        // the panel is hidden.
        if (is10Pull)
        {
            SingleInstance<UI_GachaReward10Panel>.Instance.onNormalFinished();
        }
        else
        {
            background.SetActive(false);
            foreground.SetActive(false);
        }

        is10Pull = false;
    }

    /// <summary>
    /// Compares the previously owned level with the rolled level: 0 or less is new; equal or higher
    /// is owned and, in a single pull, a duplicate; lower is an upgrade.
    /// </summary>
    public void setSkillTag(SkillMetaData smd)
    {
        oldskillhint.gameObject.SetActive(false);
        showOldSkillHint = false;

        int oldLevel = -1;
        if (is10Pull == true)
        {
            // In a 10-pull the old level comes from the shop's per-pull array at the 10-pull
            // panel's current index.
            oldLevel = SingleInstance<MapCanvas>.Instance.GatchaShop.oldSkillLevel10[SingleInstance<UI_GachaReward10Panel>.Instance.CurrentIndex];
        }
        else
        {
            oldLevel = SingleInstance<MapCanvas>.Instance.GatchaShop.oldSkillLevel;
        }

        if (oldLevel > 0)
        {
            // For example an old level 3 with a rolled level 3 is owned, while old 2 with rolled 3
            // is an upgrade.
            if (oldLevel >= smd.Level)
            {
                statusTag.sprite = statusOwned;
                if (is10Pull == false)
                    isDuplicate = true;

                // When the shop flags openedFakeGacha, an owned skill is still tagged new and is
                // not swapped for dust.
                if (SingleInstance<MapCanvas>.Instance.GatchaShop.openedFakeGacha)
                {
                    statusTag.sprite = statusNew;
                    isDuplicate = false;
                }
            }
            else
            {
                statusTag.sprite = statusUpgrade;
                isDuplicate = false;

                oldskillhint.text = string.Format(TextDatabase.Instance.uielementData.skilloldreplaced, storedGResult.skillInfo.dust);
                if (is10Pull == false)
                    showOldSkillHint = true;
            }
        }
        else
        {
            statusTag.sprite = statusNew;
            isDuplicate = false;
        }
    }

    /// <summary>
    /// Clears per-pull reveal markers; called from hidePanel so the next pull starts with no slots
    /// marked.
    /// </summary>
    void resetShownIndices()
    {
        shownPrimary = false;
        for (int i = 0; i < shownIndices.Length; i++)
            shownIndices[i] = false;
    }
}
