/*
 * Runs gacha draws for the shop. Single draws and ten-pulls are sent as the PlayFab cloud
 * functions OpenGatcha and OpenTenGachas, and both share OpenResultCallback, which deserializes
 * the reply and hands it to ParseResult or Parse10Result. Those parsers either apply the rewards
 * to the current player and open a reward panel, or, while testMode is set, only tally drop
 * statistics. OpenFakeGatcha is a tutorial path that builds a GatchaResult locally and feeds it to
 * the same ParseResult. A test run goes from StartRepeatingTest to the RepeatTest coroutine to
 * ImWriteLog, and callcount compared with expectedCall decides when the log is written.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using PlayFab;
using PlayFab.ClientModels;
using System.Linq;
using PlayFab.Json;
using ZombieRollerz;

/// <summary>
/// Shape of one draw's result. Code 0 means success; any other code is shown to the player together
/// with msg. ParseResult copies GC into the gold balance and GM into the gems balance, and
/// OpenFakeGatcha fills both from those same balances.
/// </summary>
[Serializable]
public class GatchaResult
{
	public int code;
	public int GC;
	public int GM;
	public int dust;
	public string msg;
	/// <summary>
	/// Items granted by the draw; entries with an amount of 0 or less are not added to the player.
	/// </summary>
	public List<ItemInfo> itemsInfo;
	/// <summary>
	/// ParseResult treats a level above 0 as a skill drop and otherwise looks for a hero among
	/// itemsInfo. An empty id makes OpenResultCallback read the reply again as a ten-pull.
	/// </summary>
	public SkillInfo skillInfo;



	/// <summary>
	/// Walks itemsInfo in order and returns the first entry whose id matches an ItemPool item that
	/// is a HeroItem, or null when none does. Each entry costs a linear search of the pool, and
	/// itemsInfo must not be null.
	/// </summary>
	public Item findHeroItem()
	{
		Item tmpItem;

		foreach (ItemInfo grii in itemsInfo)
		{
			tmpItem = Singleton<ItemPool>.Instance.items.Find(delegate (Item it) {
				return it.ItemId == grii.id;
			});

			if (tmpItem != null && tmpItem is HeroItem)
			{
				return tmpItem;
			}
		}
		return null;
	}


	/// <summary>
	/// Serializable so the JSON deserializers can fill it. instanceId reaches ItemMetaData only for
	/// single draws; ten-pull items get an empty instance id.
	/// </summary>
	[Serializable]
	public struct ItemInfo
	{
		public ItemInfo(string _id, string _instanceId, int _amount)
		{
			this.id = _id;
			this.instanceId = _instanceId;
			this.amount = _amount;
		}
		public string id;
		public string instanceId;
		public int amount;
	}
	/// <summary>
	/// Drawn skill id, level and dust. Both parsers add a positive dust value to the player's
	/// skillDust bank.
	/// </summary>
	[Serializable]
	public struct SkillInfo
	{
		public SkillInfo(string _id, int _level, int _dust)
		{
			this.id = _id;
			this.level = _level;
			this.dust = _dust;
		}
		public string id;
		public int level;
		public int dust;
	}
}

public class GatchaShop : MonoBehaviour
{
	/// <summary>
	/// Indexed by the ball index passed to OpenFakeGatcha. Each entry supplies the fake skill pool,
	/// the gacha type and whether that draw is free.
	/// </summary>
	public List<TutorialGachaBall> tutorialGachaBallList;
	/// <summary>
	/// Filled in Awake with inactive children included, so enableButtons can reveal buttons that
	/// start hidden. OpenFakeGatcha also reads price and currency code from it.
	/// </summary>
	private UI_Shop_GachaButton[] gachaButtonList;

	/// <summary>
	/// StartRepeatingTest reads these four fields once as draw counts; text that is not a number
	/// counts as 0.
	/// </summary>
	public InputField normal;
	public InputField precious;
	public InputField ultimate;
	public InputField tenlian;
	/// <summary>
	/// One row per distinct id and level pair, built during a test run, then sorted and summed by
	/// ImWriteLog.
	/// </summary>
	private List<SkillInfo> skillTestStats;
	private Dictionary<string, int> itemTestStats;
	private Dictionary<string, int> skillTypeTestStats;
	private Dictionary<SkillMetaData.Rarity, int> skillRarityTestStats;
	/// <summary>
	/// Seeded with levels 1 to 5 only; ImWriteLog indexes it by each drawn level.
	/// </summary>
	private Dictionary<int, int> skillLevelTestStats;
	private int totalDust;
	/// <summary>
	/// Replies handled in the current test run, counting successes and failures alike; a ten-pull
	/// counts once.
	/// </summary>
	private int callcount;
	/// <summary>
	/// While true, replies only update the statistics, the loading panel stays hidden, and
	/// StartRepeatingTest ignores further starts. ImWriteLog clears it.
	/// </summary>
	private bool testMode;
	/// <summary>
	/// Type of the latest request. The parsers use it to build the ticket id gacha_&lt;type&gt; to
	/// decrement, and for analytics.
	/// </summary>
	public string currentType;

	/// <summary>
	/// Set by OpenFakeGatcha and cleared by single-draw requests. While it is true, the parsers do
	/// not decrement a ticket item.
	/// </summary>
	public bool openedFakeGacha;
	/// <summary>
	/// Level the player owned before the latest single draw applied its skill, or -1 if the skill
	/// was not owned.
	/// </summary>
	public int oldSkillLevel;
	/// <summary>
	/// Same value for each draw of the latest ten-pull, in draw order. Parse10Result replaces the
	/// array with one sized to the number of draws.
	/// </summary>
	public int[] oldSkillLevel10;

	/// <summary>
	/// Parsed test counts for normal, precious, ultimate and ten-pull draws.
	/// </summary>
	private int testN;
	private int testP;
	private int testU;
	private int testT;
	/// <summary>
	/// Total number of draw requests the test run expects, one per precious, ultimate and ten-pull
	/// count entered. RepeatTest sends no normal draws, so testN is not counted.
	/// </summary>
	private int expectedCall
	{
		get
		{
			return testP + testU + testT;
		}
	}

	public delegate void OnGachaSuccess();
	/// <summary>
	/// Raised after a successful non-test draw has been applied and before the reward panel opens.
	/// Being static, it is shared by every GatchaShop instance.
	/// </summary>
	public static event OnGachaSuccess onGachaSuccess;

	/// <summary>
	/// Seeds the statistic tables so they exist before any test run; StartRepeatingTest seeds them
	/// again for each run. oldSkillLevel10 holds 11 slots until the first ten-pull resizes it.
	/// </summary>
	public GatchaShop()
	{
		this.skillTestStats = new List<SkillInfo>();
		this.itemTestStats = new Dictionary<string, int>();
		this.skillTypeTestStats = new Dictionary<string, int>() { { "BallModifier", 0 }, { "UltimateSkill", 0 }, { "PassiveSkill", 0 } };
		this.skillRarityTestStats = new Dictionary<SkillMetaData.Rarity, int>() { { SkillMetaData.Rarity.normal, 0 }, { SkillMetaData.Rarity.epic, 0 }, { SkillMetaData.Rarity.legendary, 0 } };
		this.skillLevelTestStats = new Dictionary<int, int>() { { 1, 0 }, { 2, 0 }, { 3, 0 }, { 4, 0 }, { 5, 0 } };
        this.oldSkillLevel10 = new int[11];
	}

	private void Awake()
	{
		this.gachaButtonList = this.GetComponentsInChildren<UI_Shop_GachaButton>(true);
	}

	public void enableButtons()
	{
		foreach (UI_Shop_GachaButton gachaButton in gachaButtonList)
		{
			gachaButton.gameObject.SetActive(true);
		}
	}

	public void updateGachaButtons()
	{
		foreach (UI_Shop_GachaButton gachaButton in gachaButtonList)
		{
			gachaButton.setPriceColor();
		}
	}

	/// <summary>
	/// Starts a test run unless one is already going: it resets every tally, reads the four counts
	/// and starts RepeatTest. Example: precious 2, ultimate 1 and tenlian 3 give an expectedCall of
	/// 6.
	/// </summary>
	public void StartRepeatingTest()
	{
		if (this.testMode)
		{
			return;
		}
		this.testMode = true;

		this.skillTestStats = new List<SkillInfo>();
		this.itemTestStats = new Dictionary<string, int>();
		this.skillTypeTestStats = new Dictionary<string, int>() { { "BallModifier", 0 }, { "UltimateSkill", 0 }, { "PassiveSkill", 0 } };
		this.skillRarityTestStats = new Dictionary<SkillMetaData.Rarity, int>() { { SkillMetaData.Rarity.normal, 0 }, { SkillMetaData.Rarity.epic, 0 }, { SkillMetaData.Rarity.legendary, 0 } };
		this.skillLevelTestStats = new Dictionary<int, int>() { { 1, 0 }, { 2, 0 }, { 3, 0 }, { 4, 0 }, { 5, 0 } };
		this.callcount = 0;
		this.totalDust = 0;

		if (!int.TryParse(this.normal.text, out testN))
		{
			testN = 0;
		}
		if (!int.TryParse(this.precious.text, out testP))
		{
			testP = 0;
		}
		if (!int.TryParse(this.ultimate.text, out testU))
		{
			testU = 0;
		}
		if (!int.TryParse(this.tenlian.text, out testT))
		{
			testT = 0;
		}

		base.StartCoroutine(this.RepeatTest());
	}

	/// <summary>
	/// Sends precious draws, then ultimate draws, then ultimate ten-pulls paid with normal
	/// currency, three seconds apart and without waiting for replies. The callbacks count the
	/// replies and stop this coroutine on a failure.
	/// </summary>
	private IEnumerator RepeatTest()
	{
		Singleton<UIGlobalCanvas>.Instance.uiLog.ShowLog("Start testing...", false, false, false, false, null, "confirm", null);


		for (int i = 0; i < testP; i++)
		{
			this.OpenPreciousGatcha();
			Singleton<UIGlobalCanvas>.Instance.uiLog.text.text = "Normal: " + testN + ", Precious: " + (i + 1);
			yield return new WaitForSeconds(3f);
		}
		for (int i = 0; i < testU; i++)
		{
			this.OpenUltimateGatcha();
			Singleton<UIGlobalCanvas>.Instance.uiLog.text.text = "Normal: " + testN + ", Precious: " + testP + ", Ultimate: " + (i + 1);
			yield return new WaitForSeconds(3f);
		}
		for (int i = 0; i < testT; i++)
		{
			// Each ten-pull is one request and one callcount step, which matches its single slot
			// in expectedCall.
			this.OpenTenGachas("ultimate", "normal");
			Singleton<UIGlobalCanvas>.Instance.uiLog.text.text = "Normal: " + testN + ", Precious: " + testP + ", Ultimate: " + testU + ", Tenlian: " + (i + 1);
			yield return new WaitForSeconds(3f);
		}
	}

	private void OpenPreciousGatcha()
	{
		this.OpenGatcha("precious");
	}

	private void OpenUltimateGatcha()
	{
		this.OpenGatcha("ultimate");
	}

	/// <summary>
	/// Single draw paid with normal currency, used by the test run. It clears openedFakeGacha and
	/// records the type before sending, because the callback reads both.
	/// </summary>
	private void OpenGatcha(string type)
	{
		this.openedFakeGacha = false;
		this.currentType = type;
		if (!this.testMode)
		{
			Singleton<PlayFabManager>.Instance.displayLoadingPanel(true);
		}
		PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest {
			FunctionName = "OpenGatcha",
			FunctionParameter = new
			{
				gatchaBall = type,
				currencyType = "normal"
			},
			GeneratePlayStreamEvent = new bool?(true)
		}, new Action<ExecuteCloudScriptResult>(this.OpenResultCallback), new Action<PlayFabError>(this.OpenErrorCallback), null, null);
	}

	/// <summary>
	/// Routes ultimate10 and precious10 to a ten-pull of the base type; any other type becomes one
	/// draw paid with oType. For ultimate10, currentType stays ultimate10, so the ticket looked up
	/// is gacha_ultimate10. precious10 records precious, which Parse10Result skips for ticket use.
	/// </summary>
	public void OpenGatcha(string type, string oType)
	{
		if (type.Equals("ultimate10"))
		{
			this.OpenTenGachas("ultimate", oType);
			currentType = type;
		}
		else if (type.Equals("precious10"))
		{
			this.OpenTenGachas("precious", oType);
			currentType = "precious";
		}
		else
		{
			this.openedFakeGacha = false;
			this.currentType = type;
			if (!this.testMode)
			{
				Singleton<PlayFabManager>.Instance.displayLoadingPanel(true);
			}
			PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest {
				FunctionName = "OpenGatcha",
				FunctionParameter = new
				{
					gatchaBall = type,
					currencyType = oType
				},
				GeneratePlayStreamEvent = new bool?(true)
			}, new Action<ExecuteCloudScriptResult>(this.OpenResultCallback), new Action<PlayFabError>(this.OpenErrorCallback), null, null);
		}

	}

	/// <summary>
	/// Sends one ten-pull request. It sets neither currentType nor openedFakeGacha, so both keep
	/// their earlier values unless the caller sets them.
	/// </summary>
	public void OpenTenGachas(string type, string oType)
	{
		if (!this.testMode)
		{
			Singleton<PlayFabManager>.Instance.displayLoadingPanel(true);
		}
		PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest {
			FunctionName = "OpenTenGachas",
			FunctionParameter = new
			{
				gatchaBall = type,
				currencyType = oType
			},
			GeneratePlayStreamEvent = new bool?(true)
		}, new Action<ExecuteCloudScriptResult>(this.OpenResultCallback), new Action<PlayFabError>(this.OpenErrorCallback), null, null);
	}

	/// <summary>
	/// Tutorial draw that never calls the server. It builds a successful GatchaResult locally,
	/// applies it through ParseResult, charges the matching shop price unless the ball is free,
	/// then uploads the skill save data.
	/// </summary>
	public void OpenFakeGatcha(int index)
	{
		AnalyticsManager.openGachaTutorial(index);

		//Guaranteed
		this.openedFakeGacha = true;
		GatchaResult gResult = new GatchaResult();
		gResult.code = 0;
		// Current balances are copied in so the setBank calls in ParseResult leave gold and gems
		// unchanged.
		gResult.GC = Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gold];
		gResult.GM = Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gems];
		gResult.itemsInfo = new List<GatchaResult.ItemInfo>();
		// Random.Range with int bounds excludes the upper bound, so every fake skill can be
		// picked; the list must not be empty.
		gResult.skillInfo = this.tutorialGachaBallList[index].fakeSkill[UnityEngine.Random.Range(0, this.tutorialGachaBallList[index].fakeSkill.Count)];
		currentType = this.tutorialGachaBallList[index].gachaType;

		this.ParseResult(gResult);

		//Charge
		if (!this.tutorialGachaBallList[index].isFree)
		{
			int chargeAmount = 0;
			string chargeType = string.Empty;
			// Takes price and currency from the button whose GachaType matches. With several
			// matches the last one wins; with none, the amount stays 0 and the code stays empty.
			foreach(UI_Shop_GachaButton mgb in gachaButtonList)
			{
				if (mgb.GachaType.Equals(this.tutorialGachaBallList[index].gachaType))
				{
					chargeAmount = mgb.GetPrice();
					chargeType = mgb.GetVCCode();
				}
			}
			Singleton<PlayFabManager>.Instance.subtractCurrency(chargeType, chargeAmount, false);
		}

		//Upload
		Dictionary<string,string> sd2u = new Dictionary<string, string>() { { "skill", JsonUtility.ToJson(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.skillData, false) } };
		Singleton<PlayFabTitleDataManager>.Instance.uploadCurrentUserTitleData(sd2u);
	}

	/// <summary>
	/// Shared by single draws and ten-pulls. It hides the purchase panel and, outside test mode,
	/// the loading panel, then either shows the error or decides which kind of reply it is and
	/// parses it.
	/// </summary>
	private void OpenResultCallback(ExecuteCloudScriptResult result)
	{
        SingleInstance<UI_CanvasOverlay>.Instance.PurchaseDescriptionPanel.hidePanel();
		if (!this.testMode)
		{
			Singleton<PlayFabManager>.Instance.hideLoadingPanel();
		}
		if (result.Error != null)
		{
			Singleton<UIGlobalCanvas>.Instance.uiLog.ShowLog(Singleton<TextDatabase>.Instance.uielementData.error_internet + result.Error.Error, false, false, false, false, null, "confirm", null);
			// A failed call still counts. The partial log is then written, and RepeatTest is
			// stopped along with any other coroutine on this component.
			if (this.testMode)
			{
				this.callcount++;
				this.ImWriteLog(false);
				base.StopAllCoroutines();
			}
		}
		else
		{
			try
			{
				// The untyped FunctionResult is serialized back to JSON so JsonIO can map it onto
				// GatchaResult. A reply whose skillInfo id comes back empty is read again as
				// GatchaResult10.
				GatchaResult gResult = JsonIO.Deserialization<GatchaResult>(PlayFab.Json.PlayFabSimpleJson.SerializeObject(result.FunctionResult));
				if (string.IsNullOrEmpty(gResult.skillInfo.id))
				{
					//It's 10-Gatchas
					GatchaResult10 gResult10 = JsonIO.Deserialization<GatchaResult10>(PlayFab.Json.PlayFabSimpleJson.SerializeObject(result.FunctionResult));
					Parse10Result(gResult10);
				}
				else {
					//Else it's a normal Gatcha
					ParseResult(gResult);
				}
			}
			catch (Exception)
			{
				// Any exception lands here and is only logged, including one thrown while the
				// parse methods apply rewards.
				Debug.LogError("Cannot deserialize gacha result");
			}
		}
	}

	/// <summary>
	/// Applies one draw result. On code 0 it either adds to the test tallies or updates the player
	/// and opens the reward panel. On any other code it shows code and msg, and a test run ends
	/// there.
	/// </summary>
	private void ParseResult(GatchaResult gResult)
	{
		if (gResult.code == 0)
		{
			if (this.testMode)
			{
				this.callcount++;
				// Amounts add up per item id across the run: two draws giving the same id with
				// amounts 2 and 3 leave 5.
				for (int i = 0; i < gResult.itemsInfo.Count; i++)
				{
					if (this.itemTestStats.ContainsKey(gResult.itemsInfo[i].id))
					{
						Dictionary<string, int> itemStats = this.itemTestStats;
						int itemAmount = itemStats[gResult.itemsInfo[i].id];
						itemAmount += gResult.itemsInfo[i].amount;
						itemStats[gResult.itemsInfo[i].id] = itemAmount;
					}
					else
					{
						this.itemTestStats[gResult.itemsInfo[i].id] = gResult.itemsInfo[i].amount;
					}
				}

				// Skills are counted per id and level pair, so the same skill at level 1 and at
				// level 2 gets two rows. SkillInfo here is the private class, so the indexer
				// returns a reference and count++ updates the stored row.
				int tsi = this.skillTestStats.FindIndex(delegate (SkillInfo item) { return item.id.Equals(gResult.skillInfo.id) && item.level == gResult.skillInfo.level; });
				if (tsi >= 0)
				{
					this.skillTestStats[tsi].count++;
				}
				else
				{
					SkillInfo newSk = new SkillInfo() { id = gResult.skillInfo.id, level = gResult.skillInfo.level, count = 1 };
					this.skillTestStats.Add(newSk);
				}

				// Level is set before the dust lookup so the dust figure matches the drawn level.
				// This writes to the object the pool returns.
				SkillMetaData skm = Singleton<SkillPool>.Instance.GetSkill(gResult.skillInfo.id);
				skm.Level = gResult.skillInfo.level;
				Dictionary<SkillMetaData.Rarity, int> skm_rar = this.skillRarityTestStats;
				SkillMetaData.Rarity skm_key = skm.SkillRarity;
				skm_rar[skm_key] = skm_rar[skm_key] + 1;
				this.totalDust += Singleton<PlayFabManager>.Instance.GetSkillToDustAmount(skm);

				// Once the replies reach expectedCall, the finished log is written. With 2
				// precious draws and 1 ten-pull, the third reply triggers it.
				if (callcount >= expectedCall)
				{
					ImWriteLog(true);
				}
			}
			else
			{
				Activity.consumeItem_Add(ItemType.gacha, 1);
                Singleton<QuestPool>.Instance.advanceSimpleCounterQuests(1, SimpleCounterQuest.countType.UseGacha);
                

                Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
				// The balances in the result replace the local ones outright rather than adjusting
				// them.
				player.setBank(ItemType.gold, gResult.GC);
				player.setBank(ItemType.gems, gResult.GM);


				// A positive level means a skill was drawn; otherwise the reward is expected to be
				// a hero among itemsInfo.
				if (gResult.skillInfo.level > 0)
				{
                    //Add skill
                    SkillMetaData.ProgressData localsk = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.skillData.ownedSkills.Find((SkillMetaData.ProgressData sk) => {
                        return sk.id == gResult.skillInfo.id;
                    });
                    if (localsk != null)
                    {
                        // Read before AddSkill is called; -1 marks a skill the player did not own.
                        this.oldSkillLevel = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.skillData.ownedSkills.Find((SkillMetaData.ProgressData sk) =>
                        {
                            return sk.id == gResult.skillInfo.id;
                        }).level;
                    }
                    else
                    {
                        this.oldSkillLevel = -1;
                    }
                    player.AddSkill(gResult.skillInfo.id, gResult.skillInfo.level);
				}
				else
				{
                    // This is the reward panel's findHeroItem, not GatchaResult's. The hero is
                    // added only when the player lacks it and the HeroPool has it, and only then
                    // is the hero data uploaded.
                    Item heroItemRaw = SingleInstance<UI_GachaRewardPanel>.Instance.findHeroItem(gResult.itemsInfo);
                    HeroItem heroItem = (HeroItem)heroItemRaw;
                    if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.ContainsHero(heroItem.heroID) && Singleton<HeroPool>.Instance.HasAvailableHero(heroItem.heroID))
                    {
                        HeroMetaData newHero = new HeroMetaData
                        {
                            id = heroItem.heroID,
                            ownerId = Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.savedID
                        };
                        
                        Singleton<GlobalGameController>.Instance.CurrentPlayer.AddHero(newHero);
                        Singleton<GlobalGameController>.Instance.CurrentPlayer.UpdateHeroMetaDataFromHeros();
                        Dictionary<string, string> hd2u = new Dictionary<string, string>() { { "hero", JsonUtility.ToJson(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData) } };
                        Singleton<PlayFabTitleDataManager>.Instance.uploadCurrentUserTitleData(hd2u);
                    }
				}

				// Skill draws and hero draws both grant their listed items; zero amounts are
				// skipped.
				foreach (GatchaResult.ItemInfo item_itemsInfo2 in gResult.itemsInfo)
				{
					if (item_itemsInfo2.amount > 0)
					{
						player.AddLocalItem(new ItemMetaData(item_itemsInfo2.id, item_itemsInfo2.instanceId, item_itemsInfo2.amount));
					}
				}

                if (gResult.skillInfo.dust > 0)
                {
                    Singleton<GlobalGameController>.Instance.CurrentPlayer.addToBank(ItemType.skillDust, gResult.skillInfo.dust);
                }

                //Use gacha
                if (!this.openedFakeGacha)
                {
                    // The ticket id is gacha_ plus currentType, for example gacha_precious. If the
                    // player holds no such item, nothing changes.
                    string comparisonID = "gacha_" + currentType;
                    ItemMetaData ismt = Singleton<GlobalGameController>.Instance.CurrentPlayer.items.Find(delegate (ItemMetaData ite) {
                        return ite.id == comparisonID;
                    });
                    if (ismt != null)
                    {
                        ismt.amount--;
                    }
                }

				if(onGachaSuccess != null)
				{
					onGachaSuccess();
				}
				AnalyticsManager.gachaPurchaseEvent(gResult, currentType);
				// The reward panel opens last, after balances, skills, items and tickets have all
				// been updated.
				SingleInstance<UI_GachaRewardPanel>.Instance.initGachaLoot(gResult, false);
			}
		}
		else
		{
			Singleton<UIGlobalCanvas>.Instance.uiLog.ShowLog(string.Concat(new object[]
			{
				gResult.code,
				gResult.msg
			}), false, false, false, false, null, "confirm", null);
			if (this.testMode)
			{
				this.callcount++;
				this.ImWriteLog(false);
				base.StopAllCoroutines();
			}
		}
	}

	/// <summary>
	/// Ten-pull counterpart of ParseResult. Each entry in gachas carries parallel items and amounts
	/// lists plus its own skill. Every draw here is applied as a skill draw, with no hero check.
	/// </summary>
	private void Parse10Result(GatchaResult10 gResult)
	{
		if (gResult.code == 0)
		{
			if (this.testMode)
			{
				this.callcount++;
				foreach (GatchaResult10.SingleGachaInfo gacha in gResult.gachas)
				{
					// items and amounts are read at the same index, so amounts must be at least as
					// long as items.
					for (int i = 0; i < gacha.itemsInfo.items.Count; i++)
					{
						if (this.itemTestStats.ContainsKey(gacha.itemsInfo.items[i]))
						{
							Dictionary<string, int> itemStats = this.itemTestStats;
							itemStats[gacha.itemsInfo.items[i]] = itemStats[gacha.itemsInfo.items[i]] + gacha.itemsInfo.amounts[i];
						}
						else
						{
							this.itemTestStats[gacha.itemsInfo.items[i]] = gacha.itemsInfo.amounts[i];
						}
					}

					int tsi = this.skillTestStats.FindIndex(delegate (SkillInfo item) { return item.id.Equals(gacha.skillInfo.id) && item.level == gacha.skillInfo.level; });
					if (tsi >= 0)
					{
						this.skillTestStats[tsi].count++;
					}
					else
					{
						SkillInfo newSk = new SkillInfo() { id = gacha.skillInfo.id, level = gacha.skillInfo.level, count = 1 };
						this.skillTestStats.Add(newSk);
					}

					SkillMetaData skm = Singleton<SkillPool>.Instance.GetSkill(gacha.skillInfo.id);
					skm.Level = gacha.skillInfo.level;
					Dictionary<SkillMetaData.Rarity, int> skm_rar = this.skillRarityTestStats;
					SkillMetaData.Rarity skm_key = skm.SkillRarity;
					skm_rar[skm_key] = skm_rar[skm_key] + 1;
					this.totalDust += Singleton<PlayFabManager>.Instance.GetSkillToDustAmount(skm);
				}

				// Checked once per reply, after every draw in it is tallied, because the whole
				// ten-pull is one expected call.
				if (callcount >= expectedCall)
				{
					ImWriteLog(true);
				}
			}
			else
			{
                // Activity and quest counters advance by the number of draws, for example 10 for a
                // full ten-pull.
                Activity.consumeItem_Add(ItemType.gacha, gResult.gachas.Count);
                Singleton<QuestPool>.Instance.advanceSimpleCounterQuests(gResult.gachas.Count, SimpleCounterQuest.countType.UseGacha);

                Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
				player.setBank(ItemType.gold, gResult.GC);
				player.setBank(ItemType.gems, gResult.GM);
                oldSkillLevel10 = new int[gResult.gachas.Count];

                for (int i = 0; i < gResult.gachas.Count; i++)
                {
                    GatchaResult10.SingleGachaInfo currentGacha = gResult.gachas[i];

                    //Add skill
                    SkillMetaData.ProgressData localsk = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.skillData.ownedSkills.Find((SkillMetaData.ProgressData sk) => {
                        return sk.id == currentGacha.skillInfo.id;
                    });
                    if (localsk != null)
                    {
                        oldSkillLevel10[i] = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.skillData.ownedSkills.Find((SkillMetaData.ProgressData sk) =>
                        {
                            return sk.id == currentGacha.skillInfo.id;
                        }).level;
                    }
                    else
                    {
                        oldSkillLevel10[i] = -1;
                    }

                    player.AddSkill(currentGacha.skillInfo.id, currentGacha.skillInfo.level);

                    //Add item instance
                    for (int j = 0; j < currentGacha.itemsInfo.items.Count; j++)
                    {
                        if (currentGacha.itemsInfo.amounts[j] > 0)
                        {
                            // Ten-pull items carry no instance id, so an empty string is passed.
                            player.AddLocalItem(new ItemMetaData(currentGacha.itemsInfo.items[j], string.Empty, currentGacha.itemsInfo.amounts[j]));
                        }
                    }

                    if (currentGacha.skillInfo.dust > 0)
                    {
                        Singleton<GlobalGameController>.Instance.CurrentPlayer.addToBank(ItemType.skillDust, currentGacha.skillInfo.dust);
                    }
                }

                // Precious ten-pulls skip ticket use. Otherwise one gacha_<type> item is lowered
                // by one for the whole ten-pull, not once per draw.
                if (!this.openedFakeGacha && !currentType.Equals("precious"))
                {
                    string comparisonID = "gacha_" + currentType;
                    ItemMetaData ismt = Singleton<GlobalGameController>.Instance.CurrentPlayer.items.Find(delegate (ItemMetaData ite) {
                        return ite.id == comparisonID;
                    });
                    if (ismt != null)
                    {
                        ismt.amount--;
                    }
                }

                if (onGachaSuccess != null)
				{
					onGachaSuccess();
				}
				SingleInstance<UI_GachaReward10Panel>.Instance.initPanel(gResult);
			}
		}
		else
		{
			Singleton<UIGlobalCanvas>.Instance.uiLog.ShowLog(string.Concat(new object[]
			{
				gResult.code,
				gResult.msg
			}), false, false, false, false, null, "confirm", null);
			if (this.testMode)
			{
				this.callcount++;
				this.ImWriteLog(false);
				base.StopAllCoroutines();
			}
		}
	}

	/// <summary>
	/// Handles request failures. It hides the loading panel even in test mode, shows the error
	/// text, and in a test run counts the call, writes the partial log and stops RepeatTest.
	/// </summary>
	private void OpenErrorCallback(PlayFabError error)
	{
		Singleton<PlayFabManager>.Instance.hideLoadingPanel();
		Singleton<UIGlobalCanvas>.Instance.uiLog.ShowLog(Singleton<TextDatabase>.Instance.uielementData.error_internet + error.Error.ToString(), false, false, false, false, null, "confirm", null);
		if (this.testMode)
		{
			this.callcount++;
			this.ImWriteLog(false);
			base.StopAllCoroutines();
		}
	}

	/// <summary>
	/// Summarises the run. It sorts items by id and skills by id then level, folds skill counts
	/// into level and type totals, and writes every table to the console and to one text through
	/// CustomMethods.WriteLog. It then clears testMode so a new run can start.
	/// </summary>
	private void ImWriteLog(bool success)
	{
		var list = itemTestStats.ToList();
		list.Sort(delegate (KeyValuePair<string, int> pair1, KeyValuePair<string, int> pair2) {
			return pair1.Key.CompareTo(pair2.Key);
		});
		skillTestStats.Sort(delegate (SkillInfo elem1, SkillInfo elem2) {
			if (!elem1.id.Equals(elem2.id))
			{
				return elem1.id.CompareTo(elem2.id);
			}
			return elem1.level.CompareTo(elem2.level);
		});
		foreach (SkillInfo sk in skillTestStats)
		{
			Dictionary<int, int> sk_lvl = skillLevelTestStats;
			int sk_key = sk.level;
			// Level totals add each row's count, so every drawn level must be one of the seeded
			// keys 1 to 5.
			sk_lvl[sk_key] = sk_lvl[sk_key] + sk.count;
			// The type comes from a substring of the skill id; an id containing none of the three
			// names is left out of the type totals.
			if (sk.id.Contains("BallModifier"))
			{
				Dictionary<string, int> sk_type = skillTypeTestStats;
				sk_type["BallModifier"] = sk_type["BallModifier"] + sk.count;
			}
			else if (sk.id.Contains("UltimateSkill"))
			{
				Dictionary<string, int> sk_type = skillTypeTestStats;
				sk_type["UltimateSkill"] = sk_type["UltimateSkill"] + sk.count;
			}
			else if (sk.id.Contains("PassiveSkill"))
			{
				Dictionary<string, int> sk_type = skillTypeTestStats;
				sk_type["PassiveSkill"] = sk_type["PassiveSkill"] + sk.count;
			}
		}
		StringBuilder sb = new StringBuilder(4096);
		foreach (KeyValuePair<string, int> keyValuePair in list)
		{
			sb.Append(keyValuePair.Key + ": " + keyValuePair.Value + ";\n");
			Debug.Log("gatcha " + keyValuePair.Key + ": " + keyValuePair.Value);
		}
		foreach (KeyValuePair<int, int> kvp in skillLevelTestStats)
		{
			sb.Append("Level " + kvp.Key + " skill: " + kvp.Value + "\n");
			Debug.Log("gatcha Level " + kvp.Key + " skill: " + kvp.Value);
		}
		foreach (KeyValuePair<string, int> kvp2 in skillTypeTestStats)
		{
			sb.Append(kvp2.Key + ": " + kvp2.Value + "\n");
			Debug.Log("gatcha " + kvp2.Key + ": " + kvp2.Value);
		}
		foreach (KeyValuePair<SkillMetaData.Rarity, int> kvp2 in skillRarityTestStats)
		{
			sb.Append(kvp2.Key.ToString() + ": " + kvp2.Value + "\n");
			Debug.Log("gatcha " + kvp2.Key.ToString() + ": " + kvp2.Value);
		}
		sb.Append("Total dust: " + totalDust + "\n");
		Debug.Log("gatcha total dust: " + totalDust);
		foreach (SkillInfo sk in skillTestStats)
		{
			sb.Append(sk.id + " " + sk.level + ": " + sk.count + "\n");
			Debug.Log("gatcha " + sk.id + " " + sk.level + ": " + sk.count);
		}
		if (success)
		{
			Singleton<UIGlobalCanvas>.Instance.uiLog.ShowLog("Finish", false, false, false, false, null, "confirm", null);
		}
		else
		{
			Singleton<UIGlobalCanvas>.Instance.uiLog.ShowLog("\nInterrupted", true, false, false, false, null, "confirm", null);
		}


		// Written on success and on failure alike, so an interrupted run still keeps its partial
		// tallies.
		CustomMethods.WriteLog(sb.ToString(), false, false);
		testMode = false;
	}

	/// <summary>
	/// Tally row for the test statistics. Unlike GatchaResult.SkillInfo it is a class, and inside
	/// GatchaShop the name SkillInfo refers to this type.
	/// </summary>
	private class SkillInfo
	{
		public string id;
		public int level;
		public int count;
	}
}
