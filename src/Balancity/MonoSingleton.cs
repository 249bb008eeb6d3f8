using UnityEngine;

/// <summary>
/// Base of the managers that exist once: the instance is stored in Awake, so it is there as soon
/// as AddComponent returns, and cleared in OnDestroy. Subclasses hook SingletonAwake and
/// SingletonDestroy instead of declaring Awake or OnDestroy.
/// A type whose instance called DontDestroyOnLoad keeps that first instance: a copy that comes
/// later with a scene destroys itself without running the hooks.
/// </summary>
public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    private static T s_instance;

    // Set once the stored instance has called DontDestroyOnLoad.
    private static bool s_persistent;

    // Set on a copy that destroys itself, so its OnDestroy leaves the instance alone.
    private bool m_isDuplicate;

    /// <summary>
    /// The live instance, or null. A destroyed instance counts as none; a live object that has
    /// not registered yet is looked up, but none is ever created.
    /// </summary>
    public static T Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = FindObjectOfType<T>();
            }
            return s_instance;
        }
    }

    public static bool HasInstance()
    {
        return Instance != null;
    }

    protected virtual void SingletonAwake()
    {
    }

    protected virtual void SingletonDestroy()
    {
    }

    /// <summary>
    /// Hides Object.DontDestroyOnLoad for the subclasses, so the base knows this type persists
    /// across loads and later copies must give way.
    /// </summary>
    protected static new void DontDestroyOnLoad(Object target)
    {
        s_persistent = true;
        Object.DontDestroyOnLoad(target);
    }

    protected void Awake()
    {
        // Only a persistent type refuses a second copy; a scene manager always takes over, as
        // the old scene's copy may not have gone yet.
        if (s_persistent && s_instance != null && !ReferenceEquals(s_instance, this))
        {
            m_isDuplicate = true;
            Destroy(gameObject);
            return;
        }

        s_instance = (T)this;
        SingletonAwake();
    }

    protected void OnDestroy()
    {
        if (m_isDuplicate)
        {
            return;
        }

        SingletonDestroy();

        // A newer instance that already took over stays registered.
        if (ReferenceEquals(s_instance, this))
        {
            s_instance = null;
            s_persistent = false;
        }
    }
}
