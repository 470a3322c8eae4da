/*
 * Pairs a VRAPoint with the ear side and transducer it was logged for, so the table can route it
 * to the right column. The second constructor builds a new point stamped with the current time.
 * The table later orders points by that stamp.
 */
using Common.Interfaces.Enums;
using System;

namespace Modules.VROAModule.ViewModels
{
    public readonly struct LoggingPointViewModel
    {
        public LoggingPointViewModel(VRAPoint vraPoint, Earside earside, TransducerType transducerType)
        {
            VRAPoint = vraPoint;
            Earside = earside;
            TransducerType = transducerType;
        }

        public LoggingPointViewModel(Earside earside, TransducerType transducerType, int frequency, double level, VRAResult result, bool isNst)
        {
            Earside = earside;
            TransducerType = transducerType;
            VRAPoint = new VRAPoint
            {
                Frequency = frequency,
                Level = level,
                Result = result,
                IsNst = isNst,
                CreatedTime = DateTime.Now.Ticks
            };
        }

        public VRAPoint VRAPoint { get; }

        public int Frequency => VRAPoint.Frequency;

        public double Level => VRAPoint.Level;

        public VRAResult Result => VRAPoint.Result;

        public bool IsNst => VRAPoint.IsNst;

        public Earside Earside { get; }

        public TransducerType TransducerType { get; }

        public bool Equals(int frequency, double level)
        {
            return VRAPoint.Equals(frequency, level);
        }

        /// <summary>
        /// Levels are compared as rounded to one decimal by VRAPoint.Equals.
        /// </summary>
        public bool Equals(int frequency, double level, Earside earside, TransducerType transducerType)
        {
            return (Earside == earside) && (TransducerType == transducerType) && VRAPoint.Equals(frequency, level);
        }
    }
}
