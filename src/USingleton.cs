using UnityEngine;

/// <summary>
/// Base of a component that lives once in the scene: Instance() returns the live one, set when it
/// wakes and cleared when it is destroyed.
/// </summary>
public class USingleton<T> : MonoBehaviour where T : USingleton<T>
{
    private static T s_instance = null;

    public static T Instance()
    {
        return s_instance;
    }

    protected virtual void Awake()
    {
        s_instance = (T)this;
    }

    protected virtual void OnDestroy()
    {
        if (s_instance == this)
        {
            s_instance = null;
        }
    }
}
