/*
 * Drives single UI components through short scripted scenarios, each built from bare game objects
 * with only the fields the scenario needs. The scenarios cover a log opened over a panel, a reward
 * listed on the reward panel, dialog bubbles typing out text, a reload press clearing a hint, and
 * slow motion. Tests that need frames advance them with EngineHost.Step, and singletons are
 * reached through Singleton<T>.Instance.
 */
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class UiTests
{
    public UiTests()
    {
        // Xunit creates a new instance for each test, so this reset and the directory change run
        // before every test.
        EngineHost.Reset();
        // Relative paths the game reads then resolve against the test output folder.
        Directory.SetCurrentDirectory(System.AppContext.BaseDirectory);
    }

    /// <summary>
    /// Builds a named object parented under the given one, so the UI component can hold its parts
    /// as children.
    /// </summary>
    static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    [Fact]
    public void LogOpenedOverAPanelLeavesThePanelStackAsItWasWhenClosed()
    {
        UI_PanelController controller = new GameObject("panels").AddComponent<UI_PanelController>();
        UI_BundleInfoPanel panel = new GameObject("bundle info").AddComponent<UI_BundleInfoPanel>();
        panel.background = Child(panel.gameObject, "background");
        panel.foreground = Child(panel.gameObject, "foreground");
        panel.showPanel();
        // Copied into a new list, because the controller's own list changes while the log is open
        // and could not serve as the baseline.
        List<UI_Panel> before = new List<UI_Panel>(controller.panelStack);

        UILog log = new GameObject("log").AddComponent<UILog>();
        log.foreground = Child(log.gameObject, "foreground");
        log.background = Child(log.gameObject, "background");
        log.text = Child(log.gameObject, "text").AddComponent<Text>();
        log.close_button = Child(log.gameObject, "close").AddComponent<Button>();
        log.confirm_button = Child(log.gameObject, "confirm").AddComponent<Button>();
        Child(log.confirm_button.gameObject, "label").AddComponent<TextMeshProUGUI>();
        log.ShowLog("No connection", pauseGame: false, editorOnly: false);

        // The last entry is the top of the stack, so the log must sit above the bundle panel.
        Assert.Equal(UI_Panel.panelType.uilog, controller.panelStack[controller.panelStack.Count - 1].myType);
        log.HideLog();
        // List equality compares in order, so closing the log must remove only its own entry.
        Assert.Equal(before, controller.panelStack);
        panel.hidePanel();
        Assert.Empty(controller.panelStack);
        Assert.False(panel.foreground.activeSelf);
    }

    [Fact]
    public void RewardGrantedForGoodIsListedOnTheRewardPanel()
    {
        GlobalGameController game = Singleton<GlobalGameController>.Instance;
        // Disabled so the game controller's own updates stay out of the test.
        game.enabled = false;
        Player player = game.gameObject.AddComponent<Player>();
        typeof(GlobalGameController).GetProperty("CurrentPlayer").SetValue(game, player);
        Singleton<ItemPool>.Instance.Init(ItemPool.LoadCatalog());
        new GameObject("panels").AddComponent<UI_PanelController>();
        UI_RewardPanel panel = new GameObject("reward panel").AddComponent<UI_RewardPanel>();
        panel.foreground = Child(panel.gameObject, "foreground");

        player.PickRewardPermantently(new Reward(ItemType.gems, 30));
        panel.showPanel();

        // Assert.Single fails on zero or several entries and returns the one entry.
        UI_RewardPanel.IconName entry = Assert.Single(panel.rewardList);
        // The expected name comes from the text database entry, not from a fixed string.
        Assert.Equal(Singleton<TextDatabase>.Instance.uielementDict["gems_n"], entry.name);
        Assert.Equal(30, entry.amount);
        Assert.False(entry.isRandom);
        panel.hidePanel();
        Assert.Empty(panel.rewardList);
    }

    [Fact]
    public void DialogLinesAreTypedOutInOrderAndEachBubbleEnds()
    {
        GameObject prefab = new GameObject("bubble");
        UIDialogBubble bubblePrefab = prefab.AddComponent<UIDialogBubble>();
        bubblePrefab.bubble = prefab.AddComponent<Image>();
        bubblePrefab.text = Child(prefab, "text").AddComponent<Text>();
        DialogManager manager = Singleton<DialogManager>.Instance;
        manager.uiDialogBubble_upperLeft_mid = bubblePrefab;
        RectTransform anchor = new GameObject("hero anchor").AddComponent<RectTransform>();
        string[] lines = { "Watch out", "Here they come" };
        List<string> shown = new List<string>();
        int ended = 0;

        foreach (string line in lines)
        {
            UIDialogBubble bubble = manager.ShowDialogByAnchor(anchor, Vector2.zero, line, DialogManager.DialogBubbleStyle.upperLeft_mid, Color.black, Color.white, 0.1f, 0.2f);
            bubble.OnDialogOver = () => ended++;
            Text text = bubble.text;
            // The 600-frame cap makes a bubble that never ends fail the asserts below instead of
            // hanging. Unity's == treats a destroyed bubble as null, which ends the loop.
            for (int frame = 0; frame < 600 && bubble != null; frame++)
            {
                // The shown text must always be a prefix of the full line, so characters only
                // appear in order.
                Assert.StartsWith(text.text, line);
                shown.Add(text.text);
                EngineHost.Step();
            }
            Assert.True(bubble == null);
            Assert.Equal(line, shown[shown.Count - 1]);
        }

        Assert.Equal(2, ended);
        // Some frame showed exactly "W", so the first line was revealed one character at a time.
        Assert.Contains("W", shown);
    }

    [Fact]
    public void SwitchHeroHintIsTakenAwayWhenTheReloadButtonIsPressed()
    {
        GameObject buttonObject = new GameObject("reload");
        // Kept inactive until the button field is set, so the component wakes with it in place.
        buttonObject.SetActive(false);
        BattleButtonReload reload = buttonObject.AddComponent<BattleButtonReload>();
        reload.button = buttonObject.AddComponent<Button>();
        buttonObject.SetActive(true);
        SwitchHeroHint hint = new GameObject("hint").AddComponent<SwitchHeroHint>();
        hint.isShowingHint = true;

        reload.button.OnPointerClick(null);

        Assert.False(hint.isShowingHint);
    }

    [Fact]
    public void SlowMotionHoldsTheGameSlowForItsLengthThenGivesBackFullSpeed()
    {
        new GameObject("slow motion").AddComponent<SlowMotion>();
        PinballUtility utility = new GameObject("utility").AddComponent<PinballUtility>();
        // One frame first, so both components have started before slow motion is asked for.
        EngineHost.Step();

        utility.SlowMotionInstant(0.2f, 0.5f);
        EngineHost.Step();
        // After one frame the time scale is exactly the requested 0.2.
        Assert.Equal(0.2f, Time.timeScale);
        EngineHost.Step(40);

        Assert.Equal(1f, Time.timeScale);
    }
}
