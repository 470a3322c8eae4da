/*
 * Holds notes about a calibration: the measuring equipment and the technician.
 */
namespace Cores.Core.Aud
{
    public class CalibrationNotes
    {
        /// <summary>The measuring equipment used.</summary>
        public string Equipment { get; set; }

        public Technician Technician { get; set; }
    }
}
