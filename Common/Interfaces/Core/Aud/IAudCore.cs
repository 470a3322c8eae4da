/*
 * Audiometry core: the audiometer and its transducer manager.
 */
namespace Common.Interfaces.Core.Aud
{
    public interface IAudCore
    {
        IAudiometer Audiometer { get; }

        ITransducerManager TransducerManager { get; }
    }
}
