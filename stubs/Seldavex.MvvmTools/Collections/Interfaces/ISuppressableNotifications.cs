// Stand-in for the maker's MVVM toolkit (Seldavex.MvvmTools): called members only.
namespace Seldavex.MvvmTools.Collections.Interfaces
{
    /// <summary>A collection whose change notifications can be held back and sent as one reset.</summary>
    public interface ISuppressableNotifications
    {
        void SuppressNotifications(bool suppress, bool notifyOnRelease);
    }
}
