using System;
using System.Collections.Concurrent;
using Common.Interfaces.Configuration;

namespace Common.Config
{
    /// <summary>Holds one instance of each settings type, created on first use.</summary>
    public class SettingsManager : ISettingsManager
    {
        private readonly ConcurrentDictionary<Type, object> m_settings = new ConcurrentDictionary<Type, object>();

        public T GetSetting<T>() where T : class, new()
        {
            return (T)m_settings.GetOrAdd(typeof(T), _ => new T());
        }
    }
}
