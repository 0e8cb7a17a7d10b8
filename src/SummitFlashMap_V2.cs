/*
 * Summit map version 2 adds five calibration values: new installs get one default tail, while
 * upgrades seed another tail and keep the leading values read from the device's version 1 page.
 */
namespace AscentInstaller;

public sealed class SummitFlashMap_V2 : SummitFlashMap
{
    public override int MapVersion => 2;

    public override int[] CalibrationData => CalibrationData_NewInstall;

    private int[] CalibrationData_Upgrade => [.. base.CalibrationData, 100, 100, 120, 200, 6000];
    private int[] CalibrationData_NewInstall => [.. base.CalibrationData, 98, 100, 109, 160, 5000];

    public override void UpgradeFromPrevious()
    {
        // This must run before the append, which copies only as many device values as the old page
        // holds (38), so these five added values stay.
        _pages[CalibrationPage].Data = CalibrationData_Upgrade;
        AppendNewDataToDeviceData(_pages[CalibrationPage]);
    }

    public override void Downgrade()
    {
    }
}
