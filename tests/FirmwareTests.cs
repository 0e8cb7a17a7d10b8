/*
 * Tests how a firmware filename is matched to one product model, how its version is parsed, and
 * which flash map version that firmware gets. The fixture comes from the Installer collection,
 * which lets the tests read the shared log file.
 */
namespace AscentInstaller.Tests;

[Collection("Installer")]
public class FirmwareTests(InstallerFixture fixture)
{
    [Fact]
    public void Firmware_file_is_recognised_by_its_own_model_only()
    {
        Assert.True(Ascent.Instance.IsValidFirmwareFilename("ascent_firmware_1.22.hex"));
        Assert.False(Summit.Instance.IsValidFirmwareFilename("ascent_firmware_1.22.hex"));
        Assert.True(Summit.Instance.IsValidFirmwareFilename("summit_firmware_1.29.hex"));
        Assert.False(Ascent.Instance.IsValidFirmwareFilename("summit_firmware_1.29.hex"));

        var firmware = Summit.Instance.ParseFirmwareVersion("summit_firmware_1.29.hex")!;
        Assert.Same(Summit.Instance, firmware.TargetModel);
        Assert.Equal(new FirmwareVersion(1, 29), firmware.Version);

        // Matching ignores letter case, and text before the model name is allowed.
        Assert.True(Ascent.Instance.IsValidFirmwareFilename("Ascent_Firmware_1.22.hex"));
        Assert.Equal(new FirmwareVersion(1, 29), Summit.Instance.ParseFirmwareVersion("2024_05_summit_firmware_1.29.hex")!.Version);
    }

    [Fact]
    public void Firmware_file_without_a_numeric_version_is_rejected_and_logged()
    {
        Assert.False(Ascent.Instance.IsValidFirmwareFilename("ascent_firmware.hex"));
        // The log keeps growing over the whole test run, so the check looks for the line with
        // Contains rather than comparing the whole text.
        Assert.Contains("ERROR: Invalid firmware filename - no version number", fixture.ReadLog());

        Assert.False(Ascent.Instance.IsValidFirmwareFilename("ascent_firmware_1.x.hex"));
        Assert.Contains("ERROR: Invalid firmware filename - invalid version number", fixture.ReadLog());
    }

    [Theory]
    [InlineData("ascent_firmware_1.20.hex", 1)]
    [InlineData("ascent_firmware_1.21.hex", 2)]
    [InlineData("ascent_firmware_1.22.hex", 3)]
    [InlineData("ascent_firmware_2.0.hex", 3)]
    [InlineData("summit_firmware_1.28.hex", 1)]
    [InlineData("summit_firmware_1.29.hex", 2)]
    public void Flash_map_is_chosen_by_firmware_version(string filename, int mapVersion)
    {
        // Single also checks that exactly one model accepts the filename.
        var model = ProductRegistry.AllModels.Single(m => m.IsValidFirmwareFilename(filename));

        Assert.Equal(mapVersion, FlashMapRegistry.VersionByFirmware(model.ParseFirmwareVersion(filename)!).MapVersion);
    }

    [Fact]
    public void Firmware_versions_order_numerically()
    {
        // Compared as text, "1.10" would sort before "1.9", so this checks that the parts are
        // compared as numbers.
        Assert.True(new FirmwareVersion(1, 9) < new FirmwareVersion(1, 10));
    }
}
