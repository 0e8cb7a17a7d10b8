namespace AscentInstaller
{
    /// <summary>
    /// A representation of the flash storage memory for each model device.
    /// This container is an abstraction that collects the page number as its
    /// address and the expected data to be written to flash during installation.
    /// </summary>
    public class FlashPage
    {
        /// <summary>
        /// Gets the flash page number.
        /// </summary>
        public int PageNumber { get; }

        /// <summary>
        /// Gets or sets the data expected for writing and reading from flash.
        /// </summary>
        public int[] Data { get; set; }

        /// <summary>
        /// Gets the size of each flash page. Currently denoted in the firmware
        /// <c>flash.h</c> file as FLASH_PAGE_SIZE = (uint32_t) 0x2000
        /// </summary>
        public static int SizeBytes => 8192;

        /// <summary>
        /// Gets the address of the page calculated by adding the page number as
        /// an offset to the base flash address: 0x08000000.
        /// </summary>
        public int Address => FlashMemoryMap.BaseAddress + SizeBytes * PageNumber;

        /// <summary>
        /// Gets the string representation of the page address.
        /// </summary>
        public string AddressString => $"0x{Address:x8}";

        /// <summary>
        /// Initializes a new instance of the <see cref="FlashPage"/> class.
        /// </summary>
        /// <param name="pageNumber">
        /// The mapped page number to the Flash memory address.
        /// </param>
        /// <param name="defaultData">
        /// The expected default data to write to the flash page for the specific device model.
        /// </param>
        public FlashPage(int pageNumber, int[] defaultData)
        {
            PageNumber = pageNumber;
            // The array is kept by reference, so later writes through Data change the caller's
            // array too.
            Data = defaultData;
        }

        /// <summary>
        /// Takes the <see cref="Data"/> array and fits as much data as it can
        /// from the device data and writes its corresponding index in the
        /// <see cref="Data"/> array.
        ///
        /// NOTE: The use of this method is to set data read from the device
        /// current page memory.
        /// </summary>
        /// <param name="device_data">An array of ints that are currently in the device's stored memory.</param>
        public void UseDeviceData(int[] device_data)
        {
            // A null device_data makes the Length access below throw.
            var _device_data = device_data.AsSpan();

            // Copies min(page length, device length) elements. Device data that is longer is
            // truncated, and when it is shorter the tail keeps its defaults. For example, a
            // 23-element new config merged with 18 stored values keeps the last 5 defaults.
            _device_data = _device_data[..Math.Min(Data.Length, device_data.Length)];
            // The source is cut to the target length above, so CopyTo cannot throw for being too
            // short.
            _device_data.CopyTo(Data);
        }
    }
}
