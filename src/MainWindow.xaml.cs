using System.IO;
using System.Windows;
using Microsoft.Win32;

namespace AscentInstaller
{
    /// <summary>
    /// The installer's screen: installs the chosen firmware file into the connected device.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <inheritdoc/>
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lets the user choose the firmware file.
        /// </summary>
        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog();
            if (dialog.ShowDialog(this) == true)
            {
                FirmwareFileBox.Text = dialog.FileName;
            }
        }

        /// <summary>
        /// Programs the firmware file, then writes the default flash of a new device and brings
        /// the flash map to the one for this firmware.
        /// </summary>
        private void Install_Click(object sender, RoutedEventArgs e)
        {
            string filename = Path.GetFileName(FirmwareFileBox.Text);
            ProductModel? model = ProductRegistry.AllModels.FirstOrDefault(m => m.IsValidFirmwareFilename(filename));
            if (model == null)
            {
                Show_Status($"{filename} is not a firmware file");
                return;
            }
            FirmwareInfo firmware = model.ParseFirmwareVersion(filename)!;
            Logger.Log($"Installing {model.ProductName} firmware {firmware.Version} from {FirmwareFileBox.Text}");

            uint? serialNumber = model.ReadSerialNumber();
            if (serialNumber == null)
            {
                Show_Status("Error connecting to device");
                return;
            }
            // Version 0.0 stands for an unknown version, as in FirmwareInfo.
            var device = new DeviceInfo(model.ModelNumber, serialNumber, model.ReadFirmwareVersion() ?? new FirmwareVersion(0, 0));
            Show_Status($"Found {model.ProductName} serial number {device.SerialNumber} with firmware {device.Version}");

            // A device whose flash holds no key of this model was never set up.
            bool newDevice = model.Read_FlashMap_Version() < 0;
            int sn = 0;
            if (newDevice && !int.TryParse(SerialNumberBox.Text, out sn))
            {
                Show_Status("New device: enter its serial number");
                return;
            }

            if (CMD.Run_Programmer(CMD.Download_Firmware(FirmwareFileBox.Text)).Equals("Error connecting to device"))
            {
                Show_Status("Error connecting to device");
                return;
            }

            bool error = false;
            if (newDevice)
            {
                model.Write_Default_Flash(firmware, sn, out error);
                if (error)
                {
                    Show_Status("Failed to write the default flash pages");
                    return;
                }
            }

            model.Migrate_Flash(FlashMapRegistry.VersionByFirmware(firmware).MapVersion, out error);
            Show_Status(error ? "Failed to migrate the flash map" : $"Installed {model.ProductName} firmware {firmware.Version}");
        }

        /// <summary>
        /// Shows a line in the status text and logs it.
        /// </summary>
        /// <param name="line">The line to show.</param>
        private void Show_Status(string line)
        {
            Logger.Log(line);
            StatusText.Text = line;
        }
    }
}
