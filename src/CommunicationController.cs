/*
 * Coordinates the server calls around a battle: before it, an admission deduction, a gems ("GM")
 * and a gold ("GC") deduction and a save upload; after it, a single level-finish report. Each
 * request has a RequestStatus field that moves from none or noRequest to trying and then to
 * success or fail, and a pair of properties for each phase summarizes those fields. Update polls
 * the summaries every frame and opens a retry dialog once requests have settled with a failure;
 * the dialog's retry resends only what failed. currentControllerStage selects which phase Update
 * watches, and FinishPre or FinishPos set it back to none.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using jp.valtalin.minihero;

public class CommunicationController : Singleton<CommunicationController> {
	/// <summary>
	/// The admission code and the three amounts below are kept so PreManualRetry can resend the
	/// same deduction; InitPre clears them all.
	/// </summary>
	private string adCode = string.Empty;

	public ControllerStage currentControllerStage;

	/// <summary>
	/// Set by InitPre; SaveDataPrebattle runs InitPre only while this is false.
	/// </summary>
	public bool preInitialized;
	private bool preManualRetrying;
	private RequestStatus preSubAdmission;
	private RequestStatus preSubGems;
	private RequestStatus preSubGold;
	private RequestStatus preUploadSave;
	private float               preInitTime;
	private int admissionRetry;
	private int gemsRetry;
	private int goldRetry;
	private int uploadSaveRetry;
	private int adAmount;
	private int gmAmount;
	private int gcAmount;

	private void Update() {
		// During a manual retry, a settled failure reopens the dialog at once and hides the
		// loading panel PreManualRetry showed; otherwise the dialog opens only when none is
		// showing and the battle has reached phase 1 or later.
		if (currentControllerStage == ControllerStage.prebattle) {
			if (preManualRetrying && preRequestAllFail) {
				preManualRetrying = false;
				PopPreManualRetryWindow();
				Singleton<PlayFabManager>.Instance.hideLoadingPanel();
			} else if (preRequestAllFail && !Singleton<UIGlobalCanvas>.Instance.uiLog.isShowing &&
			           SingleInstance<BattleController>.Instance != null && SingleInstance<BattleController>.Instance.CurrentStage.CurrentPhase >= 1) {
				PopPreManualRetryWindow();
			}
		} else if (currentControllerStage == ControllerStage.postbattle) {
			// The uiLog.isShowing check stops an open dialog from being shown again each frame,
			// and posManualRetrying holds the dialog back while a resent report is in flight.
			if (posRequestAllFail && !Singleton<UIGlobalCanvas>.Instance.uiLog.isShowing && !posManualRetrying) {
				PopPosManualRetryWindow(null);
			}
		}
	}

	/// <summary>
	/// True once each of the four statuses is success or noRequest; any none, trying or fail keeps
	/// it false.
	/// </summary>
	public bool preRequestsAllSuccess {
		get {
			return ((preSubAdmission == RequestStatus.success || preSubAdmission == RequestStatus.noRequest)
			       && (preSubGems == RequestStatus.success || preSubGems == RequestStatus.noRequest)
			       && (preSubGold == RequestStatus.success || preSubGold == RequestStatus.noRequest)
			       && (preUploadSave == RequestStatus.success || preUploadSave == RequestStatus.noRequest));
		}
	}
	
	/// <summary>
	/// A request still none or trying makes this false, so the dialog appears only after every
	/// issued request has settled and one has failed. Example: "GM" fail and "GC" trying gives false.
	/// </summary>
	public bool preRequestAllFail {
		get {
			// Every status must be settled (fail, noRequest or success), and then either one has
			// failed or none has succeeded. Example: admission success with the rest noRequest
			// gives false, while admission fail with the rest success gives true.
			return ((preSubAdmission == RequestStatus.fail || preSubAdmission == RequestStatus.noRequest || preSubAdmission == RequestStatus.success)
			        && (preSubGems == RequestStatus.fail || preSubGems == RequestStatus.noRequest || preSubGems == RequestStatus.success)
			        && (preSubGold == RequestStatus.fail || preSubGold == RequestStatus.noRequest || preSubGold == RequestStatus.success)
			        && (preUploadSave == RequestStatus.fail || preUploadSave == RequestStatus.noRequest || preUploadSave == RequestStatus.success)
			        && (preSubAdmission == RequestStatus.fail || preSubGems == RequestStatus.fail || preSubGold == RequestStatus.fail || preUploadSave == RequestStatus.fail
			            || !(preSubAdmission == RequestStatus.success || preSubGems == RequestStatus.success || preSubGold == RequestStatus.success || preUploadSave == RequestStatus.success)));
		}
	}
	
	/// <summary>
	/// Call InitPre (or SaveDataPrebattle) before this: InitPre resets all four statuses to none
	/// and would drop a request already marked trying here.
	/// </summary>
	public void SubtractVCPrebattle(string code, int amount) {
		// VT, ST and WT are the admission codes; they go to the admission status and are sent to
		// the server even when amount is 0.
		string[] keys = new string[] { "VT", "ST", "WT" };
		
		bool isAdmission = (CustomMethods.FindIndexInArray(keys, code) >= 0);
		
		if (isAdmission) {
			adCode = code;
			adAmount = amount;
			preSubAdmission = RequestStatus.trying;
		} else {
			if (code.Equals("GM")) {
				// A zero GM or GC amount marks the request noRequest and returns before any server
				// call, so it counts as done in both summaries.
				if (amount == 0) {
					preSubGems = RequestStatus.noRequest;
					return;
				} else {
					gmAmount = amount;
					preSubGems = RequestStatus.trying;
				}
			} else if (code.Equals("GC")) {
				if (amount == 0) {
					preSubGold = RequestStatus.noRequest;
					return;
				} else {
					gcAmount = amount;
					preSubGold = RequestStatus.trying;
				}
			}
		}
		
		// A code outside these five still reaches subtractCurrencyOnly, but no status field tracks
		// its result.
		Singleton<PlayFabManager>.Instance.subtractCurrencyOnly(code, amount, OnSubtractPrebattle);
	}
	
	private void OnSubtractPrebattle(string code, int amount, bool successful) {
		string[] keys = new string[] { "VT", "ST", "WT" };		
		// The code handed back with the result decides which status it updates.
		bool isAdmission = (CustomMethods.FindIndexInArray(keys, code) >= 0);
		
		if (isAdmission) {
			if (successful) {
				admissionRetry = 0;
				preSubAdmission = RequestStatus.success;
			} else {
				preSubAdmission = RequestStatus.fail;
			}
		} else {
			if (code.Equals("GM")) {
				if (successful) {
					gemsRetry = 0;
					preSubGems = RequestStatus.success;
				} else {
					preSubGems = RequestStatus.fail;
				}
			} else if (code.Equals("GC")) {
				if (successful) {
					goldRetry = 0;
					preSubGold = RequestStatus.success;
				} else {
					preSubGold = RequestStatus.fail;
				}
			}
		}
		
		// Only a success can complete the phase; a failure is left for Update to turn into the
		// retry dialog.
		if (successful && preRequestsAllSuccess) {
			FinishPre();
		}
	}
	
	public void SaveDataPrebattle() {
		if (!preInitialized) InitPre();
		
		preUploadSave = RequestStatus.trying;
		
		// Removing before adding keeps one subscription when this method runs again.
		PlayFabManager.OnUploadedTitleData -= PlayFabManager_OnUploadedTitleData;
		PlayFabManager.OnUploadedTitleData += PlayFabManager_OnUploadedTitleData;
		// The upload result arrives through the static PlayFabManager.OnUploadedTitleData event
		// rather than through a callback argument.
		Singleton<GlobalGameController>.Instance.CurrentPlayer.SaveData(true);
	}
	
	void PlayFabManager_OnUploadedTitleData(bool success) {
		// Upload events are ignored unless a prebattle upload is pending, such as saves made
		// elsewhere.
		if (preUploadSave != RequestStatus.trying) return;
		if (success) {
			uploadSaveRetry = 0;
			preUploadSave = RequestStatus.success;
			if (preRequestsAllSuccess) {
				FinishPre();
			}
			// The handler stays subscribed after a failure so the upload resent by PreManualRetry
			// reports back here; it unsubscribes only on success.
			PlayFabManager.OnUploadedTitleData -= PlayFabManager_OnUploadedTitleData;
		} else {
			preUploadSave = RequestStatus.fail;
		}
	}

	public void PopPreManualRetryWindow() {
		// Offline, all four statuses become noRequest and the stage none, so Update stops polling
		// and no dialog opens.
		if (Singleton<GlobalGameController>.Instance.offlineMode) {
			preSubAdmission = RequestStatus.noRequest;
			preSubGems = RequestStatus.noRequest;
			preSubGold = RequestStatus.noRequest;
			preUploadSave = RequestStatus.noRequest;
			currentControllerStage = ControllerStage.none;
			return;
		}
		// Players with a farthestLevelPointId of 1 or more get SlowMotionInstant and a retry
		// dialog; FinishPre later calls StopSlowMotion. Newer players get only an internet-error
		// notice with no retry callback.
		if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId >= 1) {
			SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0f, 1e13f);
			Singleton<UIGlobalCanvas>.Instance.uiLog.ShowLog(
				Singleton<TextDatabase>.Instance.uielementData.error_enterLevel_normal, 
				false, true, false, true, 
				PreManualRetry, 
				Singleton<TextDatabase>.Instance.uielementData.retry);
		} else {
			Singleton<UIGlobalCanvas>.Instance.uiLog.ShowLog(
				Singleton<TextDatabase>.Instance.uielementData.error_internet, 
				false, false, false, false, 
				null, 
				"confirm");	
		}
	}
	
	private void PreManualRetry() {
		Singleton<UIGlobalCanvas>.Instance.uiLog.HideLog();
		Singleton<PlayFabManager>.Instance.displayLoadingPanel(false);
		
		// Lets Update reopen the dialog at once if the resent requests fail again.
		preManualRetrying = true;
		
		// Only failed requests are resent, using the code and amounts stored by
		// SubtractVCPrebattle; succeeded and noRequest ones are left as they are.
		if (preSubAdmission == RequestStatus.fail) {
			admissionRetry ++;
				preSubAdmission = RequestStatus.trying;
				Singleton<PlayFabManager>.Instance.subtractCurrencyOnly(adCode, adAmount, OnSubtractPrebattle);
		}
		
		if (preSubGems == RequestStatus.fail) {
			gemsRetry ++;
				preSubGems = RequestStatus.trying;
				Singleton<PlayFabManager>.Instance.subtractCurrencyOnly("GM", gmAmount, OnSubtractPrebattle);
		}
		
		if (preSubGold == RequestStatus.fail) {
			goldRetry ++;
				preSubGold = RequestStatus.trying;
				Singleton<PlayFabManager>.Instance.subtractCurrencyOnly("GC", gcAmount, OnSubtractPrebattle);
		}
		
		if (preUploadSave == RequestStatus.fail) {
			uploadSaveRetry ++;
				preUploadSave = RequestStatus.trying;
				Singleton<GlobalGameController>.Instance.CurrentPlayer.SaveData(true);
		}
	}
	
	public void InitPre() {		
		currentControllerStage = ControllerStage.prebattle;
		preInitTime = Time.time;

		// All four statuses start at none, so neither summary is true until each request is issued
		// or marked noRequest.
		preSubAdmission = RequestStatus.none;
		preSubGems = RequestStatus.none;
		preSubGold = RequestStatus.none;
		preUploadSave = RequestStatus.none;
		preManualRetrying = false;

		admissionRetry = 0;
		gemsRetry = 0;
		goldRetry = 0;
		uploadSaveRetry = 0;
		adCode = string.Empty;
		adAmount = 0;
		gmAmount = 0;
		gcAmount = 0;

		// A player whose farthestLevelPointId is below 1 has no deductions, leaving only the save
		// upload.
		if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId < 1) {
			preSubAdmission = RequestStatus.noRequest;
			preSubGems = RequestStatus.noRequest;
			preSubGold = RequestStatus.noRequest;
		}

		// Guest mode skips every prebattle request, the upload included.
		if (Singleton<PlayFabManager>.Instance.isGuestMode) {
			preSubAdmission = RequestStatus.noRequest;
			preSubGems = RequestStatus.noRequest;
			preSubGold = RequestStatus.noRequest;
			preUploadSave = RequestStatus.noRequest;
		}

		preInitialized = true;
	}
	
	/// <summary>
	/// Ends the prebattle phase so Update stops watching it, and undoes the slow motion and loading
	/// panel left by the retry flow.
	/// </summary>
	public void FinishPre() {
		currentControllerStage = ControllerStage.none;
		SingleInstance<PinballUtility>.Instance.StopSlowMotion();
		Singleton<PlayFabManager>.Instance.hideLoadingPanel();
	}

	public bool posRequestAllSuccess {
		get {
			return (posLevelFinishComm == RequestStatus.success || posLevelFinishComm == RequestStatus.noRequest);
		}
	}
	
	/// <summary>
	/// noRequest counts as failed here as well as fail.
	/// </summary>
	public bool posRequestAllFail {
		get {
			return (posLevelFinishComm == RequestStatus.fail || posLevelFinishComm == RequestStatus.noRequest);
		}
	}
	
	public void LevelFinishComm() {
		// A report in flight or already accepted is not sent again; offline nothing is sent and
		// the status stays unchanged.
		if (posLevelFinishComm == RequestStatus.trying || posLevelFinishComm == RequestStatus.success || Singleton<GlobalGameController>.Instance.offlineMode) return ;

		posInitTime = Time.time;
		posLevelFinishComm = RequestStatus.trying;
			
		// Survival always reports a win; adventure and weekly report the battleResult stored by
		// InitPos, and a loss is handled by the give-up callback.
		switch (battleMode) {
			case LevelMode.survival:
				Singleton<PlayFabManager>.Instance.LevelFinishCommunicate(BattleController.Result.win, OnLevelFinishCommunicationSuccessVictory, OnLevelFinishCommunicationFail);
				break;
			case LevelMode.adventure:
			case LevelMode.weekly:
				if (battleResult == BattleController.Result.win) {
					Singleton<PlayFabManager>.Instance.LevelFinishCommunicate(BattleController.Result.win, OnLevelFinishCommunicationSuccessVictory, OnLevelFinishCommunicationFail);
				} else {
					Singleton<PlayFabManager>.Instance.LevelFinishCommunicate(BattleController.Result.lose, OnLevelFinishCommunicationSuccessGiveup, OnLevelFinishCommunicationFail);
				}
				break;
		}
	}

	#region ---Level Finish Communication---
		
	void OnLevelFinishCommunicationSuccessVictory (ExecuteCloudScriptResult result) {
		// Read with the SDK's JSON: the engine's JsonUtility skips the items' nullable RemainingUses.
		LevelFinishResponse response =  PlayFab.Json.JsonWrapper.DeserializeObject<LevelFinishResponse>(result.FunctionResult.ToString());
		
		Singleton<PlayFabManager>.Instance.hideLoadingPanel();
		Singleton<UIGlobalCanvas>.Instance.uiLog.HideLog();
		posManualRetrying = false;
		
		// Code 0 means the server accepted the report; its gold, gem and item values are applied
		// to the local player.
		if (response.code == 0) { // communicate success
			posLevelFinishComm = RequestStatus.success;
			
			List<Hero> heroList = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros;
				
			// levelXPs is keyed by hero ID as a string, and borrowed heroes get none. Example:
			// hero 12 with CurXP 40 and levelXPs["12"] = 15 ends at 55 and is uploaded.
			if (Singleton<PlayFabManager>.Instance.levelXPs != null) {
				for (int i = 0; i < heroList.Count; i++) {
					if (heroList[i].IsBorrowed) continue;
					heroList[i].CurXP += Singleton<PlayFabManager>.Instance.levelXPs[heroList[i].ID.ToString()];
					Singleton<PlayFabManager>.Instance.UploadHeroXpTier(heroList[i], uploaded => { });
				}
			}
				
			// Each returned inventory entry is applied through UpdateLocalItem.
			if (response.inventory != null) {
				//update heros, equip, item
				for(int i = 0; i < response.inventory.Length; i++) {
					Singleton<GlobalGameController>.Instance.CurrentPlayer.UpdateLocalItem(response.inventory[i]);
				}
			}

			// setBank stores the totals sent back by the server.
			Singleton<GlobalGameController>.Instance.CurrentPlayer.setBank(ItemType.gold, response.GC);
			Singleton<GlobalGameController>.Instance.CurrentPlayer.setBank(ItemType.gems, response.GM);

			FinishPos();
		} else if (response.code == 1) { // internet error
			// Code 1 marks the report failed and sets forcingQuit; the notice asks the player to
			// restart and has no retry callback.
			posLevelFinishComm = RequestStatus.fail;
			Singleton<GlobalGameController>.Instance.forcingQuit = true;
			Singleton<UIGlobalCanvas>.Instance.uiLog.ShowLog(
				Singleton<TextDatabase>.Instance.uielementData.error_internet + Singleton<TextDatabase>.Instance.uielementData.restartGame, 
				false, true, false, true, null, "confirm");
		}
	}

	void OnLevelFinishCommunicationSuccessGiveup (ExecuteCloudScriptResult result) {
		// This path reads with JsonUtility and uses only code, GC and GM, so no XP or items are
		// applied after a loss.
		LevelFinishResponse response =  JsonUtility.FromJson<LevelFinishResponse>(result.FunctionResult.ToString());
		
		Singleton<PlayFabManager>.Instance.hideLoadingPanel();
		Singleton<UIGlobalCanvas>.Instance.uiLog.HideLog();
		posManualRetrying = false;
		
		if (response.code == 0) { // communicate success
			posLevelFinishComm = RequestStatus.success;
			
			Singleton<GlobalGameController>.Instance.CurrentPlayer.setBank(ItemType.gold, response.GC);
			Singleton<GlobalGameController>.Instance.CurrentPlayer.setBank(ItemType.gems, response.GM);
			
			FinishPos();
		} else if (response.code == 1) { // internet error
			posLevelFinishComm = RequestStatus.fail;
			Singleton<GlobalGameController>.Instance.forcingQuit = true;
			Singleton<UIGlobalCanvas>.Instance.uiLog.ShowLog(
				Singleton<TextDatabase>.Instance.uielementData.error_internet + Singleton<TextDatabase>.Instance.uielementData.restartGame, 
				false, true, false, true, null, "confirm");
		}
	}

	void OnLevelFinishCommunicationFail (PlayFabError error) {
		posManualRetrying = false;
		// Marks the report failed and passes the server error on so the dialog can show its
		// translated message.
		posLevelFinishComm = RequestStatus.fail;
		
		Singleton<PlayFabManager>.Instance.hideLoadingPanel();
		
		PopPosManualRetryWindow(error);
	}
	
	#endregion
	
	void OnComFailRetry() {
		Singleton<UIGlobalCanvas>.Instance.uiLog.HideLog();
		Singleton<PlayFabManager>.Instance.displayLoadingPanel(false);
		
		posManualRetrying = true;
		// Picks the handler the same way as LevelFinishComm: a win or any survival battle is
		// resent as a victory.
		if (battleResult == BattleController.Result.win || battleMode == LevelMode.survival) {
			Singleton<PlayFabManager>.Instance.LevelFinishCommunicate(BattleController.Result.win, OnLevelFinishCommunicationSuccessVictory, OnLevelFinishCommunicationFail);
		} else {
			Singleton<PlayFabManager>.Instance.LevelFinishCommunicate(BattleController.Result.lose, OnLevelFinishCommunicationSuccessGiveup, OnLevelFinishCommunicationFail);
		}
	}
	
	public void VideoFinished() {
		if (!Singleton<GlobalGameController>.Instance.offlineMode) {
			// Doubles the collected diamonds and coins and whichever of the three XP potion
			// rewards are present (30 coins become 60), saves, then sends the report. This must
			// happen before FinishPos, which zeroes these values; offline nothing changes.
			Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedDiamonds *= 2;
			Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedCoins *= 2;
			
			if (Singleton<GlobalGameController>.Instance.CurrentPlayer.tempRewardInBattle.ContainsKey("xp_potion_L_1")) {
				Singleton<GlobalGameController>.Instance.CurrentPlayer.tempRewardInBattle["xp_potion_L_1"] *= 2;
			}
			if (Singleton<GlobalGameController>.Instance.CurrentPlayer.tempRewardInBattle.ContainsKey("xp_potion_M_1")) {
				Singleton<GlobalGameController>.Instance.CurrentPlayer.tempRewardInBattle["xp_potion_M_1"] *= 2;
			}
			if (Singleton<GlobalGameController>.Instance.CurrentPlayer.tempRewardInBattle.ContainsKey("xp_potion_S_1")) {
				Singleton<GlobalGameController>.Instance.CurrentPlayer.tempRewardInBattle["xp_potion_S_1"] *= 2;
			}
			
			Singleton<GlobalGameController>.Instance.CurrentPlayer.SaveData(false);
			
			LevelFinishComm();
		}
	}

	public void PopPosManualRetryWindow (PlayFabError error) {
		if (Singleton<GlobalGameController>.Instance.offlineMode) return;

		// Update passes null and gets the generic internet message; OnLevelFinishCommunicationFail
		// passes the server error for a translated one.
		if (error != null) {
			Singleton<UIGlobalCanvas>.Instance.uiLog.ShowLog(
				Singleton<PlayFabManager>.Instance.GetTranslatedErrorCodeMsg(error.Error), 
				false, false, false, true, 
				OnComFailRetry, Singleton<TextDatabase>.Instance.uielementData.retry);
		} else {
			Singleton<UIGlobalCanvas>.Instance.uiLog.ShowLog(
				Singleton<TextDatabase>.Instance.uielementData.error_internet, 
				false, false, false, true, 
				OnComFailRetry, Singleton<TextDatabase>.Instance.uielementData.retry);
		}
	}
	
	private bool posManualRetrying;
	private float posInitTime;
	
	private BattleController.Result battleResult;
	private LevelMode battleMode;
	private RequestStatus posLevelFinishComm;
	
	/// <summary>
	/// Must run before LevelFinishComm or OnComFailRetry: it stores the result and level mode they
	/// branch on, and resetting the status to none lets LevelFinishComm send.
	/// </summary>
	public void InitPos(BattleController.Result result) {
		currentControllerStage = ControllerStage.postbattle;
		battleResult = result;
		battleMode = SingleInstance<BattleController>.Instance.CurrentLevelMode;
		posLevelFinishComm = RequestStatus.none;
		posManualRetrying = false;
	}
	
	/// <summary>
	/// Ends the postbattle phase and clears per-battle data: the hero cap goes back to
	/// MAX_HERO_NUM, a bought revive item is reset, and temporary rewards and collected counts are
	/// emptied.
	/// </summary>
	public void FinishPos() {
		currentControllerStage = ControllerStage.none;
		Singleton<PlayFabManager>.Instance.hideLoadingPanel();
		Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.maxHeroNum = HeroSequence.MAX_HERO_NUM;

		PrebattleItem revive = Singleton<GlobalGameController>.Instance.CurrentPlayer.purchaseBeforeBattle.Find(item => item is PrebattleItemRevive);
		if (revive != null) {
			revive.reset();
		}

		Singleton<GlobalGameController>.Instance.CurrentPlayer.tempRewardInBattle.Clear();

		Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedCoins = 0;
		Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedDiamonds = 0;
	}
	
	public bool heroTransferring;
	public bool heroDataTransferring {
		get { return heroTransferring; }
	}

	public List<GameObject> heroDataPendingIconList = new List<GameObject>();

	/// <summary>
	/// Each call sets the flag and may add an icon; FinishHeroDataTransfer clears the flag and
	/// destroys every icon in the list.
	/// </summary>
	public void StartHeroDataTransfer(GameObject pendingIcon) {
		heroTransferring = true;
		if (pendingIcon != null) heroDataPendingIconList.Add(pendingIcon);
	}

	public void FinishHeroDataTransfer() {
		heroTransferring = false;
		// The list is not emptied; destroyed entries remain and later calls skip them through
		// Unity's null comparison.
		foreach(GameObject pendingIcon in heroDataPendingIconList) {
			if (pendingIcon != null) Destroy(pendingIcon);
		}
	}
}
