/*
 * When enabled, turns off this object's collider if the player's farthest level point is below 2,
 * the parent LevelPoint's id is 0 or 1, and that level's saved progress is hasFinished.
 */
using UnityEngine;

[RequireComponent(typeof(SphereCollider))]
public class LevelButton : MonoBehaviour {


    private void OnEnable()
    {
        // Once the player has reached level point 2 or beyond, the collider is left as it is.
        if(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId >= 2)
        {
            return;
        }   
        LevelPoint currentLevelPoint = GetComponentInParent<LevelPoint>();
        if(currentLevelPoint == null)
        {
            return;
        }


        if (currentLevelPoint.id <= 1)
        {
            LevelPointProgressData currentLevelPointProgress = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.
                                                                    mapLevelProgressList.Find(x => x.id == currentLevelPoint.id);
            if(currentLevelPointProgress != null && currentLevelPointProgress.st == LevelStatus.hasFinished)
            {
                GetComponent<Collider>().enabled = false;
            }

            
        }

    }

}
