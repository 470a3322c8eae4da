/*
 * Holds the JSON model of a VRA log. VRAPoint is one trial at a frequency and level. VRALogData
 * groups the points for one ear side and transducer.
 */
using Common.Interfaces.Enums;
using System;
using System.Collections.Generic;
using Common.Lib.Tools;
using Newtonsoft.Json;

namespace Modules.VROAModule.ViewModels
{
    public class VRAPoint
    {
        public long CreatedTime { get; set; }
        public double Level { get; set; }
        public int Frequency { get; set; }
        public VRAResult Result { get; set; }

        /// <summary>
        /// IsNst is left out of the JSON when false.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool IsNst { get; set; }

        /// <summary>
        /// This write-only property lets Json.NET read an IsNoSoundTrial field, where any non-null
        /// value sets IsNst. It has no getter, so it is never written.
        /// </summary>
        [JsonProperty]
        [Obsolete]
        private int? IsNoSoundTrial { set => IsNst = value.HasValue; }

        public bool Equals(int frequency, double level)
        {
            // Levels match after rounding to one decimal, so 40.04 equals 40.0.
            return Frequency == frequency && Math.Round(Level, 1) == Math.Round(level, 1);
        }

        public override string ToString()
        {
            return $"VRAPoint: {Frequency}Hz, {Level}dB, {Result}" + (IsNst ? ", IsNst" : string.Empty);
        }
    }

    public class VRALogData
    {
        public VRALogData()
        {
        }

        public VRALogData(Earside earside, TransducerType transducerType)
        {
            Earside = earside;
            TransducerType = transducerType;
        }

        public Earside Earside { get; set; }
        public TransducerType TransducerType { get; set; }

        public IList<VRAPoint> Points { get; set; }
    }
}
