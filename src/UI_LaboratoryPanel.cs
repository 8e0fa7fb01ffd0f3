/*
 * Builds the laboratory screen's four card lists (power-ups, zombies, props and ships) from the
 * current player's save and the global pools. Each list is built by its own coroutine, which
 * yields between items so the work spreads over frames. Every load routine first destroys the
 * panel's existing children, then instantiates one prefab per entry and picks its frame sprite
 * from the card or research level: 1 or less normal, 2–4 elite, 5–6 master, 7 and up max. Before
 * building, the zombie load sorts the known-zombie list and folds the tier 2 and 3 kills of four
 * named zombies into tier 1. The update routines only refresh level text on existing cards, while
 * the debug routine rewrites saved levels and then reloads the zombie and prop panels.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using static PowerUp;
using UnityEngine.UI;

public class UI_LaboratoryPanel : MonoBehaviour
{
        [Header("Powerups")]
        public Transform powerupPanel;
        public GameObject powerupUpgradePanelPrefab;
        public ElementSpriteColor[] elementImageList;
        public GameObject powerupMoreNotificationPrefab;
        public GameObject powerupCardPrefab;

        [Header("Zombies")]
        public Transform zombieCardPanel;
        public GameObject zombieCardButtonPrefab;
        /// <summary>
        /// Used on zombie cards the player has not met; the four sprites below frame cards by level
        /// band.
        /// </summary>
        public Sprite unknownCard;
        public Sprite normalCard;
        public Sprite eliteCard;
        public Sprite masterCard;
        public Sprite maxCard;


        [Header("Props")]
        public Transform propCardPanel;
        public GameObject propCardButtonPrefab;

        [Header("Ship")]
        public Transform shipCardPanel;
        public GameObject shipCardButtonPrefab;


        /// <summary>
        /// Starts the four load coroutines at once, so they run side by side and each rebuilds only
        /// its own panel.
        /// </summary>
        public void loadPanel()
        {
                StartCoroutine(loadPowerupPanel());
                StartCoroutine(loadZombiePanel());
                StartCoroutine(loadPropPanel());
                StartCoroutine(loadShipPanel());
        }

        /// <summary>
        /// Rebuilds the hero sequence from the saved hero IDs and attaches to each hero the powerup
        /// chosen for its slot. It then fills the powerup panel with one card per genre the player
        /// owns, followed by empty cards for available genres they lack.
        /// </summary>
        public System.Collections.IEnumerator loadPowerupPanel()
        {
                Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
                // When no hero IDs are saved, the existing hero sequence is left as it is and only
                // the cards are rebuilt.
                if (player.currentSave.heroData.heroSequenceIDs != null && player.currentSave.heroData.heroSequenceIDs.Length != 0)
                {
                        player.heroSequence.heros.Clear();
                        if (player.heroSequence != null)
                        {
                                for (int i = 0; i < player.currentSave.heroData.heroSequenceIDs.Length; i++)
                                {
                                        int id = player.currentSave.heroData.heroSequenceIDs[i];
                                        Hero hero = player.heroInventory.GetHero(id);
                                        if (hero != null)
                                        {
                                                // A missing sequence array is replaced with an empty
                                                // one, so the length check below treats every slot
                                                // as unassigned.
                                                if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupSequence == null)
                                                        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupSequence = new int[0];

                                                // Slot i uses powerupSequence[i] as an index into
                                                // powerupsSaveData. For example, a sequence of {2,
                                                // -1} gives hero 0 the third saved powerup and hero
                                                // 1 an empty Genre.none powerup. An index that is
                                                // non-negative but past the end of powerupsSaveData
                                                // leaves the hero's current powerupData unchanged.
                                                if (i < Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupSequence.Length && Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupSequence[i] >= 0)
                                                {
                                                        int powerupSequence = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupSequence[i];
                                                        if (powerupSequence >= 0 && powerupSequence < Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupsSaveData.Count)
                                                                hero.powerupData = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupsSaveData[powerupSequence];
                                                }
                                                else
                                                        hero.powerupData = new PowerupMetaData(Genre.none);

                                                // Heroes whose ID is not found in the inventory are
                                                // dropped, so the sequence can end up shorter than
                                                // the saved ID list.
                                                player.heroSequence.heros.Add(hero);
                                        }
                                        // Yields after every saved ID, whether or not a hero was
                                        // found, so rebuilding takes one frame per slot.
                                        yield return null;
                                }
                        }
                }

                // Clear the powerup panel first
                foreach (Transform child in powerupPanel)
                        Destroy(child.gameObject);

                // Show all powerup cards for which the user has at least one powerup.
                // do that by listing all available powerups, then checking if the user has at least one powerup in that list.

                var usedGenres = new System.Collections.Generic.List<PowerUp.Genre>();

                // usedGenres keeps only the first save entry of each genre, so later entries with
                // the same genre add no second card; save entries with genres A, B, A produce two
                // cards.
                for (int i = 0; i < Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupsSaveData.Count; i++)
                {
                        PowerUp.Genre pmdGenre = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupsSaveData[i].genre;
                        if (!usedGenres.Contains(pmdGenre))
                        {
                                usedGenres.Add(pmdGenre);

                                GameObject tempPocard = Instantiate(powerupCardPrefab, transform.position, transform.rotation);
                                tempPocard.transform.SetParent(powerupPanel);
                                tempPocard.transform.localScale = Vector3.one;
                                // Ensures a PowerUpCard exists for the genre, created through
                                // addCard with 1, before the item card is initialised from it.
                                if (PowerUpCard.getCard(pmdGenre) == null)
                                        PowerUpCard.addCard(pmdGenre, 1);
                                tempPocard.GetComponent<UI_PowerupCard>().initPanel(PowerUpCard.getCard(pmdGenre), true);
                        }
                        yield return null;
                }
                // With no saved powerups the routine stops here, so not even the empty placeholder
                // cards are shown.
                if (usedGenres.Count == 0)
                        yield break;


                // Adds one empty placeholder per pool entry whose genre the player has none of and
                // that isAvailableToPlayer. usedGenres is not extended in this loop, and the loop
                // runs within a single frame.
                foreach (PowerUp.Attributes powerData in Singleton<PowerupPool>.Instance.powerups)
                {
                        if (!usedGenres.Contains(powerData.genre) && powerData.isAvailableToPlayer)
                        {
                                GameObject pocard = Instantiate(powerupCardPrefab, transform.position, transform.rotation);
                                pocard.transform.SetParent(powerupPanel);
                                pocard.transform.localScale = Vector3.one;

                                pocard.GetComponent<UI_PowerupCard>().initEmptyPanel();
                        }


                }
        }

        /// <summary>
        /// These three methods start coroutines that refresh the level text of cards already in a
        /// panel without rebuilding them.
        /// </summary>
        public void updateZombiePanel()
        {
                StartCoroutine(updateZombiePanelRoutine());
        }

        public void updatePropPanel()
        {
                StartCoroutine(updatePropPanelRoutine());
        }

        public void updateShipPanel()
        {
                StartCoroutine(updateShipPanelRoutine());
        }

        /// <summary>
        /// Children without a UI_ZombieCardButton are skipped, and the routine yields once per
        /// child.
        /// </summary>
        public System.Collections.IEnumerator updateZombiePanelRoutine()
        {
                foreach (Transform child in zombieCardPanel)
                {
                        if (child.GetComponent<UI_ZombieCardButton>() != null)
                                child.GetComponent<UI_ZombieCardButton>().updateLevelText();
                        yield return null;
                }
        }

        public System.Collections.IEnumerator updatePropPanelRoutine()
        {
                foreach (Transform child in propCardPanel)
                {
                        if (child.GetComponent<UI_PropCardButton>() != null)
                                child.GetComponent<UI_PropCardButton>().updateLevelText();
                        yield return null;
                }
        }

        /// <summary>
        /// Ship cards use the same UI_PropCardButton component as prop cards, so this routine
        /// mirrors the prop one over shipCardPanel.
        /// </summary>
        public System.Collections.IEnumerator updateShipPanelRoutine()
        {
                foreach (Transform child in shipCardPanel)
                {
                        if (child.GetComponent<UI_PropCardButton>() != null)
                                child.GetComponent<UI_PropCardButton>().updateLevelText();
                        yield return null;
                }
        }

        /// <summary>
        /// Rebuilds the zombie panel with one card for every tier of every pooled zombie, known or
        /// not. Each card is framed by its saved card level and greyed out when the player has not
        /// met that zombie.
        /// </summary>
        public System.Collections.IEnumerator loadZombiePanel()
        {
                // Destroy current zombie card panel
                foreach (Transform child in zombieCardPanel)
                        Destroy(child.gameObject);

                // The known list is sorted in place with ZombieCardMetaData.CompareTo, but only
                // when the save and its zombie data both exist.
                if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave != null
                        && Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.zombieData != null
                        && Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.zombieData.knownZombies != null)
                        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.zombieData.knownZombies.Sort(ZombieCardMetaData.CompareTo);

                // Merging runs before the cards are built, so these zombies' tier 1 cards show the
                // combined count. Because tiers 2 and 3 are zeroed, repeated loads add nothing
                // more.
                CombineCardKillsIntoNormal("Troy");
                CombineCardKillsIntoNormal("Tomb");
                CombineCardKillsIntoNormal("Devourer");
                CombineCardKillsIntoNormal("Heavy_Z");

                foreach (Zombie z in Singleton<ZombiePool>.Instance.zombies)
                {
                        foreach (ZombieData.ZombieCardStructure zcs in z.BaseData.tiers)
                        {
                                GameObject tempObj = Instantiate(zombieCardButtonPrefab, transform.position, transform.rotation);
                                tempObj.transform.SetParent(zombieCardPanel);
                                tempObj.transform.localScale = Vector3.one;

                                UI_ZombieCardButton uzcb = tempObj.GetComponent<UI_ZombieCardButton>();
                                uzcb.init(z.BaseData, zcs.associatedTier);

                                // Looks up the saved card by name and tier; a tier with no entry
                                // gets the normal frame, the same as level 0 or 1.
                                ZombieCardMetaData zcmd = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.zombieData.knownZombies.Find(zd => zd.zombieName == z.Name && zd.zombieTier == zcs.associatedTier);
                                if (zcmd != null)
                                {
                                        int cardLevel = zcmd.cardLevel;
                                        // For example, card level 4 falls in the elite band and
                                        // level 5 in the master band; every integer lands in
                                        // exactly one branch.
                                        if (cardLevel <= 1)
                                        {
                                                uzcb.setSprite(normalCard);
                                        }
                                        else if (cardLevel >= 2 && cardLevel < 5)
                                        {
                                                uzcb.setSprite(eliteCard);
                                        }
                                        else if (cardLevel >= 5 && cardLevel < 7)
                                        {
                                                uzcb.setSprite(masterCard);
                                        }
                                        else if (cardLevel >= 7)
                                        {
                                                uzcb.setSprite(maxCard);
                                        }
                                }
                                else
                                {
                                        uzcb.setSprite(normalCard);
                                }

                                // An unmet zombie keeps its card slot but becomes non-interactive,
                                // shows the unknown sprite and is set fully grey (1f).
                                if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.KnowZombie(z.Name, zcs.associatedTier))
                                {
                                        tempObj.GetComponent<Button>().interactable = false;
                                        uzcb.setEmptySprite(unknownCard);
                                        tempObj.GetComponentInChildren<UIToggleImageGreyScale>().SetGreyScale(1f);

                                }
                                // Yields one frame per card, so a large pool fills the panel
                                // gradually.
                                yield return null;
                        }
                }
        }



        /// <summary>
        /// Creates a prop card for every research entry in the weapon group that isAvailable,
        /// framed by the player's research level for that entry.
        /// </summary>
        public System.Collections.IEnumerator loadPropPanel()
        {
                // Destroy current prop card panel
                foreach (Transform child in propCardPanel)
                        Destroy(child.gameObject);

                foreach (KeyValuePair<researchType, ResearchData> rd in Singleton<ResearchPool>.Instance.researchDictionary)
                {
                        if (rd.Value.rgType == researchGroupType.weapon && rd.Value.isAvailable)
                        {
                                GameObject tempObj = Instantiate(propCardButtonPrefab, transform.position, transform.rotation);
                                tempObj.transform.SetParent(propCardPanel);
                                tempObj.transform.localScale = Vector3.one;

                                UI_PropCardButton upcb = tempObj.GetComponent<UI_PropCardButton>();
                                upcb.init(rd.Value);
                                // The flag separates these cards from ship cards, which share the
                                // same component with the flag set to false.
                                upcb.isPropButton = true;

                                // Research levels use the same bands as zombie card levels.
                                int researchLevel = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.getResearchLevel(rd.Value.rType);
                                if (researchLevel <= 1)
                                {
                                        upcb.setSprite(normalCard);
                                }
                                else if (researchLevel >= 2 && researchLevel < 5)
                                {
                                        upcb.setSprite(eliteCard);
                                }
                                else if (researchLevel >= 5 && researchLevel < 7)
                                {
                                        upcb.setSprite(masterCard);
                                }
                                else if (researchLevel >= 7)
                                {
                                        upcb.setSprite(maxCard);
                                }



                        }
                        // The yield sits outside the filter, so every dictionary entry costs one
                        // frame, whether it is shown or not.
                        yield return null;
                }
        }

        /// <summary>
        /// Works like the prop panel, but for the ship research group and with isPropButton set to
        /// false.
        /// </summary>
        public System.Collections.IEnumerator loadShipPanel()
        {
                // Destroy current ship card panel
                foreach (Transform child in shipCardPanel)
                        Destroy(child.gameObject);

                foreach (KeyValuePair<researchType, ResearchData> rd in Singleton<ResearchPool>.Instance.researchDictionary)
                {
                        if (rd.Value.rgType == researchGroupType.ship && rd.Value.isAvailable)
                        {
                                GameObject tempObj = Instantiate(shipCardButtonPrefab, transform.position, transform.rotation);
                                tempObj.transform.SetParent(shipCardPanel);
                                tempObj.transform.localScale = Vector3.one;

                                tempObj.GetComponent<UI_PropCardButton>().init(rd.Value);
                                tempObj.GetComponent<UI_PropCardButton>().isPropButton = false;
                                int researchLevel = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.getResearchLevel(rd.Value.rType);
                                // These are four separate ifs, but their ranges do not overlap, so
                                // exactly one sprite is set, as in the else-if chain above.
                                if (researchLevel <= 1)
                                {
                                        tempObj.GetComponent<UI_PropCardButton>().setSprite(normalCard);
                                }
                                if (researchLevel >= 2 && researchLevel < 5)
                                {
                                        tempObj.GetComponent<UI_PropCardButton>().setSprite(eliteCard);
                                }
                                if (researchLevel >= 5 && researchLevel < 7)
                                {
                                        tempObj.GetComponent<UI_PropCardButton>().setSprite(masterCard);
                                }
                                if (researchLevel >= 7)
                                {
                                        tempObj.GetComponent<UI_PropCardButton>().setSprite(maxCard);
                                }
                        }
                        yield return null;
                }
        }


        /// <summary>
        /// Debug entry point: any level above 0 sets every card to that level, while 0 or less
        /// resets them.
        /// </summary>
        public void debugSetCardLevel(int i)
        {
                StartCoroutine(debugSetAllCardLevelsTo(i));
        }
        /// <summary>
        /// Rewrites card levels in the save, then restarts the zombie and prop load routines to
        /// redraw them; the powerup and ship panels are not reloaded.
        /// </summary>
        public System.Collections.IEnumerator debugSetAllCardLevelsTo(int level)
        {
                if (level > 0)
                {
                        foreach (Zombie z in Singleton<ZombiePool>.Instance.zombies)
                        {
                                foreach (ZombieData.ZombieCardStructure zcs in z.BaseData.tiers)
                                {
                                        // Unknown tiers are first added as known, so every card
                                        // has an entry whose level can be set.
                                        if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.KnowZombie(z.Name, zcs.associatedTier))
                                        {
                                                Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.zombieData.knownZombies.Add(new ZombieCardMetaData(z.Name, zcs.associatedTier, z.IsBoss));
                                        }

                                        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.getZombieCardMetaData(z.Name, zcs.associatedTier).cardLevel = level;

                                        // Sets random progress toward the next level. The integer
                                        // form of Random.Range excludes its upper bound, so
                                        // killsPerUpgrade[level] = 10 gives 0–9 kills. At or past
                                        // the last level, existing kills are kept.
                                        if (level < zcs.killsPerUpgrade.Count)
                                        {
                                                Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.getZombieCardMetaData(z.Name, zcs.associatedTier).zombieKills = UnityEngine.Random.Range(0, zcs.killsPerUpgrade[level]);
                                        }
                                        yield return null;
                                }
                        }
                        foreach (researchMetaData ud in Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData)
                        {
                                ud.canUpgrade = false;
                                // Research levels are clamped to 0–7, the lower edge of the max
                                // band; zombie card levels are not clamped.
                                ud.cardLevel = Mathf.Clamp(level, 0, 7);
                                ud.isNew = false;
                        }
                }
                else
                {
                        // Reset path: forgetting every zombie makes all zombie cards unknown on
                        // reload, and research cards return to level 0 marked new.
                        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.zombieData.knownZombies.Clear();
                        foreach (researchMetaData ud in Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData)
                        {
                                ud.canUpgrade = false;
                                ud.cardLevel = 0;
                                ud.isNew = true;

                        }
                }
                // These reloads read the save exactly as it was just written above.
                StartCoroutine(loadZombiePanel());
                StartCoroutine(loadPropPanel());
        }

        // Troy, Tomb, Devourer, Heavy_Z
        public void CombineCardKillsIntoNormal(string zombieName)
        {
                // Looks up the saved tier 1, 2 and 3 cards of one zombie; any of them may be
                // missing.
                ZombieCardMetaData t1 = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.zombieData.knownZombies.Find(zd => zd.zombieName == zombieName && zd.zombieTier == 1);
                ZombieCardMetaData t2 = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.zombieData.knownZombies.Find(zd => zd.zombieName == zombieName && zd.zombieTier == 2);
                ZombieCardMetaData t3 = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.zombieData.knownZombies.Find(zd => zd.zombieName == zombieName && zd.zombieTier == 3);

                // Kills from tiers 2 and 3 are summed and then added to tier 1's own; for example,
                // kills of 10, 5 and 3 become 18 on tier 1 and 0 on the other two tiers.
                int totalKills = 0;
                if (t2 != null)
                        totalKills += t2.zombieKills;
                if (t3 != null)
                        totalKills += t3.zombieKills;

                // Upgrade thresholds come from the pooled zombie whose BaseData.name matches; if
                // none matches, no kill count is changed.
                Zombie zomb = Singleton<ZombiePool>.Instance.zombies.Find(z => z.BaseData.name == zombieName);
                if (t1 != null)
                {
                        totalKills += t1.zombieKills;
                        if (zomb != null)
                        {
                                t1.setKillCount(totalKills, zomb.BaseData.getKillsPerUpgrade(1));
                        }

                }
                // Tiers 2 and 3 are set to 0 only when a tier 1 entry exists to receive their kills.
                if (t1 != null && t2 != null && zomb != null)
                {
                        t2.setKillCount(0, zomb.BaseData.getKillsPerUpgrade(2));
                }
                if (t1 != null && t3 != null && zomb != null)
                {
                        t3.setKillCount(0, zomb.BaseData.getKillsPerUpgrade(3));
                }



        }
}

/// <summary>
/// Serializable so that an array of these, such as elementImageList, can be edited in the
/// Inspector; each entry pairs an element type with a sprite and a colour.
/// </summary>
[System.Serializable]
public class ElementSpriteColor
{
        public ElementType myElement;
        public Sprite myImage;
        public Color myColor;
}
