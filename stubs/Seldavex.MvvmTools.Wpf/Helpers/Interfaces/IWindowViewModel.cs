// Stand-in for the maker's MVVM toolkit (Seldavex.MvvmTools): a view model shown in its own window.
using System;

namespace Seldavex.MvvmTools.Helpers.Interfaces
{
    public interface IWindowViewModel
    {
        /// <summary>The Window type that shows this view model.</summary>
        Type WindowsType { get; }
    }
}
