namespace AscentInstaller
{
    /// <summary>
    /// The representation of the <c>board.c</c> in Firmware. This breakdown also
    /// defines and handles all data stored in the flash.
    /// </summary>
    public abstract class AscentFlashMap : FlashMemoryMap
    {
        // NOTE: I.E., 'FLASH_PAGE_ID_PSTAT' in firmware
        // (See: '/src/firmware/sw/Object/Common/PSTAT/hal.c' for reference or 'HAL_Config' )
        /// <summary>
        /// The flash page number containing the configuration data.
        /// Currently denoted as 0x08000000 + 252 pages (or 0x081f8000) in the Firmware <c>flash.h</c> file.
        /// </summary>
        public const int ConfigPage = 252;

        /// <summary>
        /// The flash page number containing the key and serial number.
        /// Currently denoted as 0x08000000 + 253 pages (or 0x081fa000) in the Firmware <c>flash.h</c> file.
        /// </summary>
        public const int InfoPage = 253;

        /// <summary>
        /// The flash page number containing the motor data.
        /// Currently denoted as 0x08000000 + 254 pages (or 0x081fc000) in the Firmware <c>flash.h</c> file.
        /// </summary>
        public const int MotorPage = 254;

        /// <summary>
        /// The flash page number containing the position data.
        /// Currently denoted as 0x08000000 + 255 pages (or 0x081fe000) in the Firmware <c>flash.h</c> file.
        /// </summary>
        public const int PositionsPage = 255;

        /// <inheritdoc/>
        public override int ModelNumber => ModelNumbers.Ascent;

        /// <inheritdoc cref="FlashMemoryMap.BaseKey"/>
        public override int BaseKey => 67985152;

        /// <inheritdoc/>
        public override int KeyAddress => FlashMemoryMap.BaseAddress + (FlashPage.SizeBytes * KeyPage);

        /// <inheritdoc/>
        public override int FirmwareVersionAddress => FlashMemoryMap.BaseAddress + (FlashPage.SizeBytes * FirmwareVersionPage) + 0x0;

        /// <inheritdoc/>
        public override int FirmwareVersionPage => 251;

        /// <inheritdoc/>
        public override int KeyPage => InfoPage;

        /// <inheritdoc/>
        public override int KeyIndex => 0;

        /// <summary>
        /// Gets two default integers used to flag that no firmware version is currently
        /// detected in the Device.
        /// </summary>
        public virtual int[] VersionData => [0, 0];

        /// <summary>
        /// Gets three default integers representing the device's ProductKey
        /// and ModelNumber. It also includes an integer to be used as a buffer for the
        /// device serial number write and validation.
        /// </summary>
        public virtual int[] InfoData => [Key, ModelNumbers.Ascent, 0];

        /// <summary>
        /// Gets data containing the entire default configuration for Ascent related to PSTAT, DSable
        /// and other related peripherals.
        /// </summary>
        public virtual int[] ConfigData => [
            // Hal_Config
            1,  // Enable
            1,  // Debug
            1,  // Verbose
            3600,   // Cycles
            29001,  // Temperature
            1000,   // Volume
            100,    // Buzzer On
            50,     // Buzzer Off
            25000,  // Heatup
            15000,  // Heatdown
            4,  // Buzzer Volume
            6,  // DSable Flags
            6001,   // DSable Temperature
            1,  // Residue Allowed
            0,  // Disable Contrast
            20000,  // Disable Timeout
            1,  // Key Value
            1   // Human Tissue
        ];

        /// <summary>
        /// Gets data containing the default speeds [0,3], acceleration [4,5] used by
        /// the motor in the device as well as other hardware properties related
        /// to the device's motor configuration.
        ///
        /// NOTE: Ascent data is explicitly defined in: <c>MOTOR_C</c>.
        /// </summary>
        public virtual int[] MotorData => [
            70, // MOTOR_SCAVT_SPEED
            90, // MOTOR_SCAVB_SPEED
            8,  // MOTOR_PROBE_SPEED
            20, // MOTOR_TIP_WIPE_SPEED
            70, // LAST_STEP_SPEED
            8   // MOTOR_ACCEL_DECEL
        ];

        /// <summary>
        /// Gets the step data defined in Ascent for probing using the stepper motor and
        /// other steps like home position and backoff, etc. NOTE: Ascent
        /// data is explicitly defined in: <c>POSITIONS.C</c>.
        /// </summary>
        public virtual int[] PositionData => [
            40,   // POSITION_PIPET_STEP_HOME
            1660, // POSITION_PIPET_STEP_END
            345,  // POSITION_PIPET_STEP_TIP_WIPE
            525,  // POSITION_PIPET_STEP_SCAVB
            705,  // POSITION_PIPET_STEP_SCAVT
            885,  // POSITION_PIPET_STEP_HEMO_SEALER
            1065, // POSITION_PIPET_STEP_HEMO
            1245  // POSITION_PIPET_STEP_BACKOFF
        ];

        /// <inheritdoc/>
        public override int SerialNumberPage => InfoPage;

        /// <inheritdoc/>
        public override uint SerialNumberIndex => 2;

        /// <inheritdoc/>
        public override uint FirmwareVersionIndex => 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="AscentFlashMap"/> class.
        /// The default constructor that truly defines all devices that need page sizes.
        /// </summary>
        public AscentFlashMap() : base()
        {
            // AddPage is called from the base constructor and reads virtual properties, so
            // overrides in derived classes (V3 ConfigData and MotorData) take effect even though
            // the derived constructors have not yet run.
            AddPage(FirmwareVersionPage, VersionData);
            AddPage(ConfigPage, ConfigData);
            // InfoData reads Key, which uses the derived MapVersion, so each version's info page
            // defaults to BaseKey + MapVersion (V1 gives 67985153).
            AddPage(InfoPage, InfoData);
            AddPage(MotorPage, MotorData);
            AddPage(PositionsPage, PositionData);
        }
    }

    /// <summary>
    /// Implementation of the <see cref="AscentFlashMap"/> class, version 1.
    /// </summary>
    public sealed class AscentFlashMap_V1 : AscentFlashMap
    {
        /// <inheritdoc/>
        public override int MapVersion => 1;

        /// <inheritdoc/>
        public override void UpgradeFromPrevious()
        {
            // Nothing to do here, no previous versions exists before this version
        }

        /// <inheritdoc/>
        public override void Downgrade()
        {
        }
    }

    /// <summary>
    /// Implementation of the <see cref="AscentFlashMap"/> class, version 2.
    /// </summary>
    public sealed class AscentFlashMap_V2 : AscentFlashMap
    {
        /// <inheritdoc/>
        public override int MapVersion => 2;

        /// <inheritdoc/>
        public override void UpgradeFromPrevious()
        {
        }

        /// <inheritdoc/>
        public override void Downgrade()
        {
        }

        /// <inheritdoc/>
        public override void WriteFlashVersion()
        {
            // NOTE: As we are intentionally bypassing the original 'config.json' file default layout,
            // we do not want to write this flash version key (i.e., 67985154 or 0x40D5F02).
        }
    }

    /// <summary>
    /// Adds three config values after the 18 from earlier versions and lowers LAST_STEP_SPEED from
    /// 70 to 38.
    /// </summary>
    public sealed class AscentFlashMap_V3 : AscentFlashMap
    {
        /// <inheritdoc/>
        public override int MapVersion => 3;

        // New default config data
        public override int[] ConfigData => [
            // Hal_Config
            1,  // Enable
            1,  // Debug
            1,  // Verbose
            3600,   // Cycles
            29001,  // Temperature
            1000,   // Volume
            100,    // Buzzer On
            50,     // Buzzer Off
            25000,  // Heatup
            15000,  // Heatdown
            4,  // Buzzer Volume
            6,  // DSable Flags
            6001,   // DSable Temperature
            1,  // Residue Allowed
            0,  // Disable Contrast
            20000,  // Disable Timeout
            1,  // Key Value
            1,   // Human Tissue
            100,
            60,
            45000,   // Homing speeds
        ];

        /// <inheritdoc/>
        public override int[] MotorData => [
            70, // MOTOR_SCAVT_SPEED
            90, // MOTOR_SCAVB_SPEED
            8,  // MOTOR_PROBE_SPEED
            20, // MOTOR_TIP_WIPE_SPEED
            38, // LAST_STEP_SPEED
            8   // MOTOR_ACCEL_DECEL
        ];

        /// <inheritdoc/>
        public override void UpgradeFromPrevious()
        {
            // Write the new default motor speed
            CMD.Write_Page(_pages[MotorPage]);

            // Find the device Data on 'ConfigPage' in the Flash Memory. If new page data is smaller, then only copy the new data size
            AppendNewDataToDeviceData(_pages[ConfigPage]);
        }

        /// <inheritdoc/>
        public override void Downgrade()
        {
        }
    }
}
