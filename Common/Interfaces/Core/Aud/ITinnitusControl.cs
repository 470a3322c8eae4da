/*
 * Contract for a tinnitus masking control: it is activated and deactivated, creates and lists its
 * signals, caps their frequency and reports the maximum level for each ear.
 */
using System;
using System.Collections.Generic;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Aud
{
    public interface ITinnitusControl : IDisposable
    {
        bool IsActive { get; }

        IList<ITinnitusSignal> Signals { get; }

        int MaxFrequency { get; set; }

        void Activate();

        void Deactivate(bool softReset);

        ITinnitusSignal CreateSignal();

        double GetMaxLevel(Earside earside);

        void Update();
    }
}
