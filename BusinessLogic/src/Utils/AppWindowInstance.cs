/*
 * Provides a lazily created, process-wide instance that holds the window manager returned by
 * AppWindowManager.GetInstance().
 */
using PlatformAbstraction;

namespace BusinessLogic.Utils
{
    public class AppWindowInstance
    {
        private static AppWindowInstance m_Instacne = null;
        private static object m_SyncLock = new object();

        public static AppWindowInstance Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both saw null from each creating one.
                if (m_Instacne == null)
                {
                    lock (m_SyncLock)
                    {
                        if (m_Instacne == null)
                        {
                            m_Instacne = new AppWindowInstance();
                        }
                    }
                }
                return m_Instacne;
            }
        }

        public AppWindowManager appWinManager = AppWindowManager.GetInstance();

        public AppWindowInstance() { }
    }
}
