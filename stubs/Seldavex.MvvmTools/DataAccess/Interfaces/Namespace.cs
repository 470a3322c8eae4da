// Stand-in for the maker's MVVM toolkit: the suite imports this namespace; nothing in it is called.
namespace Seldavex.MvvmTools.DataAccess.Interfaces
{
}
