// Stand-in for the host's dependency container: instances registered and resolved by key.
using System.Collections.Concurrent;

namespace DIContainer
{
    /// <summary>
    /// Holds instances by key.
    /// </summary>
    public static class DIContainer
    {
        private static readonly ConcurrentDictionary<string, object> m_instances = new ConcurrentDictionary<string, object>();

        public static void Register<T>(string key, T instance)
        {
            m_instances[key] = instance;
        }

        /// <summary>
        /// Throws KeyNotFoundException when nothing is registered under the key.
        /// </summary>
        public static T Resolve<T>(string key)
        {
            return (T)m_instances[key];
        }
    }
}
