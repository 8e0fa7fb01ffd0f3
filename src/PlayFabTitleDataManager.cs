using System.Collections.Generic;

/// <summary>
/// Uploads of the player's user data, one TitleDataKeyQueue per key: each key sends its newest
/// value after the one in flight, and keys pushed together go up in one call.
/// </summary>
public class PlayFabTitleDataManager : Singleton<PlayFabTitleDataManager>
{
    private Dictionary<string, TitleDataKeyQueue> queues = new Dictionary<string, TitleDataKeyQueue>();

    protected PlayFabTitleDataManager() { }

    public void uploadCurrentUserTitleData(Dictionary<string, string> data)
    {
        foreach (KeyValuePair<string, string> pair in data)
        {
            GetQueue(pair.Key).push(pair.Value);
        }
    }

    /// <summary>
    /// The queue gathering the keys of the upload now being prepared, or null.
    /// </summary>
    public TitleDataKeyQueue getPrimaryUploader()
    {
        foreach (TitleDataKeyQueue queue in queues.Values)
        {
            if (queue.isPrimarySyncUploader)
            {
                return queue;
            }
        }
        return null;
    }

    public void dataUploadSuccessful(Dictionary<string, string> data)
    {
        foreach (string key in data.Keys)
        {
            GetQueue(key).dataUploadSuccessful();
        }
        Singleton<PlayFabManager>.Instance.RaiseUploadedTitleData(true);
    }

    public void dataUploadFailed(Dictionary<string, string> data)
    {
        foreach (string key in data.Keys)
        {
            GetQueue(key).dataUploadFailed();
        }
        Singleton<PlayFabManager>.Instance.RaiseUploadedTitleData(false);
    }

    private TitleDataKeyQueue GetQueue(string key)
    {
        TitleDataKeyQueue queue;
        if (!queues.TryGetValue(key, out queue))
        {
            queue = new TitleDataKeyQueue(key);
            queues.Add(key, queue);
        }
        return queue;
    }
}
