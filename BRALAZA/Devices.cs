namespace BRALAZA;

/// <summary>
/// Struct that comprises a <see cref="NALNL3Wrapper"/> object's
/// <see cref="Device"/> property.
/// </summary>
public struct Devices
{
    /// <summary>
    /// <see cref="Devices"/> constructor. Defaults both <see cref="Device"/> objects
    /// to null if not provided.
    /// </summary>
    /// <param name="deviceLeft"> The <see cref="Device"/> identifier for the left-ear <see cref="NALNL3Wrapper"/>. </param>
    /// <param name="deviceRight"> The <see cref="Device"/> identifier for the right-ear <see cref="NALNL3Wrapper"/>.</param>
    public Devices(Device? deviceLeft = null, Device? deviceRight = null)
    {
        // Both devices are optional. A null entry prints as empty in ToString.
        DeviceLeft = deviceLeft;
        DeviceRight = deviceRight;
    }

    /// <summary>
    /// The <see cref="Device"/> identifier for the left-ear <see cref="NALNL3Wrapper"/>.
    /// </summary>
    public Device? DeviceLeft { get; set; }

    /// <summary>
    /// The <see cref="Device"/> identifier for the right-ear <see cref="NALNL3Wrapper"/>.
    /// </summary>

    public Device? DeviceRight { get; set; }
    /// <summary>
    /// Similar to C#'s ToString method (which returns the calling object's class name)
    /// This is overwritten to return extended class information. In this case, this method
    /// returns the Devices struct's values in big-endian.
    /// </summary>
    /// <returns> A string containing the Devices struct's values and parameter
    /// names in big-endian format.</returns>
    public override string ToString()
    {
        return $"Devices\n" +
            $"  DeviceLeft:\t\t{DeviceLeft}\n" +
            $"  DeviceRight:\t\t{DeviceRight}\n";
    }
}
