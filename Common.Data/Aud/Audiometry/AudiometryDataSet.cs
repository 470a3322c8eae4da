using System.Linq;
using Common.Data.Common;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;

namespace Common.Data.Aud.Audiometry
{
    /// <summary>The audiogram curves of a test.</summary>
    public class AudiometryDataSet : CollectionDataSet<AudiometryCurveData>
    {
        public AudiometryDataSet(TestId testId = TestId.Aud) : base(testId)
        {
        }

        /// <summary>The curve of the ear and threshold type measured with a transducer of that type (AC when none), in any audio mode; null if none.</summary>
        public AudiometryCurveData GetCommonAudiogram(Earside earside, ITransducer transducer, ThresholdType thresholdType)
        {
            return this.FirstOrDefault(c => c.Earside == earside && c.ThresholdType == thresholdType && c.TransducerType == (transducer?.Type ?? TransducerType.AC));
        }

        public AudiometryCurveData GetCommonAudiogram(Earside earside, ITransducer transducer, ThresholdType thresholdType, AudioMode audioMode)
        {
            return this.FirstOrDefault(c => c.Earside == earside && c.ThresholdType == thresholdType && c.AudioMode == audioMode && c.TransducerType == (transducer?.Type ?? TransducerType.AC));
        }
    }
}
