// Stand-in for the maker's MVVM toolkit (Seldavex.MvvmTools): called members only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public class PropertyChangeHelper : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (string name in propertyNames)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        protected bool SetProperty<T>(T value, ref T field, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected bool SetProperty<T>(T value, ref T field, Action onChanged, [CallerMemberName] string propertyName = null)
        {
            if (!SetProperty(value, ref field, propertyName))
                return false;
            onChanged?.Invoke();
            return true;
        }

        /// <summary>Stores newValue and moves handler from the old instance to the new one.</summary>
        protected bool ReplaceProperty<T>(T newValue, ref T field, PropertyChangedEventHandler handler, [CallerMemberName] string propertyName = null)
        {
            if (field is INotifyPropertyChanged oldValue)
                oldValue.PropertyChanged -= handler;
            if (newValue is INotifyPropertyChanged value)
                value.PropertyChanged += handler;
            return SetProperty(newValue, ref field, propertyName);
        }
    }
}
