/// <summary>
/// Lazily creates the single instance of a plain class on first access to Instance, and runs its
/// Init once, right after construction.
/// </summary>
public abstract class Singleton<T> where T : Singleton<T>, new() {
    private static T m_instance = null;

    public static T Instance {
        get {
            if(m_instance == null) {
                m_instance = new T();
                m_instance.Init();
            }
            return m_instance;
        }
    }

    protected abstract void Init();
}
