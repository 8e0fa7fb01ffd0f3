/*
 * A start screen that keeps the game waiting until it has external-storage write permission and is
 * running from its expansion file. OnEnable shows the download window when either condition is
 * missing and fills its texts for the system language. OnGUI keeps mainPath updated from the
 * expansion downloader. The button's OnClick starts the expansion download, opens the app's
 * settings page or raises the permission prompt. Update polls every frame; once permission is
 * granted and the data path contains ".obb", it hides the window and loads the next scene once.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DownloadObbExample : MonoBehaviour
{
    public GameObject downloadWindow;
    public Text title;
    public Text description;
    public Text accept;


    /// <summary>
    /// Set once the scene load has been triggered, so Update does not call LoadScene again on later
    /// frames.
    /// </summary>
    private bool obbisok;
    /// <summary>
    /// Only OnGUI writes this. It stays null until a GUI pass finds an expansion path, and OnClick
    /// treats null as the main expansion file being absent.
    /// </summary>
    private string mainPath;
    private string nextScene = "SettingMenu";
    void Awake()
    {
    }

    void OnEnable()
    {

        // When permission is granted and the data path already contains ".obb", the window is left
        // as it is, and Update loads the next scene on its first frame.
        if (CheckWritePermission() != AndroidRuntimePermissions.Permission.Granted || !Application.dataPath.Contains(".obb"))
        {
            downloadWindow.SetActive(true);

        }
        
        // Only the three Chinese variants and Japanese get their own texts; every other language
        // gets the English ones.
        switch (Application.systemLanguage)
        {
            case SystemLanguage.ChineseSimplified:
            case SystemLanguage.ChineseTraditional:
            case SystemLanguage.Chinese:
                title.text = "注意";
                description.text = "弹珠大作战需要读取位于您手机储存空间内的游戏资源才可以运行，因此需要您赋予弹珠大作战手机存储空间的读写权限。\n\n如果您已经拒绝了权限请求，请您前往手机设置-弹珠大作战内打开存储空间读写权限。";
                accept.text = "接受并继续";
                break;
            case SystemLanguage.Japanese:
                title.text = "注意";
                description.text = "ゾンビローラズはユーザーのスマートフォンの内容量を確認する必要があるので、ゾンビローラズへの確認権限をお願いします。\n\nもし、権限の請求を拒否した場合、設置からゾンビローラズの内容量確認をオンにしてください。";
                accept.text = "受け入れて続行";
                break;
            default:
                title.text = "INFO";
                description.text = "Zombie Rollerz needs read/ write storage permission in order to download additional necessary game resources.\n\nIf you have denied the request, please enable read/ write storage permission for Zombie Rollerz in your SETTINGS.";
                accept.text = "ACCEPT & CONTINUE";
                break;
        }
        

    }

    void Update()
    {
        // Nothing happens until permission is granted, even if the expansion data is already in
        // place.
        if (CheckWritePermission() != AndroidRuntimePermissions.Permission.Granted) return;
        if (Application.dataPath.Contains(".obb") && !obbisok)
        {
            downloadWindow.SetActive(false);
            obbisok = true;
            Debug.Log("zombierollerz mainPath: "+ mainPath);
            Debug.Log("zombierollerz Application.dataPath: " + Application.dataPath);


            try
            {
                // A failed load is only logged. obbisok stays true, so the load is not tried
                // again.
                SceneManager.LoadScene(nextScene);
            }
            catch (System.Exception ex)
            {
                Debug.Log("zombierollerz exception: "+ex.ToString()+"\n"+ex.Message + "\n" + ex.StackTrace);
            }
        }
    }

    void OnGUI()
    {
        if (!GooglePlayDownloader.RunningOnAndroid())
        {
            GUI.Label(new Rect(10, 10, Screen.width - 10, 20),
                "Use GooglePlayDownloader only on Android device!");
            return;
        }

        // A null path means external storage is unavailable, and mainPath then keeps its previous
        // value.
        string expPath = GooglePlayDownloader.GetExpansionFilePath();
        if (expPath == null)
        {
            if (Debug.isDebugBuild)
            {
                GUI.Label(new Rect(10, 10, Screen.width - 10, 20),
                    "External storage is not available!");
            }
        }
        else
        {
            // This runs on every GUI event, so mainPath is refreshed over and over; the labels
            // below are drawn only in debug builds.
            mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
            if (Debug.isDebugBuild)
            {
                GUI.Label(new Rect(10, 10, Screen.width - 10, 20),
                    "Main = ..." +
                    ((mainPath == null) ? " NOT AVAILABLE" : mainPath)
                );
            }
        }
    }
    public void OnClick(GameObject btn)
    {
        // Each branch queries the permission again, so each outcome reflects the state at the
        // moment of its own check.
        if (CheckWritePermission() == AndroidRuntimePermissions.Permission.Granted)
        {

            btn.SetActive(false);


            // FetchOBB runs only when no main expansion file was found. Otherwise the button just
            // hides, and Update handles the scene change.
            if (mainPath == null)
            {
                GooglePlayDownloader.FetchOBB();
            }
        }
        else if (CheckWritePermission() == AndroidRuntimePermissions.Permission.Denied)
        {
            
            Debug.Log("Permission == Denied. Redirect");
            try
            {
                // Builds an intent for the system's application details screen and starts it from
                // Unity's current activity, so the player can turn the permission on by hand. Any
                // failure on the Java side is only logged.
                using (AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    using (AndroidJavaObject activity = playerClass.GetStatic<AndroidJavaObject>("currentActivity"))
                    {
                        Debug.Log("Permission == Denied. Redirect. getPackageName");
                        string cPackageName = activity.Call<string>("getPackageName");
                        using (AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri"))
                        {
                            // The URI joins the "package" scheme with this app's own package name,
                            // which points the settings screen at this app.
                            using (AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("fromParts", "package", cPackageName, null))
                            {
                                using (AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent", "android.settings.APPLICATION_DETAILS_SETTINGS", uriObject))
                                {
                                    Debug.Log("Permission == Denied. Redirect. call addCategory");
                                    intentObject.Call<AndroidJavaObject>("addCategory", "android.intent.category.DEFAULT");

                                    Debug.Log("Permission == Denied. Redirect. setFlags");
                                    intentObject.Call<AndroidJavaObject>("setFlags", 0x10000000);

                                    Debug.Log("Permission == Denied. Redirect. startActivity");
                                    activity.Call("startActivity", intentObject);
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }
        else if (CheckWritePermission() == AndroidRuntimePermissions.Permission.ShouldAsk)
        {
            Debug.Log("Permission == should ask. Request permission");
            // The answer to the prompt is not handled here; Update and the next click see it by
            // checking the permission again.
            AndroidRuntimePermissions.RequestPermission("android.permission.WRITE_EXTERNAL_STORAGE");
        }
    }

    /// <summary>
    /// Queries the platform on every call; nothing is cached.
    /// </summary>
    AndroidRuntimePermissions.Permission CheckWritePermission()
    {
        return AndroidRuntimePermissions.CheckPermission("android.permission.WRITE_EXTERNAL_STORAGE");
    }
}
