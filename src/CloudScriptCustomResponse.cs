/// <summary>
/// The result code of a cloud script: 0 success, 1 internet error.
/// </summary>
[System.Serializable]
public class CloudScriptCustomResponse
{
    public int code;
}
