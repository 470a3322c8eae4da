/*
 * Contract for an audiometer: its hardware, signal channels and the tinnitus, loopback and
 * playback controls, plus Activate, Deactivate and an IsActive flag. It is IDisposable, so whoever
 * owns an instance disposes it.
 */
using System;
using System.Collections.Generic;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Hardware;

namespace Common.Interfaces.Core.Aud
{
    public interface IAudiometer : IDisposable
    {
        IHardware Hardware { get; }

        bool IsActive { get; }

        IList<ISignalChannel> Channels { get; }

        ITinnitusControl TinnitusControl { get; }

        ILoopbackControl LoopbackControl { get; }

        IPlaybackControl PlaybackControl { get; }

        void Activate();

        void Deactivate();
    }
}
