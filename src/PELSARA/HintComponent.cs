/*
 * Base class for hints that follows battle state through static events. A hint becomes active when
 * a battle begins, and it records whether any tutorial is running and whether the battle is
 * paused. ShowHint and HideHint do nothing here. Subclasses that override OnEnable or OnDisable
 * must call these versions to keep the subscriptions.
 */
using UnityEngine;

namespace PELSARA
{
    /// <summary>
    /// 提示物件
    /// </summary>
    public class HintComponent : MonoBehaviour, ILevelID, IActive
    {
        public bool isShowingHint = false;
        protected GameObject hintInstance = null;
        protected bool isGamePaused = false;
        protected bool inTutorial = false;
        bool isActive = false;

        /// <summary>
        /// Reports false until the hint is activated, and only then reads the battle's cinematic
        /// state.
        /// </summary>
        protected bool inCinematic {
            get
            {
                if (isActive == false)
                {
                    return false;
                }

                return SingleInstance<BattleController>.Instance.InCinematic;
            }
        }

        public int LevelID { get; set; }

        protected virtual void OnEnable()
        {
            BattleController.OnBattleBegan += BattleController_OnBattleBegan;
            TutorialComponent.OnTutorialStarted += HandleOnTutorialStated;
            TutorialComponent.OnTutorialCompleted += HandleOnTutorialCompleted;
            BattleController.OnBattlePaused += GameController_OnBattlePaused;
        }

        protected virtual void OnDisable()
        {
            BattleController.OnBattleBegan -= BattleController_OnBattleBegan;
            TutorialComponent.OnTutorialStarted -= HandleOnTutorialStated;
            TutorialComponent.OnTutorialCompleted -= HandleOnTutorialCompleted;
            BattleController.OnBattlePaused -= GameController_OnBattlePaused;
        }

        public void SetActive(bool active)
        {
            isActive = active;
        }

        public bool IsActivated { get { return isActive; } }


        /// <summary>
        /// Within this class, activation is only ever set to true, here when a battle begins.
        /// </summary>
        private void BattleController_OnBattleBegan()
        {
            SetActive(true);
        }

        /// <summary>
        /// Any tutorial starting or completing sets this one shared flag; it does not record which
        /// tutorial.
        /// </summary>
        private void HandleOnTutorialStated(TutorialComponent tutorial)
        {
            inTutorial = true;
        }

        private void HandleOnTutorialCompleted(TutorialComponent tutorial)
        {
            inTutorial = false;
        }

        private void GameController_OnBattlePaused(bool paused)
        {
            isGamePaused = paused;
        }
                
        public virtual void ShowHint()                  { }

        public virtual void HideHint() { }
    }
}
