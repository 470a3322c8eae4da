/*
 * Marker contract for an equalization that a signal channel can apply.
 */
namespace Common.Interfaces.Core.Common
{
    public interface IEqualization
    {
    }
}
