namespace AscentInstaller
{
    /// <summary>
    /// The representation of the <c>board.c</c> for the Summit device in Firmware.
    /// This breakdown also defines and handles all data stored in the flash.
    /// </summary>
    public abstract class SummitFlashMap : FlashMemoryMap
    {
        /// <summary>
        /// The flash page number containing the key, serial number, and firmware version.
        /// Currently denoted as 0x08000000 + 256 pages (or 0x08200000) in the Firmware <c>flash.h</c> file.
        /// </summary>
        public const int InfoPage = 256;

        /// <summary>
        /// The flash page number containing the calibration data for the Summit device.
        /// Currently denoted as 0x08000000 + 257 pages (or 0x08202000) in the Firmware <c>flash.h</c> file.
        /// </summary>
        public const int CalibrationPage = 257;

        /// <summary>
        /// The flash page number containing the configuration data for the Summit device.
        /// Currently denoted as 0x08000000 + 258 pages (or 0x08204000) in the Firmware <c>flash.h</c> file.
        /// </summary>
        public const int ConfigPage = 258;

        /// <inheritdoc/>
        public override int ModelNumber => ModelNumbers.Summit;

        /// <inheritdoc/>
        public override int BaseKey => 67985152;

        /// <inheritdoc/>
        public override int KeyAddress => FlashMemoryMap.BaseAddress + (FlashPage.SizeBytes * KeyPage);

        /// <inheritdoc/>
        public override int FirmwareVersionAddress => FlashMemoryMap.BaseAddress + (FlashPage.SizeBytes * FirmwareVersionPage) + sizeof(int) * 3;

        /// <inheritdoc/>
        public override int FirmwareVersionPage => InfoPage;

        /// <inheritdoc/>
        public override int KeyPage => InfoPage;

        /// <inheritdoc/>
        public override int KeyIndex => 0;

        /// <summary>
        /// Gets data containing the information needed for various steps in the Install Process.
        /// </summary>
        ///
        /// <remarks>
        /// This is explicitly defined in the Firmware <c>BOARD.C</c>.
        /// </remarks>
        public virtual int[] InfoData => [Key, ModelNumbers.Summit, 0, 0, 0];

        /// <summary>
        /// Gets the default calibration data for this <see cref="SummitFlashMap"/>.
        /// </summary>
        ///
        /// <remarks>
        /// This is explicitly defined in the Firmware <c>BOARD.C</c>.
        /// </remarks>
        public virtual int[] CalibrationData => [
            -20,
            -100,
            0,
            1180,
            190,
            100,
            190,
            100,
            190,
            2100,
            2100,
            2100,
            10100,
            4800,
            15000,
            17415,
            10100,
            4800,
            15000,
            17415,
            10100,
            4800,
            15000,
            17415,
            0,
            0,
            0,
            0,
            0,
            0,
            0,
            0,
            0,
            550,
            0,
            0,
            0,
            8000
        ];

        /// <summary>
        /// Gets the default configuration data for this <see cref="SummitFlashMap"/>.
        /// </summary>
        ///
        /// <remarks>
        /// This is explicitly defined in the Firmware <c>BOARD.C</c>.
        /// </remarks>
        public virtual int[] ConfigData => [1, 1, 1, 3600, 29001];

        /// <inheritdoc/>
        public override int SerialNumberPage => InfoPage;

        /// <inheritdoc/>
        public override uint SerialNumberIndex => 2;

        /// <inheritdoc/>
        public override uint FirmwareVersionIndex => 3;

        /// <summary>
        /// Initializes a new instance of the <see cref="SummitFlashMap"/>
        /// class.
        ///
        /// NOTE: The default constructor that truly defines all devices that
        /// need page sizes.
        /// </summary>
        public SummitFlashMap() : base()
        {
            // The Summit firmware version shares the info page, at slots 3 and 4, and
            // FirmwareVersionAddress's offset of sizeof(int) * 3 = 12 bytes matches index 3.
            AddPage(InfoPage, InfoData);
            AddPage(CalibrationPage, CalibrationData);
            AddPage(ConfigPage, ConfigData);
        }
    }

    /// <summary>
    /// Implementation of the <see cref="SummitFlashMap"/> class.
    /// </summary>
    public sealed class SummitFlashMap_V1 : SummitFlashMap
    {
        /// <inheritdoc/>
        public override int MapVersion => 1;

        /// <inheritdoc/>
        public override void UpgradeFromPrevious()
        {
        }

        /// <inheritdoc/>
        public override void Downgrade()
        {
        }
    }
}
