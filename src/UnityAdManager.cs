using System.Collections;
using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Shows a rewarded video; the options' callback gets the result.
/// </summary>
public class UnityAdManager : Singleton<UnityAdManager>
{
    public string rewardedPlacementId = "rewardedVideo";

    protected UnityAdManager() { }

    public IEnumerator showSimpleAd(ShowOptions options)
    {
        Singleton<PlayFabManager>.Instance.displayLoadingPanel(true);
        // the ad is asked for after this frame, so the panel shows first
        yield return null;
        Singleton<PlayFabManager>.Instance.hideLoadingPanel();
        Advertisement.Show(rewardedPlacementId, options);
    }
}
