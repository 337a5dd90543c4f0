using System;

namespace TALRORO.Common.Util
{
    /// <summary>
    /// One shared instance of T per process, made on first use. A T that derives from
    /// Singleton&lt;T&gt; gets its Initilize called once, right after it is made.
    /// </summary>
    public class Singleton<T> where T : new()
    {
        private static T _instance;
        private static readonly object _locker = new object();

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_locker)
                    {
                        if (_instance == null)
                        {
                            T instance = new T();
                            (instance as Singleton<T>)?.Initilize();
                            _instance = instance;
                        }
                    }
                }
                return _instance;
            }
        }

        protected virtual void Initilize()
        {
        }
    }
}
