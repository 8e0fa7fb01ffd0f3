/*
 * Builds the events window. initPanel refreshes the activity pool, creates one top button per
 * active, unfinished event and presses the first. A press routes to eventButtonPressed, which
 * fills in the time, name and rule texts and rebuilds the lower list with bonus rows and tiered
 * reward rows. For two progress types, shouldCreateTAR filters reward rows by looking at rows
 * already built, so build order matters. hidePanel clears the content and uploads zipped quest
 * data.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using System.Linq;

public class UI_EventPanel : UI_Panel {

    [Header("Texts")]
    public Text eventNameText;
    public TMPro.TextMeshProUGUI bannerText;
    public TMPro.TextMeshProUGUI subbannerText;
    public Text TimeText;
    public Text RuleText;
    public Text eventTimeText;
    public Text eventRuleText;
    public Text singleTextBox;
    public Text singleTextBox2;


    [Header("Transforms")]
    public Transform upperHorizontalContent;
    public Transform lowerVerticalContent;

    [Header("Prefabs")]
    public GameObject upperEventButtonPrefab;
    public GameObject lowerTieredRewardPrefab;
    public GameObject lowerBonusPanelPrefab;

    [Header("Other")]
    public GameObject leftArrow;
    public GameObject rightArrow;

    [Header("Other")]
    public List<globalMultiplierImage> gmList;
    public List<charAttrImage> caList;

    [System.Serializable]
    public class globalMultiplierImage {
        public globalMultiplier myMultiplier;
        public Sprite mySprite;
    }

    [System.Serializable]
    public class charAttrImage {
        public CharacterAttributeName myAttr;
        public Sprite mySprite;
    }

    /// <summary>
    /// Event currently shown in the lower list.
    /// </summary>
    EventActivity tempAct;

    public override void showPanel() {
        base.showPanel();

        clearPanel();
        initPanel();
    }

    public override void hidePanel() {
        // Closing the panel also uploads the zipped quest basic and progress data under
        // "questBasic" and "questProgress".
        clearPanel();
        base.hidePanel();

        // upload playerSave quest base and progress
        PlayerSaveZipper zipper = new PlayerSaveZipper();
        var basic = zipper.ZipQuestBasicData();
        var progress = zipper.ZipQuestProgressData();

        Dictionary<string, string> userData = new Dictionary<string, string>() {
            {"questBasic", basic },
            {"questProgress", progress }
        };
        Singleton<PlayFabTitleDataManager>.Instance.uploadCurrentUserTitleData(userData);
    }

    public void clearPanel() {
        this.eventNameText.text = string.Empty;
        this.eventTimeText.text = string.Empty;
        this.eventRuleText.text = string.Empty;

        // Unity's Destroy takes effect at the end of the frame, so these children still exist
        // until then.
        foreach (Transform child in upperHorizontalContent) {
            Destroy(child.gameObject);
        }
        foreach (Transform child in lowerVerticalContent) {
            Destroy(child.gameObject);
        }
    }

    public void initPanel() {
        Singleton<ActivityPool>.Instance.updateActivities();

        bannerText.text = Singleton<TextDatabase>.Instance.uielementData.ea_events;
        subbannerText.text = Singleton<TextDatabase>.Instance.uielementData.ea_rules;
        TimeText.text = Singleton<TextDatabase>.Instance.uielementData.ea_time;
        RuleText.text = Singleton<TextDatabase>.Instance.uielementData.ea_info;

        foreach (Transform child in upperHorizontalContent) {
            Destroy(child.gameObject);
        }

        // Only events that are active and not complete get a button.
        foreach (EventActivity act in Singleton<ActivityPool>.Instance.activities) {
            if (act.isEventActive && !act.isComplete()) {
                GameObject g = Instantiate(this.upperEventButtonPrefab, this.transform.position, Quaternion.identity);
                g.transform.SetParent(this.upperHorizontalContent);
                g.transform.localScale = Vector3.one;
                // eventID must be set before updateDot, which looks the event up by that ID.
                g.GetComponent<UI_EventPanel_Button>().eventID = act.eventID;
                g.GetComponent<UI_EventPanel_Button>().myImage.sprite = Singleton<GlobalGameController>.Instance.GetIcon(act.iconPath);
                g.GetComponent<UI_EventPanel_Button>().updateDot();
            }

        }

        // This checks the pool size, not the button count; with no buttons, setSelected simply
        // presses nothing.
        if (Singleton<ActivityPool>.Instance.activities.Count > 0) {
            this.setSelected();
        }
    }


    /// <summary>
    /// Presses only the first child that has a button component, which selects and displays that
    /// event.
    /// </summary>
    public void setSelected() {
        bool hasPassedFirst = false;
        foreach (Transform child in this.upperHorizontalContent) {
            if (child.GetComponent<UI_EventPanel_Button>() != null) {
                if (!hasPassedFirst) {
                    child.GetComponent<UI_EventPanel_Button>().OnPressed();
                    hasPassedFirst = true;
                }
            }
        }
    }

    public void eventButtonPressed(string id) {
        this.tempAct = Singleton<ActivityPool>.Instance.activities.Find((EventActivity act) => (act.eventID == id));
        float timeLeft;

        // Time left picks a unit ladder: under 60 shows seconds, under 3600 minutes, under a day
        // hours, and under 1000 years days; for example 7200 shows 2 hours. Anything longer shows
        // no limit.
        if (this.tempAct.displayTimeRemaining) {
            timeLeft = this.tempAct.timeRemaining();
            if (timeLeft < 60) {
                eventTimeText.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.ea_secLeft, timeLeft);
            } else if (timeLeft < 3600) {
                eventTimeText.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.ea_minLeft, Mathf.FloorToInt(timeLeft / 60));
            } else if (timeLeft < 3600 * 24) {
                eventTimeText.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.ea_hourLeft, Mathf.FloorToInt(timeLeft / (3600)));
            } else if (timeLeft < 3600f * 24 * 365 * 1000) {
                eventTimeText.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.ea_dayLeft, Mathf.FloorToInt(timeLeft / (3600 * 24)));
            } else {
                eventTimeText.text = Singleton<TextDatabase>.Instance.uielementData.ea_noLimit;
            }
        } else if ((this.tempAct.Mo == 1) || (this.tempAct.Tu == 1) || (this.tempAct.We == 1) || (this.tempAct.Th == 1) || (this.tempAct.Fr == 1) || (this.tempAct.Sa == 1) || (this.tempAct.Su == 1)) {
            eventTimeText.text = Singleton<TextDatabase>.Instance.uielementData.ea_weeklyEvent;
        } else {
            eventTimeText.text = this.tempAct.startDate.getDateAsFormatMonthDayHour() + " - " + this.tempAct.endDate.getDateAsFormatMonthDayHour();
        }

        eventNameText.text = this.tempAct.getName(Singleton<TextDatabase>.Instance.currentLanguage);
        eventRuleText.text = this.tempAct.getDesc(Singleton<TextDatabase>.Instance.currentLanguage);

        foreach (Transform child in this.lowerVerticalContent) {
            Destroy(child.gameObject);
        }
        // DetachChildren empties the container at once, because Destroy is deferred. Otherwise
        // shouldCreateTAR would still count and inspect the previous event's rows.
        this.lowerVerticalContent.DetachChildren();

        foreach (Activity a in this.tempAct.activities) {
            // Sprites are paired with bonus strings by position, so bonusSprite must return at
            // least as many entries as bonusList.
            if (a as Activity_PassiveBonus != null) {
                List<Sprite> imageList = (a as Activity_PassiveBonus).bonusSprite();
                int index = 0;
                foreach (string s in (a as Activity_PassiveBonus).bonusList()) {
                    GameObject g = Instantiate(this.lowerBonusPanelPrefab, this.transform.position, Quaternion.identity);
                    g.transform.SetParent(this.lowerVerticalContent);
                    g.transform.localScale = Vector3.one;
                    g.GetComponent<UI_EventPanel_BonusItem>().imageItem.sprite = imageList[index];
                    g.GetComponent<UI_EventPanel_BonusItem>().textItem.text = s;
                    index++;
                }
            }

            // Progress is updated before the rewards are read, so currentAmount is fresh for the
            // filter.
            if (a as Activity_PlayerAction != null) {
                int index = 0;

                if (a as Activity_Progress != null) {
                    (a as Activity_Progress).updateProgress();
                }

                if (a as Activity_Quest != null) {
                    (a as Activity_Quest).updateProgress();
                }

                if (a as Activity_Collection_Costume != null) {
                    (a as Activity_Collection_Costume).updateProgress();
                }

                // create is reassigned per reward only for the two filtered progress types; for
                // every other activity it stays true.
                bool create = true;
                foreach (tieredActivityReward i in (a as Activity_PlayerAction).myRewards) {
                    if (a as Activity_Progress != null) {
                        if ((a as Activity_Progress).myType == Activity_Progress.progressType.specificHeroLevel || (a as Activity_Progress).myType == Activity_Progress.progressType.eventLeaderboard) {
                            create = shouldCreateTAR(index, i, (a as Activity_Progress));
                        }
                    }

                    if (create) {
                        GameObject g = Instantiate(this.lowerTieredRewardPrefab, this.transform.position, Quaternion.identity);
                        g.transform.SetParent(this.lowerVerticalContent);
                        g.transform.localScale = Vector3.one;
                        g.GetComponent<UI_EventPanel_TieredRewardPanel>().init(index, i, (a as Activity_PlayerAction));
                    }
                    // index advances for skipped rewards too, so it matches the reward's position
                    // in myRewards and ClaimedRewards.
                    index++;
                }
            }

        }

        // The same texts are also combined into two single text blocks, with the event name in
        // white.
        singleTextBox.text = $"<color=white>{eventNameText.text}</color>\n" +
            $"{TimeText.text}\n" +
            $"{RuleText.text}";

        singleTextBox2.text = $"\n" +
            $"{eventTimeText.text}\n" +
            $"{eventRuleText.text}" ;

    }

    /// <summary>
    /// Checks run in order: claimed gives false, reached gives true, then a true if the last row
    /// built has the same param0 and was reached or claimed, so the next tier shows. After that,
    /// any other row with the same param0 gives false. For example, with tiers 10/20/30 and current
    /// 15, tiers 10 and 20 show and 30 doesn't.
    /// </summary>
    public bool shouldCreateTAR(int index, tieredActivityReward tar, Activity_Progress apa) {
        // if it has been claimed, do not create
        if (apa.ClaimedRewards.Contains(index))
            return false;
        if (tar.neededAmount <= apa.currentAmount || apa.ClaimedRewards.Contains(index))
            return true;

        //if its the last element(which has the highest needed amount), create
        if (lowerVerticalContent.childCount > 0) { 
            var lastElement = lowerVerticalContent.GetChild(lowerVerticalContent.childCount - 1);
            UI_EventPanel_TieredRewardPanel lastTAR = lastElement.GetComponent<UI_EventPanel_TieredRewardPanel>(); 
            if (lastTAR != null && lastTAR.myAPA is Activity_Progress) {
                Activity_Progress lastAPA = lastTAR.myAPA as Activity_Progress;
                if (lastAPA.param0 == apa.param0) {
                    if (lastTAR.myTAR.neededAmount <= apa.currentAmount || 
                        lastAPA.ClaimedRewards.Contains(lastAPA.myRewards.ToList().IndexOf(lastTAR.myTAR))) {
                        return true;
                    }
                }
                
            }
        }

        // Scans every built row; a single existing row with the same param0 blocks this unreached
        // tier.
        foreach (Transform child in lowerVerticalContent) {
            UI_EventPanel_TieredRewardPanel testTAR = child.GetComponent<UI_EventPanel_TieredRewardPanel>();
            if (testTAR != null) {
                Activity_Progress testAPA = testTAR.myAPA as Activity_Progress;
                // if a reward of the same progress type has already been created, do not create another
                if (testAPA != null && apa != null && testAPA.param0 != null && apa.param0 != null && testAPA.param0 == apa.param0) {
                    return false;
                }
            }
        }
        // create new
        return true;
    }

    /// <summary>
    /// Returns the sprite of the first entry whose multiplier matches.
    /// </summary>
    public Sprite getSprite(globalMultiplier multiplier) {
        return this.gmList.Find((globalMultiplierImage mult) => mult.myMultiplier == multiplier).mySprite;
    }

    public Sprite getSprite(CharacterAttributeName charAttrName) {
        return this.caList.Find((charAttrImage cai) => cai.myAttr == charAttrName).mySprite;
    }
}
