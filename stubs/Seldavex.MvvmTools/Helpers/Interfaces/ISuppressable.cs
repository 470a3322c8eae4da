// Stand-in for the maker's MVVM toolkit (Seldavex.MvvmTools): called members only.
namespace Seldavex.MvvmTools.Helpers.Interfaces
{
    /// <summary>An object whose updates can be held back; OnUnsuppressed runs when the last hold is released.</summary>
    public interface ISuppressable
    {
        bool IsSuppressed { get; }

        void Suppress(bool suppress, bool updateOnRelease = true);

        void OnUnsuppressed();
    }
}
