namespace Hardware.WinHardware
{
    /// <summary>The computer's sound card as an audiometer device; the audiometer opens it while its mixer runs.</summary>
    public class WinDevice
    {
        public bool IsActive { get; private set; }

        public void Activate(bool activate)
        {
            IsActive = activate;
        }
    }
}
