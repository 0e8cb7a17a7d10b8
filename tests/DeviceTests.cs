namespace AscentInstaller.Tests;

/// <summary>
/// The device jobs, with the programmer stand-in of stubs/ as the device: each test starts from
/// a blank device, an empty image file.
/// </summary>
[Collection("Installer")]
public class DeviceTests : IDisposable
{
    private readonly string _image = Path.GetTempFileName();

    public DeviceTests()
    {
        // xUnit builds a new instance for each test, so each test gets its own blank image.
        Environment.SetEnvironmentVariable("DEVICE_IMAGE", _image);
    }

    public void Dispose()
    {
        File.Delete(_image);
    }

    private static void Write_Pages(FlashMemoryMap map)
    {
        foreach (FlashPage page in map.Pages)
        {
            CMD.Write_Page(page);
        }
    }

    /// <summary>
    /// The page is made of zero words only to give Read_Page_Data an address and a word count. The
    /// result is null when the programmer fails or returns too few words.
    /// </summary>
    private static int[]? Read_Words(int pageNumber, int count)
    {
        return CMD.Read_Page_Data(new FlashPage(pageNumber, new int[count]));
    }

    [Fact]
    public void No_device_fails_every_read_and_write()
    {
        Environment.SetEnvironmentVariable("DEVICE_IMAGE", null);

        Assert.Null(Ascent.Instance.ReadSerialNumber());
        Assert.Null(Ascent.Instance.ReadFirmwareVersion());
        Assert.Equal(-1, Ascent.Instance.Read_FlashMap_Version());

        Ascent.Instance.Write_Default_Flash(Ascent.Instance.ParseFirmwareVersion("ascent_firmware_1.22.hex")!, 1234, out bool error);
        Assert.True(error);
        Ascent.Instance.Migrate_Flash(3, out error);
        Assert.True(error);
    }

    [Theory]
    [InlineData("ascent_firmware_1.22.hex", 3)]
    [InlineData("summit_firmware_1.29.hex", 2)]
    public void New_device_gets_the_default_flash(string filename, int mapVersion)
    {
        var model = ProductRegistry.AllModels.Single(m => m.IsValidFirmwareFilename(filename));
        var firmware = model.ParseFirmwareVersion(filename)!;
        // A blank image holds no map key, which this model reports as version -1.
        Assert.Equal(-1, model.Read_FlashMap_Version());

        model.Write_Default_Flash(firmware, 1234, out bool error);

        Assert.False(error);
        Assert.Equal(1234u, model.ReadSerialNumber());
        Assert.Equal(firmware.Version, model.ReadFirmwareVersion());
        Assert.Equal(mapVersion, model.Read_FlashMap_Version());
    }

    [Fact]
    public void Ascent_upgrade_keeps_the_config_and_adds_the_new_values()
    {
        var old = new AscentFlashMap_V1();
        old.GetPage(AscentFlashMap.ConfigPage).Data[3] = 1800;
        Write_Pages(old);

        Ascent.Instance.Migrate_Flash(3, out bool error);

        Assert.False(error);
        // The arrays are equal only if the old config page plus the three added values makes
        // exactly the 21 words read.
        int[] expected = [.. old.GetPage(AscentFlashMap.ConfigPage).Data, 100, 60, 45000];
        Assert.Equal(expected, Read_Words(AscentFlashMap.ConfigPage, 21));
        Assert.Equal(38, Read_Words(AscentFlashMap.MotorPage, 6)![4]);
        Assert.Equal(3, Ascent.Instance.Read_FlashMap_Version());
    }

    [Fact]
    public void Summit_upgrade_keeps_the_calibration_and_adds_the_upgrade_values()
    {
        var old = new SummitFlashMap_V1();
        old.GetPage(SummitFlashMap.CalibrationPage).Data[0] = -25;
        Write_Pages(old);

        Summit.Instance.Migrate_Flash(2, out bool error);

        Assert.False(error);
        int[] expected = [.. old.GetPage(SummitFlashMap.CalibrationPage).Data, 100, 100, 120, 200, 6000];
        Assert.Equal(expected, Read_Words(SummitFlashMap.CalibrationPage, 43));
        Assert.Equal(2, Summit.Instance.Read_FlashMap_Version());
    }

    [Fact]
    public void Ascent_downgrade_writes_the_old_key()
    {
        // Writing the version 3 pages first means the migration to version 1 has to go down.
        Write_Pages(new AscentFlashMap_V3());

        Ascent.Instance.Migrate_Flash(1, out bool error);

        Assert.False(error);
        Assert.Equal(1, Ascent.Instance.Read_FlashMap_Version());
    }

    [Fact]
    public void Firmware_file_is_programmed_at_the_flash_base()
    {
        string file = Path.GetTempFileName();
        // Read as little-endian words, these bytes are 1 and 0xFFFFFFEC. Read_Page_Data parses
        // 0xFFFFFFEC as the int -20.
        File.WriteAllBytes(file, [1, 0, 0, 0, 0xEC, 0xFF, 0xFF, 0xFF]);

        // -d erases the pages the file covers before writing it, and -v then compares the image
        // with the file.
        string result = CMD.Run_Programmer(CMD.Download_Firmware(file));
        File.Delete(file);

        Assert.NotEqual("Error connecting to device", result);
        Assert.Equal([1, -20], Read_Words(0, 2)!);
    }
}
