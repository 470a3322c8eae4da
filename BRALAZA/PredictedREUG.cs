/*
 * Presents the predicted REUR as a REUG: the constructor passes the user and microphone placement
 * to the base, and the REUG properties read the inherited REUR arrays, so both names show the same
 * data.
 */
using System.Linq;
using System.Numerics;
using System.Xml.Serialization;

namespace BRALAZA
{
    public class PredictedREUG : PredictedREUR
    {
        public PredictedREUG(User user, MicPosition micPosition = MicPosition.HeadSurface, MicDirection micDirection = MicDirection.Front) : base(user, micPosition, micDirection) { }

        public double[] REUGFrequencies { get { return REURFrequencies; } }
        public double[] REUGValues { get { return REURValues; } }

        /// <summary>
        /// Returns a string describing the predicted REUG, placing each property on a new line.
        /// </summary>
        public override string ToString()
        {
            // Each array is joined with commas, so frequencies 250 and 500 print as "250, 500".
            return string.Format("PredictedREUG\n MicPosition:\t{0}\n MicDirection:\t{1}\n REUGFrequencies:\t{2}\n REUGValues:\t{3}\n", MicPosition, MicDirection, string.Join(", ", REUGFrequencies), string.Join(", ", REUGValues));
        }
    }
}
