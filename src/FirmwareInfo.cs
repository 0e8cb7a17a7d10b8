namespace AscentInstaller
{
    /// <summary>
    /// Represents software-related information for a device.
    /// </summary>
    public class FirmwareInfo
    {
        /// <summary>
        /// The firmware version of the device.
        /// </summary>
        public FirmwareVersion Version;

        /// <summary>
        /// The product model of the device.
        /// </summary>
        public ProductModel TargetModel;

        /// <inheritdoc/>
        public FirmwareInfo()
        {
            // Version 0.0 is used as the "unknown" version; TargetModel is left null.
            Version = new FirmwareVersion(0, 0);
        }

        /// <inheritdoc/>
        public FirmwareInfo(string product_name, FirmwareVersion version)
        {
            // The result of FindById is not checked here, so a failed lookup shows up later in
            // VersionByFirmware.
            TargetModel = ProductRegistry.FindById(product_name);
            Version = version;
        }

        /// <summary>
        /// Currently support separation characters for the version file.
        /// </summary>
        public static readonly char[] Separator = ['.', '_', '-'];
    }
}
