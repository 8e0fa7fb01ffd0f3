// Stand-in for the PlayFab client SDK's error reply (namespace PlayFab): PlayFabError and the PlayFabErrorCode values the game and this stand-in use.
namespace PlayFab
{
    public enum PlayFabErrorCode
    {
        GatewayTimeout,
        InsufficientFunds,
        ItemNotFound,
        StoreNotFound,
        WrongPrice,
        NoRemainingUses,
        CloudScriptNotFound,
        AccountNotFound
    }

    public class PlayFabError
    {
        public PlayFabErrorCode Error;
        public string ErrorMessage;
    }
}
