/*
 * Queues uploads of one user-data key so that at most one value per key is in flight, and newer
 * values replace older unsent ones. push starts an upload when idle or parks the value as pending,
 * and dataUploadSuccessful and dataUploadFailed pop or retry with the newest value. Uploads are
 * spaced by more than minUploadTimer, and a waiting coroutine resumes throttled ones. Keys
 * uploaded within syncTime of each other are merged into one UpdateUserData call sent by a primary
 * queue. Coroutines run on the PlayFabTitleDataManager singleton because this class is not a
 * MonoBehaviour.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

[Serializable]
public class TitleDataKeyQueue
{
    private string myKey;
    /// <summary>
    /// myData is the value in flight, and an empty string means idle; myPendingData holds only the
    /// latest value pushed in the meantime.
    /// </summary>
    private string myData;
    private string myPendingData;
    private float lastUploadTime;
    public bool isPrimarySyncUploader;
    private bool isWaiting;

    private float syncTime = 0.1f;
    private float minUploadTimer = 2.2f; // due to playfab limitation
    private Dictionary<string, string> syncData = new Dictionary<string, string>();

    public TitleDataKeyQueue(string key)
    {
        myKey = key;
    }

    public void push(string newData)
    {
        // A non-empty myData means an upload is running, so the new value replaces any earlier
        // pending one: pushes A, B and C in quick succession upload A, then C, and B is never
        // sent.
        if (!string.IsNullOrEmpty(myData))
        {
            Debug.LogFormat("<color=yellow>[TitleData]</color>:<color=red>PUSH</color> key: {0}, old data not cleared yet, add/replace to pending", myKey);
            myPendingData = newData;
        }
        else
        {
            Debug.LogFormat("<color=yellow>[TitleData]</color>:<color=green>PUSH</color> key: {0}, no data exists, attempt upload", myKey);
            myData = newData;
            uploadData();
        }
    }

    private void pop()
    {
        if (!string.IsNullOrEmpty(myPendingData))
        {
            Debug.LogFormat("<color=yellow>[TitleData]</color>:<color=green>POP</color> key: {0}, pending data exists, upload again", myKey);
            myData = myPendingData;
            uploadData();

            // Cleared after uploadData, so any push during this upload becomes the new pending
            // value.
            myPendingData = string.Empty;
        }
        else
        {
            Debug.LogFormat("<color=yellow>[TitleData]</color>:<color=blue>POP</color> key: {0}, no pending data, we are done", myKey);
            myData = string.Empty;
        }
    }

    private void tryPop()
    {
        // Unlike pop, an empty pending value leaves myData as it is, so a failed upload retries
        // the same value.
        if (!string.IsNullOrEmpty(myPendingData))
        {
            Debug.LogFormat("<color=yellow>[TitleData]</color>:<color=blue>TRYPOP SUCCESS</color> key: {0}, override old pending with new data", myKey);
            myData = myPendingData;
            myPendingData = string.Empty;
        }
    }

    public void dataUploadSuccessful()
    {
        Debug.LogFormat("<color=yellow>[TitleData]</color>:<color=green>UPLOAD SUCCESS</color> key: {0}, data:{1}", myKey, myData);
        pop();
    }

    public void dataUploadFailed()
    {
        Debug.LogFormat("<color=yellow>[TitleData]</color>:<color=red>UPLOAD FAILED</color> key: {0}, data:{1}", myKey, myData);
        tryPop();
        uploadData();
    }

    private void uploadData()
    {
        if (string.IsNullOrEmpty(myData))
        {
            return;
        }

        // lastUploadTime 0 means no upload yet or a finished wait. Example: with the last upload
        // at t=5.0, an upload attempted at t=6.0 fails the 2.2 s test and goes to the waiting
        // coroutine.
        if (lastUploadTime == 0 || Time.time - lastUploadTime > minUploadTimer)
        {
            PlayFabTitleDataManager _manager = Singleton<PlayFabTitleDataManager>.Instance;
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add(myKey, myData);
            _manager.StartCoroutine(synchronize(data));

            lastUploadTime = Time.time;
        }
        else
        {
            Debug.LogFormat("<color=yellow>[TitleData]</color>:<color=red>QUEUE</color> key: {0}, Too soon, send to timer", myKey);
            // isWaiting keeps one timer per queue; calls during the wait rely on the coroutine
            // sending myData when it ends.
            if (!isWaiting)
            {
                Singleton<PlayFabTitleDataManager>.Instance.StartCoroutine(waitingCoroutine());
            }
        }
    }

    // for sync uploading
    public void addSyncData(string key, string data)
    {
        Debug.LogFormat("<color=yellow>[TitleData]</color>:<color=green>SYNC UPLOAD</color> key: {0}", key);
        // Dictionary.Add throws ArgumentException if the key is already in the batch.
        syncData.Add(key, data);
    }

    // it has 100ms for gathering multiple key requests
    private IEnumerator synchronize(Dictionary<string, string> data)
    {
        TitleDataKeyQueue primaryUploader = Singleton<PlayFabTitleDataManager>.Instance.getPrimaryUploader();
        if (primaryUploader == null)
        {
            // syncData becomes the same dictionary instance as data, so keys that other queues add
            // through addSyncData land in the batch this queue uploads.
            syncData = data;
            isPrimarySyncUploader = true;

            // if you want to push multiple in one moment, make sure you do push in first frame
            float timer = syncTime;
            // Counted in unscaled time, so a zero timeScale does not stall the gather.
            while (timer > 0)
            {
                timer -= Time.unscaledDeltaTime;
                yield return null;
            }

            if (data.Count > 1)
            {
                Debug.LogFormat("<color=yellow>[TitleData]</color>:<color=green>UPLOAD SYNC DATA</color> key Count: {0}, Begin call to server", data.Count);
            }
            else
            {
                Debug.LogFormat("<color=yellow>[TitleData]</color>:<color=green>UPLOAD SINGLE DATA</color> key: {0}, Begin call to server", myKey);
            }

            // upload case
            uploadDataToServer(data);
        }
        else
        {
            // Another queue is gathering, so this key joins that batch and this queue sends no
            // request of its own.
            primaryUploader.addSyncData(myKey, myData);
        }

        isPrimarySyncUploader = false;
    }

    // it has to be less than 2200ms
    private IEnumerator waitingCoroutine()
    {
        isWaiting = true;

        // Only the rest of the window is waited: with the last upload at t=10.0 and this called at
        // t=11.0, it waits 1.2 s.
        float timer = minUploadTimer - (Time.time - lastUploadTime);
        Debug.LogFormat("<color=yellow>[TitleData]</color>:<color=red>WAIT</color> key: {0}, waiting for time:{1}", myKey, timer);
        while (timer > 0)
        {
            timer -= Time.unscaledDeltaTime;
            yield return null;
        }

        // Reset so the uploadData call below passes the throttle check at once.
        lastUploadTime = 0;
        Debug.LogFormat("<color=yellow>[TitleData]</color>:<color=green>WAIT</color> key: {0}, done waiting", myKey);

        isWaiting = false;
        tryPop();
        uploadData();
    }

    private void uploadDataToServer(Dictionary<string, string> data)
    {
        if (Singleton<GlobalGameController>.Instance.offlineMode)
        {
            // Offline mode reports the batch as uploaded without any server call.
            Singleton<PlayFabTitleDataManager>.Instance.dataUploadSuccessful(data);
            return;
        }

        PlayFabManager.dicType upType = PlayFabManager.dicType.none;
        // A batch made only of the "hero" key is tagged so the hero data transfer is finished on
        // both success and failure.
        if (data.Count == 1 && data.ContainsKey("hero"))
        {
            upType = PlayFabManager.dicType.heroData;
        }

        var request = new UpdateUserDataRequest
        {
            Data = data,
            Permission = UserDataPermission.Public
        };

        try {
            // On success, the returned DataVersion is stored as the local title data version
            // before the manager is told.
            PlayFabClientAPI.UpdateUserData(
                request,
                (result) => {
                    // meta data update
                    Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.localUserTitleDataVersion = result.DataVersion;

                    if (upType == PlayFabManager.dicType.heroData)
                    {
                        Singleton<CommunicationController>.Instance.FinishHeroDataTransfer();
                    }

                    Singleton<PlayFabTitleDataManager>.Instance.dataUploadSuccessful(data);
                },
                (error) => {
                    if (upType == PlayFabManager.dicType.heroData)
                    {
                        Singleton<CommunicationController>.Instance.FinishHeroDataTransfer();
                    }

                    if (Debug.isDebugBuild)
                    {
                        // Debug builds mark a forced quit and show the error text in the global
                        // log panel.
                        Singleton<GlobalGameController>.Instance.forcingQuit = true;
                        Singleton<UIGlobalCanvas>.Instance.uiLog.ShowLog(
                            string.Format(
                                "{0} Error: {1} Error Details: {2}",
                                Singleton<TextDatabase>.Instance.uielementData.error_dataUploading,
                                error.Error,
                                error.ErrorMessage
                            ),
                            false,
                            false,
                            false,
                            false,
                            null,
                            "confirm",
                            null
                        );
                    }

                    Singleton<PlayFabTitleDataManager>.Instance.dataUploadFailed(data);
                }
            );
        }
        catch (Exception ex)
        {
            // Exceptions thrown while issuing the request are handled like server errors, so the
            // batch still reaches dataUploadFailed.
            Singleton<PlayFabManager>.Instance.ExceptionHandler(ex);
            Singleton<PlayFabTitleDataManager>.Instance.dataUploadFailed(data);
        }
    }
}
