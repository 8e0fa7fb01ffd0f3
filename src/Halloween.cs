using System;

/// <summary>
/// The Halloween event: from October 24 to November 2 of server time.
/// </summary>
public static class Halloween
{
    public static bool IsActivated
    {
        get
        {
            DateTime date = GlobalGameController.startDateTime + Singleton<PlayFabManager>.Instance.currentServerTime;
            return (date.Month == 10 && date.Day >= 24) || (date.Month == 11 && date.Day <= 2);
        }
    }
}
