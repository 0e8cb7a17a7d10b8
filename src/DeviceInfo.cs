namespace AscentInstaller
{
    /// <summary>
    /// Contains general information about the device. This class
    /// is intentionally placed in its separated source file in the case
    /// additional information would need to be added.
    /// </summary>
    public class DeviceInfo
    {
        /// <summary>
        /// The product model number such as <see cref="ProductModel.ModelNumber"/>.
        /// </summary>
        public int ModelNumber { get; }

        /// <summary>
        /// The serial number of the device.
        /// </summary>
        public uint? SerialNumber { get; }

        /// <summary>
        /// Unlike the other members this is a public mutable field.
        /// </summary>
        public FirmwareVersion Version;

        /// <inheritdoc/>
        public DeviceInfo(int modelNumber, uint? serialNumber, FirmwareVersion version)
        {
            // A null SerialNumber means no serial number was obtained.
            ModelNumber = modelNumber;
            SerialNumber = serialNumber;
            Version = version;
        }
    }
}
