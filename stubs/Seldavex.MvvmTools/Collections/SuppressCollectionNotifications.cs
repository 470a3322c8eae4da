// Stand-in for the maker's MVVM toolkit (Seldavex.MvvmTools): called members only.
using System;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Seldavex.MvvmTools.Collections
{
    /// <summary>Holds back a collection's notifications until disposed; then one reset is sent if notifyOnRelease.</summary>
    public sealed class SuppressCollectionNotifications : IDisposable
    {
        private ISuppressableNotifications m_target;
        private readonly bool m_notifyOnRelease;

        public SuppressCollectionNotifications(ISuppressableNotifications target, bool notifyOnRelease)
        {
            m_target = target;
            m_notifyOnRelease = notifyOnRelease;
            m_target?.SuppressNotifications(true, notifyOnRelease);
        }

        public void Dispose()
        {
            m_target?.SuppressNotifications(false, m_notifyOnRelease);
            m_target = null;
        }
    }
}
