namespace AscentInstaller
{
    /// <summary>
    /// An abstract representation of the Firmware <c>board.c</c> for flashing
    /// memory.
    /// Defines and handles all data stored in the flash.
    ///
    /// NOTE: If updating the flash map, update derived class with FlashMemoryMap (next version)
    /// </summary>
    public abstract class FlashMemoryMap
    {
        /// <summary>
        /// The number reserved to represent this <see cref="FlashMemoryMap"/>.
        /// </summary>
        public abstract int ModelNumber { get; }

        /// <summary>
        /// The base key number for this <see cref="FlashMemoryMap"/>.
        ///
        /// NOTE: Should be updated as map versions are added in the future. The equation for determining
        /// the product key is <see cref="BaseKey"/> + MapVersion.
        /// </summary>
        public abstract int BaseKey { get; }

        /// <summary>
        /// The version number for the current FlashMapVersion, required to be incremented when
        /// updating flash version.
        /// </summary>
        public abstract int MapVersion { get; }

        /// <summary>
        /// The flash address of the device key. Currently explicitly
        /// defined in the Firmware <c>board.c</c> file for both Ascent and Summit (BOARD C)
        /// </summary>
        public abstract int KeyAddress { get; }

        /// <summary>
        /// The flash page the serial number is written to.
        /// </summary>
        public abstract int SerialNumberPage { get; }

        /// <summary>
        /// The flash page index the serial number is written to.
        /// </summary>
        public abstract uint SerialNumberIndex { get; }

        /// <summary>
        /// The flash page the firmware version is written to.
        /// </summary>
        public abstract int FirmwareVersionPage { get; }

        /// <summary>
        /// The flash page index the firmware version is written to.
        /// </summary>
        public abstract uint FirmwareVersionIndex { get; }

        /// <summary>
        /// The flash address of the firmware version. Currently explicitly
        /// defined in the Firmware <c>board.c</c> file for both Ascent and Summit (BOARD C)
        /// </summary>
        public abstract int FirmwareVersionAddress { get; }

        /// <summary>
        /// The flash page number to store the flash memory version.
        /// </summary>
        public abstract int KeyPage { get; }

        /// <summary>
        /// The flash page index number to store the flash memory version.
        /// </summary>
        public abstract int KeyIndex { get; }

        /// <summary>
        /// Converts the device data stored by the previous map version to this map version.
        /// </summary>
        public abstract void UpgradeFromPrevious();

        /// <summary>
        /// Converts the device data stored by this map version to the previous map version.
        /// </summary>
        public abstract void Downgrade();

        /// <summary>
        /// The product key number (product model + Map Version).
        ///
        /// NOTE: Computed from <see cref="BaseKey"/> + <see cref="MapVersion"/>.
        /// </summary>
        public int Key => BaseKey + MapVersion;

        /// <summary>
        /// The start of the base memory address writing to flash memory.
        /// Currently defined in the firmware <c>fash.h</c> file as 0x08000000
        /// </summary>
        public static int BaseAddress => 0x08000000;

        /// <summary>
        /// The collection of page addresses and the data written to flash.
        /// </summary>
        public IEnumerable<FlashPage> Pages => _pages.Values;

        /// <summary>
        /// The dictionary of page addresses with related data.
        /// </summary>
        protected Dictionary<int, FlashPage> _pages = [];

        /// <summary>
        /// Fetches the page for the specified <paramref name="page_number"/>.
        /// </summary>
        /// <param name="page_number">The page number to retrieve.</param>
        /// <returns>The <see cref="FlashPage"/> object that represents
        /// the requested page.</returns>
        public FlashPage GetPage(int page_number)
        {
            // Throws KeyNotFoundException for a page this map did not add, and the previous
            // version's map is looked up the same way.
            return _pages[page_number];
        }

        /// <summary>
        /// Add a new flash page to the map.
        /// </summary>
        /// <param name="pageNum">The flash page number.</param>
        /// <param name="defaultData">The map's default data reguarding
        /// this flash page number.</param>
        public void AddPage(int pageNum, int[] defaultData)
        {
            // The first registration of a page wins, so a later AddPage with the same number is
            // ignored silently.
            if (!_pages.ContainsKey(pageNum))
            {
                // The array is stored as given, not copied. The data properties return a fresh
                // array on each read, so pages do not share buffers.
                _pages[pageNum] = new FlashPage(pageNum, defaultData);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FlashMemoryMap"/> class.
        ///
        /// NOTE: The default constructor that all derived classes must define.
        /// </summary>
        public FlashMemoryMap()
        {
        }

        /// <summary>
        /// Sets the serial number for the map instance.
        /// </summary>
        /// <param name="serial_number">The serial number of the device.</param>
        public virtual void SetSerialNumber(int serial_number)
        {
            // An index at or beyond the page length throws IndexOutOfRangeException rather than
            // growing the array.
            _pages[SerialNumberPage].Data[SerialNumberIndex] = serial_number;
        }

        /// <summary>
        /// Sets the major and minor firmware version for the provided model.
        /// </summary>
        /// <param name="version">The firmware version of the installation file.</param>
        public virtual void SetFirmwareVersion(FirmwareVersion version)
        {
            // Major and minor go into two adjacent slots, so the page needs at least
            // FirmwareVersionIndex + 2 elements. Ascent uses slots 0 and 1 of a two-element page,
            // and Summit uses slots 3 and 4 of a five-element page.
            _pages[FirmwareVersionPage].Data[FirmwareVersionIndex] = version.Major;
            _pages[FirmwareVersionPage].Data[FirmwareVersionIndex + 1] = version.Minor;
        }

        /// <summary>
        /// Sets the product key for the flash map version.
        /// </summary>
        /// <param name="key">The product key.</param>
        public virtual void SetKey(int key)
        {
            _pages[KeyPage].Data[KeyIndex] = key;
        }

        /// <summary>
        /// Set the data in the map page to the new converted data from the Device.
        /// </summary>
        /// <param name="new_page_version">The page in the new map corresponding
        /// to the page for conversion.</param>
        public virtual void AppendNewDataToDeviceData(FlashPage new_page_version)
        {
            // Get the previous flash map version
            var previous_version = MapVersion - 1;

            // Read the flash page data from the devices' previous root version
            var old_page = FlashMapRegistry.GetVersion(ModelNumber, previous_version).GetPage(new_page_version.PageNumber);
            // The page number comes from the new page, but the address and size come from the
            // previous map's page object, so the read matches the layout the device still holds.
            var existing_page_data = CMD.Read_Page_Data(old_page);

            // A failed read leaves both the map data and the device untouched, so the page keeps
            // this map's defaults in memory only.
            if (existing_page_data != null)
            {
                // Copy the big-endian integer array into the page data
                // NOTE: If new page data is smaller, then only copy the new data size
                _pages[new_page_version.PageNumber].UseDeviceData(existing_page_data);

                // Only write if we have successfully read the data
                CMD.Write_Page(_pages[new_page_version.PageNumber]);
            }
        }

        /// <summary>
        /// Writes the <see cref="Key"/> version associated with this <see cref="FlashMemoryMap"/>
        /// in flash memory, maintaining its existing <c>VERSION_PAGE</c> data.
        /// </summary>
        public virtual void WriteFlashVersion()
        {
            Logger.Log($"Writing key to flash memory: {Key}");

            // The whole key page is read back first so that the serial number and the other data
            // on that page survive the rewrite; only the key slot changes.
            var existing_page_data = CMD.Read_Page_Data(_pages[KeyPage]);

            if (existing_page_data != null)
            {
                // Copy the big-endian integer array into the page data
                // NOTE: If new page data is smaller, then only copy the new data size
                _pages[KeyPage].UseDeviceData(existing_page_data);

                // The key is set after merging the device data; in the reverse order the device's
                // old key would overwrite the new one.
                SetKey(Key);

                // Only write if we have successfully read the data
                CMD.Write_Page(_pages[KeyPage]);
            }
        }
    }
}
