using System;
using System.Linq;
using Common.Interfaces.Enums;
using Newtonsoft.Json;
using Seldavex.MvvmTools.Collections;

namespace Common.Data.Aud.Audiometry
{
    /// <summary>One audiogram curve (ear, threshold type, transducer): one point per frequency.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class AudiometryCurveData : ObservableCollection<AudiometryDataPoint>, IBaseAudiometryCurveData, ICloneable
    {
        private static readonly JsonSerializerSettings s_extraDataSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        [JsonProperty]
        public Earside Earside { get; set; }

        [JsonProperty]
        public ThresholdType ThresholdType { get; set; }

        [JsonProperty]
        public AudioMode AudioMode { get; set; }

        [JsonProperty]
        public TransducerData TransducerData { get; set; }

        /// <summary>The type of the curve's transducer; AC when none is known.</summary>
        public TransducerType TransducerType => TransducerData?.Transducer?.Type ?? TransducerType.AC;

        /// <summary>Data a test keeps with the curve (e.g. a log); stored with its type name.</summary>
        [JsonProperty(TypeNameHandling = TypeNameHandling.Auto)]
        public object ExtraData { get; set; }

        public bool IsModified { get; set; }

        [JsonProperty]
        private AudiometryDataPoint[] Points
        {
            get => this.ToArray();
            set
            {
                Clear();
                foreach (AudiometryDataPoint point in value)
                    Add(point);
            }
        }

        /// <summary>Removes the point at the frequency with that level; with unmaskedFlag whatever its level.</summary>
        public bool Remove(int frequency, int level, bool unmaskedFlag)
        {
            AudiometryDataPoint point = this.FirstOrDefault(p => p.Frequency == frequency && (unmaskedFlag || (int)Math.Round(p.Level) == level));
            return point != null && Remove(point);
        }

        /// <summary>A point at a frequency the curve holds replaces the old one.</summary>
        protected override void InsertItem(int index, AudiometryDataPoint item)
        {
            int existing = IndexOf(this.FirstOrDefault(p => p.Frequency == item.Frequency));
            if (existing >= 0)
                SetItem(existing, item);
            else
                base.InsertItem(index, item);
        }

        /// <summary>A copy whose later changes leave this curve alone (points are immutable, extra data is copied).</summary>
        public object Clone()
        {
            var clone = new AudiometryCurveData { Earside = Earside, ThresholdType = ThresholdType, AudioMode = AudioMode, TransducerData = TransducerData };
            if (ExtraData != null)
                clone.ExtraData = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(ExtraData, typeof(object), s_extraDataSettings), s_extraDataSettings);
            foreach (AudiometryDataPoint point in this)
                clone.Add(point);
            return clone;
        }
    }
}
