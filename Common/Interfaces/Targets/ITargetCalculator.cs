/*
 * Contract of a prescription target calculator. Given a data set, a transducer and settings, it
 * returns target points for an ear, a curve kind and an input level. It states which modules and
 * curve kinds it supports and accepts REUG and RECD gain points for each ear. It raises
 * TargetsUpdated with a list of curve kinds, keeps the last exception, and can be suppressed and
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Helpers.Interfaces;

namespace Common.Interfaces.Targets
{
    /// <summary>Calculates the fitting targets of one prescription from an audiogram data set.</summary>
    public interface ITargetCalculator : ISuppressable, IDisposable, INotifyPropertyChanged
    {
        IList<FittingPoint> CalculateTarget(Earside earside, FittingCurveType fittingCurveType, int inputLevel = 0);

        FittingPrescriptionType FittingType { get; }

        string Name { get; }

        string Version { get; }

        IList<FittingModuleType> SupportedModules { get; }

        bool ValidateModule(FittingModuleType moduleType);

        ISettings Settings { get; set; }

        IDataSet DataSet { get; set; }

        ITransducer Transducer { get; set; }

        bool SetReug(Earside earside, IList<GainPoint> reug);

        bool SetRecd(Earside earside, IList<GainPoint> recd);

        IList<FittingCurveType> SupportedCurveTypes { get; }

        event Action<IList<FittingCurveType>> TargetsUpdated;

        Exception LastException { get; set; }
    }
}
