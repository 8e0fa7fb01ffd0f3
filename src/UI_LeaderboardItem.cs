/*
 * Opens a friend's profile from a leaderboard row. On press, the row's button is disabled and the
 * shared loading panel is shown, then a CloudScript function is called with the row's PlayFab ID.
 * The result is read as an ordered list whose first four entries fill the title info, hero data,
 * basic data and signature of a FriendInfoResult, which then initialises the friend page. Both the
 * success and error callbacks hide the loading panel and re-enable the button, so a row has at
 * most one request in flight.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PlayFab;
using PlayFab.Json;
using PlayFab.ClientModels;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_LeaderboardItem : MonoBehaviour
{
    public Text pNameText;
    public Text pScoreText;
    public TextMeshProUGUI pRankText;
    public bool isTopRankItem;

    /// <summary>
    /// Hidden from the Inspector; this is the PlayFab ID sent to the CloudScript call and handed to
    /// the friend page.
    /// </summary>
    [HideInInspector]
    public string pID;

    public void onPressed()
    {
        var btn = GetComponent<Button>();
        btn.interactable = false;
        Singleton<PlayFabManager>.Instance.displayLoadingPanel(true);

        // Use CloudScript "getTitleInfo" to get title info of friend.
        var request = new ExecuteCloudScriptRequest()
        {
            FunctionName = "getTitleInfo",
            FunctionParameter = new
            {
                PlayFabId = pID
            }
        };
        PlayFabClientAPI.ExecuteCloudScript(request,
            result => { // function(result)
                var friendInfo = new PlayFabManager.FriendInfoResult();
                if (result.Error != null || result.FunctionResult == null)
                {
                    Singleton<PlayFabManager>.Instance.hideLoadingPanel();
                    btn.interactable = true;
                    return;
                }
                // FunctionResult is treated as an enumerable in which each entry's position, not a
                // key, decides which field it fills.
                var resultEnumerable = (System.Collections.IEnumerable)result.FunctionResult;
                int i = 0;
                foreach (var item in resultEnumerable)
                {
                    // Only entries 0–3 are read; anything after them is ignored.
                    if (i > 3)
                        break;
                    switch (i)
                    {
                        case 0:
                            // The first entry is kept as a JSON string rather than parsed.
                            friendInfo.titleInfo = PlayFab.Json.JsonWrapper.SerializeObject(item);
                            break;
                        case 1:
                            // Entries 1–3 are objects whose payload sits under "Value". A missing
                            // key leaves the field untouched, while a failed cast or parse puts in
                            // an empty HerosData and logs the error.
                            try
                            {
                                var obj = (PlayFab.Json.JsonObject)item;
                                object outValue = null;
                                if (obj.TryGetValue("Value", out outValue))
                                {
                                    friendInfo.heroData = JsonIO.Deserialization<PlayerSave.HerosData>(outValue.ToString());
                                }
                            }
                            catch (Exception e)
                            {
                                friendInfo.heroData = new PlayerSave.HerosData();
                                UnityEngine.Debug.LogError(e);
                            }
                            break;
                        case 2:
                            try
                            {
                                var obj = (PlayFab.Json.JsonObject)item;
                                object outValue = null;
                                if (obj.TryGetValue("Value", out outValue))
                                {
                                    // Basic data follows the same pattern, falling back to an
                                    // empty BasicData.
                                    friendInfo.basicData = JsonIO.Deserialization<PlayerSave.BasicData>(outValue.ToString());
                                }
                            }
                            catch (Exception e)
                            {
                                friendInfo.basicData = new PlayerSave.BasicData();
                                UnityEngine.Debug.LogError(e);

                            }
                            break;
                        case 3:
                            try
                            {
                                var obj = (PlayFab.Json.JsonObject)item;
                                object outValue = null;
                                if (obj.TryGetValue("Value", out outValue))
                                {
                                    friendInfo.signature = outValue.ToString();
                                }
                            }
                            catch(Exception)
                            {
                                // A signature entry that fails to cast falls back to the default
                                // signature text, and nothing is logged.
                                friendInfo.signature = Singleton<TextDatabase>.Instance.uielementData.defaultsig;
                            }
                            break;
                        default:
                            break;
                    }
                    i++;
                }
                Singleton<PlayFabManager>.Instance.hideLoadingPanel();
                // The page is given the friend's ID before it is initialised with the fetched
                // data.
                SingleInstance<UI_CanvasOverlay>.Instance.UIFriendPersonalPage.playfabID = this.pID;
                SingleInstance<UI_CanvasOverlay>.Instance.UIFriendPersonalPage.InitPersonalPage(friendInfo, false, null);
                btn.interactable = true;
                return;
            },
            error => { // function(error)
                // On failure no page opens; the row simply becomes pressable again.
                Singleton<PlayFabManager>.Instance.hideLoadingPanel();
                btn.interactable = true;
                return;
            }
        );
    }
}
