using UnityEngine;

/// <summary>
/// The one instance of T in the current scene: set when it awakes (or found on first use, for
/// subclasses with their own Awake), cleared when it is destroyed. Null while the scene has none.
/// </summary>
public class SingleInstance<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = (T)FindObjectOfType(typeof(T));
            }
            return instance;
        }
    }

    private void Awake()
    {
        instance = this as T;
    }

    protected virtual void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}
