using System;
using System.Collections.Generic;
using System.Globalization;

namespace AscentInstaller
{
    public abstract class ModelNumbers
    {
        public static int Ascent => 1;
        public static int Summit => 2;
    }

    public abstract class ModelNames
    {
        public static string Ascent => "Ascent";
        public static string Summit => "Summit";
    }

    public abstract class ProductRegistry
    {
        /// <summary>
        /// Maps are registered per model with an inclusive firmware range. A null maximum leaves
        /// the newest map open to all later firmware. Touching Ascent.Instance or Summit.Instance
        /// here runs that model's constructor, which registers the model before any maps are added.
        /// </summary>
        public static void Initialize()
        {
            // Register supported flash map versions for each model
            Ascent.Instance.AddFlashMapVersion(new AscentFlashMap_V1(), new FirmwareVersion(0,0), new FirmwareVersion(1,20));
            Ascent.Instance.AddFlashMapVersion(new AscentFlashMap_V2(), new FirmwareVersion(1,21), new FirmwareVersion(1,21));
            Ascent.Instance.AddFlashMapVersion(new AscentFlashMap_V3(), new FirmwareVersion(1,22), null);
            Summit.Instance.AddFlashMapVersion(new SummitFlashMap_V1(), new FirmwareVersion(0,0), new FirmwareVersion(1,28));
            Summit.Instance.AddFlashMapVersion(new SummitFlashMap_V2(), new FirmwareVersion(1,29), null);
        }

        protected ProductRegistry() { }

        static readonly Dictionary<string, ProductModel> _models = new();

        public static IEnumerable<ProductModel> AllModels => _models.Values;

        // Internal: used by ProductModel constructors
        public static void Add(ProductModel model)
        {
            // Models are keyed by ProductName, so two models with the same name throw here instead
            // of one silently replacing the other.
            if (_models.ContainsKey(model.ProductName))
                throw new InvalidOperationException("Duplicate ProductID registration: " + model.ProductName);

            _models[model.ProductName] = model;
        }

        public static ProductModel? FindById(string id)
        {
            // Returns null for an unknown id. Lookup is case-sensitive, so "ascent" does not find
            // "Ascent".
            _models.TryGetValue(id, out var model); // null if not found

            return model;
        }
    }

    public abstract class ProductModel
    {
        public abstract string ProductName { get; }
        public abstract int ModelNumber { get; }

        protected ProductModel() {
            // Every concrete model registers itself on construction, so each model class must be
            // built only once, as the private constructors and static Instance fields ensure.
            ProductRegistry.Add(this);
        }

        /// <summary>
        /// Always eight lowercase hex digits with a 0x prefix, e.g. 4096 gives "0x00001000".
        /// </summary>
        static string FormatAddressStr(int number) => $"0x{number:x8}";

        public string FirmwareKeyAddress => FormatAddressStr(FlashMap.KeyAddress);
        public string FirmwareVersionAddress => FormatAddressStr(FlashMap.FirmwareVersionAddress);

        // Firmware key base
        public string FirmwareKeyBase
        {
            get
            {
                // Drops the last two hex digits, one byte, of the base key, because that byte
                // carries the flash map version. For example, a key of 0x0a0b0c03 gives "0a0b0c",
                // leaving "03" for Read_FlashMap_Version to parse.
                string baseKey = FlashMap.BaseKey.ToString("x8");
                return baseKey.Substring(0, baseKey.Length - 2);
            }
        }

        /// <summary>
        /// Always the newest map registered for this model, not the one matching the firmware on
        /// the device, so addresses follow the newest layout.
        /// </summary>
        public FlashMemoryMap FlashMap => FlashMapRegistry.LatestVersionByModel(ModelNumber);

        // Expected installer filename base
        public string FilenameBase => ProductName.ToLower() + "_firmware";

        public void AddFlashMapVersion(FlashMemoryMap flash_map, FirmwareVersion minFirmware, FirmwareVersion? maxFirmware)
        {
            FlashMapRegistry.Add(ModelNumber, flash_map, minFirmware, maxFirmware);
        }

        // Is installer filename valid
        // filename - name of firmware installer to check
        // Returns - true if filename valid, false otherwise
        public virtual bool IsValidFirmwareFilename(string filename)
        {
            bool ret = false;
            if (filename.Contains(FilenameBase, StringComparison.OrdinalIgnoreCase) && (ParseFirmwareVersion(filename) != null))
            {
                ret = true;
            }
            return ret;
        }

        // Parse firmware version from installer filename
        // filename - name of firmware installer to parse
        // Returns - FirmwareVersion - Firmware version parsed from filename, null if failed
        public virtual FirmwareInfo? ParseFirmwareVersion(string filename)
        {
            FirmwareInfo? ret = new FirmwareInfo();

            // Only the text after the first occurrence of FilenameBase, in any letter case, is kept.
            // The first two tokens of that text become major and minor; anything after them is ignored.
            string[] tokens = filename.ToLower().Split(FilenameBase, 2, StringSplitOptions.None)[^1].Split(FirmwareInfo.Separator, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length < 2)
            {
                Logger.Error("Invalid firmware filename - no version number");
                ret = null;
                return ret;
            }

            string majorStr = tokens[0];
            string minorStr = tokens[1];

            bool hasMajor = int.TryParse(majorStr, out int major);
            bool hasMinor = int.TryParse(minorStr, out int minor);

            if (!(hasMajor && hasMinor))
            {
                // When parsing fails, the logged value of that field is 0, because TryParse sets
                // it to 0.
                Logger.Error($"Invalid firmware filename - invalid version number (major: {major}, minor: {minor}");
                ret = null;
            }
            else
            {
                ret.TargetModel = this;
                ret.Version.Major = major;
                ret.Version.Minor = minor;
            }

            return ret;
        }

        // Read serial number from device
        // Returns - Serial number if successful, null otherwise
        public virtual uint? ReadSerialNumber()
        {
            Logger.Log("Reading instrument serial number");
            // Reads three words at the key address: the key, the model number, then the serial
            // number. Only the serial number is returned; the model number is just logged.
            string result = CMD.Run_Programmer(CMD.Read_Flash(FirmwareKeyAddress, 3));
            // This is an exact string match against the programmer's output. Any other failure
            // text falls through to data parsing.
            if (result.Equals("Error connecting to device"))
            {
                return null;
            }

            var dataStrings = CMD.Extract_Data_Strings(result, FirmwareKeyAddress);

            if (dataStrings.Count < 3)
            {
                return null;
            }

            // Device words are hex text, so "1f" reads as 31.
            uint modelNum = uint.Parse(dataStrings[1], NumberStyles.HexNumber);
            uint sn = uint.Parse(dataStrings[2], NumberStyles.HexNumber);

            Logger.Log($"Found device model number: {modelNum}, with serial number: {sn}");

            return sn;
        }

        // Read currently installed firmware from device
        // Returns - Firmware version if successful, null otherwise
        public virtual FirmwareVersion? ReadFirmwareVersion()
        {
            Logger.Log("Reading previous firmware version");

            string result = CMD.Run_Programmer(CMD.Read_Flash(FirmwareVersionAddress, 2));
            if (result.Equals("Error connecting to device"))
            {
                return null;
            }

            var dataStrings = CMD.Extract_Data_Strings(result, FirmwareVersionAddress);

            if (dataStrings.Count < 2)
            {
                return null;
            }

            // Major and minor are stored as two hex words, so "0a" and "14" give version 10.20.
            int major = int.Parse(dataStrings[0], NumberStyles.HexNumber);
            int minor = int.Parse(dataStrings[1], NumberStyles.HexNumber);
            Logger.Log($"Found version {major}.{minor} installed");

            return new FirmwareVersion(major, minor);
        }

        // Write default configuration data once install completes
        // firmware - Firmware version to write to device
        // sn - serial number to write to device
        // error - out parameter, set to true if unsuccessful, false if successful
        public virtual void Write_Default_Flash(FirmwareInfo firmware, int sn, out bool error)
        {
            error = false;

            // Write serial number
            // Need to write these values remotely because the device will not
            // use them during startup because the SN will not be programmed
            // in yet and the firmware version will not match exactly
            firmware.TargetModel.FlashMap.SetSerialNumber(sn);
            firmware.TargetModel.FlashMap.SetFirmwareVersion(firmware.Version);

            foreach (FlashPage page in firmware.TargetModel.FlashMap.Pages)
            {
                string pageHexStr = CMD.To_Hex_String(page.Data);
                // Pages are written in order. A failure stops the loop, so earlier pages stay
                // written and later pages keep their old data.
                string result = CMD.Run_Programmer(CMD.Write_Flash(page.PageNumber.ToString(), pageHexStr));
                if (result.Equals("Error connecting to device"))
                {
                    Logger.Error("Failed to write write config data");
                    error = true;
                    return;
                }
            }
        }

        // Read flash key from device to get address of flash region we need to erase / program
        // Returns - flash map version
        public virtual int Read_FlashMap_Version()
        {
            // -1 means the version could not be read, whether from a connection error, no data, a
            // missing key or an unparsable suffix. Callers treat any negative value as an error.
            int ret = -1;

            // Read firmware key
            string result = CMD.Run_Programmer(CMD.Read_Flash(FirmwareKeyAddress, 1));
            if (result.Equals("Error connecting to device"))
            {
                return ret;
            }

            // Parse response into data for each address we requested to read from
            var buffer = CMD.Extract_Data_Strings(result, FirmwareKeyAddress);
            if (buffer.Count == 0)
            {
                return ret;
            }

            // Check if firmware key exists - version locator key comes after base key
            if (!buffer[0].Contains(FirmwareKeyBase, StringComparison.OrdinalIgnoreCase))
            {
                Logger.Log("Firmware key not found at address " + FirmwareKeyAddress);
                return ret;
            }
            else
            {
                string key = buffer[0];

                Logger.Log("Firmware key found: " + key);

                // The key was already found above, so this position is never -1 here. Everything
                // after the base is read as the version in hex.
                int versionPos = key.IndexOf(FirmwareKeyBase, StringComparison.OrdinalIgnoreCase);

                Logger.Log("Parsing flash key for flash version: key = " + key);

                // Parse version from key
                if (versionPos != -1 &&
                    int.TryParse(key.Substring(versionPos + FirmwareKeyBase.Length), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ret) == false)
                {
                    // TryParse leaves ret at 0 on failure, so it is reset here. Otherwise a bad
                    // key would look like version 0.
                    ret = -1;

                    Logger.Log("Failed to parse version from key");
                }
                
            }

            return ret;
        }
        // Migrate current flash map to new version of flash map
        // Write needed values into new version of flash map
        // error - out parameter, set if failed to read current flash version from device
        public virtual void Migrate_Flash(int current_version, out bool error)
        {
			int i;
            error = false;

            // Migration starts from the version stored on the device, not from what the firmware
            // expects.
            int installed_version = Read_FlashMap_Version();
            if (installed_version < 0)
            {
                error = true;
                return;
            }
            
            // Ensure firmware we just installed has the correct flash map version
            // Migrate flash map of the installed firmware from what is was
            // up to the current version - avionics clears the flash serial
            // number in the flash map on first start if the flash map does
            // not match the firmware version
            // Installer on the other had checks the flash map > firmware version
            // to determine if the unit has already been setup so it can skip
            // startup test for factory to load test data
            // Call Read_Flash_Version to determine installed version, then update
            // new version

            // Incrementally upgrade flash map so address changes and data migrations
            // build over each other - migrate from installed version to current version    
            
            for (i = installed_version; i < current_version; ++i)
            {
                // Migrate to next version
                FlashMapRegistry.GetVersion(ModelNumber, i+1).UpgradeFromPrevious();

                // Ensure new flash map has correct version key
                FlashMapRegistry.GetVersion(ModelNumber, i+1).WriteFlashVersion();
            }
            
            // Migrate to the current version, but we are going backwards
            for (i = installed_version; i > current_version; --i)
            {
                // Reverse migration process for downgrade
                FlashMapRegistry.GetVersion(ModelNumber, i-1).Downgrade();

                // Ensure original flash map has correct version key
                FlashMapRegistry.GetVersion(ModelNumber, i-1).WriteFlashVersion();
            }
        }
    }

    public sealed class Ascent : ProductModel
    {
        Ascent() { }
        public override string ProductName => ModelNames.Ascent;
        public override int ModelNumber => ModelNumbers.Ascent;
        /// <summary>
        /// The constructor registers the model, so this field must stay the only instance.
        /// </summary>
        public static readonly Ascent Instance = new();
    }

    public sealed class Summit : ProductModel
    {
        Summit() { }
        public override string ProductName => ModelNames.Summit;
        public override int ModelNumber => ModelNumbers.Summit;
        public static readonly Summit Instance = new();
    }
}
