// Stand-in for the maker's MVVM toolkit (Seldavex.MvvmTools): the suite's one service registry.
using System;
using System.Collections.Concurrent;

namespace Seldavex.MvvmTools.Services
{
    public static class SeldavexServiceProvider
    {
        private static readonly ConcurrentDictionary<Type, object> s_services = new ConcurrentDictionary<Type, object>();

        public static void Register<T>(T service) where T : class
        {
            s_services[typeof(T)] = service;
        }

        public static T Resolve<T>() where T : class
        {
            return ResolveOrDefault<T>() ?? throw new InvalidOperationException(typeof(T).Name + " is not registered.");
        }

        public static T ResolveOrDefault<T>() where T : class
        {
            return s_services.TryGetValue(typeof(T), out object service) ? (T)service : null;
        }
    }
}
