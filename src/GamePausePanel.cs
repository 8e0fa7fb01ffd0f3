using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The battle's pause button and pause screen. Init, once the stage has begun, shows the button;
/// pressing it toggles the pause, and the pause screen shows while the battle is paused.
/// </summary>
public class GamePausePanel : MonoBehaviour
{
    public Button pauseButton;
    public GameObject pauseScreen;

    public void Init()
    {
        pauseButton.onClick.RemoveListener(TogglePause);
        pauseButton.onClick.AddListener(TogglePause);
        pauseButton.gameObject.SetActive(true);
        pauseScreen.SetActive(false);
    }

    void OnEnable()
    {
        BattleController.OnBattlePaused += HandleOnBattlePaused;
    }

    void OnDisable()
    {
        BattleController.OnBattlePaused -= HandleOnBattlePaused;
    }

    void TogglePause()
    {
        SingleInstance<BattleController>.Instance.TogglePauseBattle();
    }

    void HandleOnBattlePaused(bool paused)
    {
        pauseScreen.SetActive(paused);
    }
}
