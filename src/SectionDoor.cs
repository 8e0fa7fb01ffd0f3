/*
 * Blocks a map section until the player unlocks it. Once the game and map are initialized, a door
 * destroys itself if it is already unlocked or if its locked level has a default-status progress
 * entry; otherwise it locks that level's section. Clicking the door after its previous level is
 * finished opens the shared section unlock panel, which gets an unlock callback only when both
 * star thresholds are met. The callback records the door as unlocked, plays the particles and
 * unlocks the section. Every door registers itself with that panel in Awake.
 */
using UnityEngine;
using System.Collections;

public class SectionDoor : MonoBehaviour
{
    public const int MAX_SECTION_ID = 5;

    public int doorID;

    public int lockedLevelId;
    public int normaltarsCountThreshold = 1;
    public int eliteStarCountThreshold = 1;

    public ParticleSystem dimishParticle;
    public int previousLevelID;
    /// <summary>
    /// Index of the locked level in the map's levelPoints, found in Init. Only non-negative values
    /// are used to lock or unlock.
    /// </summary>
    int lvlIndex;

    private void Awake()
    {
        SingleInstance<UI_CanvasOverlay>.Instance.SectionUnlockLogic.SectionDoors.Add(this);
    }

    void OnEnable()
    {
        StartCoroutine(Init());
    }

    private IEnumerator Init()
    {
        // Waits until the game controller, MapManager and the current map are all initialized,
        // because the checks below read the save and the map's level points.
        yield return new WaitUntil(() => GlobalGameController.initialized && SingleInstance<MapManager>.Instance != null && SingleInstance<MapManager>.Instance.currentMap != null && SingleInstance<MapManager>.Instance.currentMap.initialized);

        // unlockedDoorID holds the latest unlocked door. With a value of 2, doors 1 and 2 remove
        // themselves and door 3 stays.
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.unlockedDoorID >= doorID)
        {
            Destroy(gameObject);
            yield break;
        }

        LevelPointProgressData lvlProgressData = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.mapLevelProgressList.Find(lvl => lvl.id == lockedLevelId);
        // A missing progress entry keeps the door, while an entry whose status is the enum's
        // default value removes it.
        if (lvlProgressData != null && lvlProgressData.st == default(LevelStatus))
        {
            Destroy(gameObject);
            yield break;
        }

        // Kept in the field so the unlock callback can unlock the same level point later.
        lvlIndex = CustomMethods.FindIndexInArray(SingleInstance<MapManager>.Instance.currentMap.levelPoints, lvl => lvl.id == lockedLevelId);
        if (lvlIndex >= 0)
        {
            SingleInstance<MapManager>.Instance.currentMap.levelPoints[lvlIndex].LockSection();
        }
    }

    void OnMouseUpAsButton()
    {
        // Clicks that land on UI are ignored, and the door responds only once the level
        // previousLevelID has status hasFinished.
        if (InputController.IsTouchOverUI())
            return;

        int lvl = this.previousLevelID;
        LevelPointProgressData prevProgressData = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.mapLevelProgressList.Find(x => x.id == lvl);
        if (prevProgressData == null || prevProgressData.st != LevelStatus.hasFinished)
        {
            return;
        }

        // Both thresholds must be met for the unlock callback to be passed. For example, 12 normal
        // and 3 elite stars against 10 and 3 pass it; otherwise the panel opens without one.
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.NormalStarsCount >= normaltarsCountThreshold && Singleton<GlobalGameController>.Instance.CurrentPlayer.EliteStarsCount >= eliteStarCountThreshold)
        {
            SingleInstance<UI_CanvasOverlay>.Instance.SectionUnlockLogic.SetContent(doorID, normaltarsCountThreshold, eliteStarCountThreshold, true, OnSectionUnlockButtonClicked);
            SingleInstance<UI_CanvasOverlay>.Instance.SectionUnlockLogic.SetActive(true);
        }
        else
        {
            SingleInstance<UI_CanvasOverlay>.Instance.SectionUnlockLogic.SetContent(doorID, normaltarsCountThreshold, eliteStarCountThreshold, false, null);
            SingleInstance<UI_CanvasOverlay>.Instance.SectionUnlockLogic.SetActive(true);
        }

    }

    /// <summary>
    /// Same panel logic as a click, without the UI-touch and previous-level checks.
    /// </summary>
    public void OnMouseDownVirtual()
    {
        

        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.NormalStarsCount >= normaltarsCountThreshold && Singleton<GlobalGameController>.Instance.CurrentPlayer.EliteStarsCount >= eliteStarCountThreshold)
        {
            SingleInstance<UI_CanvasOverlay>.Instance.SectionUnlockLogic.SetContent(doorID, normaltarsCountThreshold, eliteStarCountThreshold, true, OnSectionUnlockButtonClicked);
            SingleInstance<UI_CanvasOverlay>.Instance.SectionUnlockLogic.SetActive(true);
        }
        else
        {
            SingleInstance<UI_CanvasOverlay>.Instance.SectionUnlockLogic.SetContent(doorID, normaltarsCountThreshold, eliteStarCountThreshold, false, null);
            SingleInstance<UI_CanvasOverlay>.Instance.SectionUnlockLogic.SetActive(true);
        }
    }

    void OnSectionUnlockButtonClicked(int sectionId)
    {
        // Saved so that Init destroys this door on any later enable.
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.unlockedDoorID = doorID;

        // Moved to the door's parent so the particles keep playing after this object is
        // deactivated below.
        dimishParticle.transform.SetParent(transform.parent);
        dimishParticle.Play();

        if (lvlIndex >= 0)
        {
            SingleInstance<MapManager>.Instance.currentMap.levelPoints[lvlIndex].UnlockSection();
        }

        gameObject.SetActive(false);
    }
}
