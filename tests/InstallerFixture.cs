using AscentInstaller.Properties;

namespace AscentInstaller.Tests;

/// <summary>
/// Starts the installer's core once per test run, as App does once per start: a log file, the
/// product catalogue, and the programmer stand-in of stubs/ as the programmer.
/// </summary>
public sealed class InstallerFixture
{
    public string LogFile { get; } = Path.Combine(Path.GetTempPath(), $"AscentInstaller-{Guid.NewGuid():N}.log");

    public InstallerFixture()
    {
        Logger.Initialize(LogFile);
        ProductRegistry.Initialize();
        Settings.Default.programmer = Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? "Programmer.exe" : "Programmer");
    }

    /// <summary>
    /// Reads the log file, which the Logger keeps open for writing.
    /// </summary>
    public string ReadLog()
    {
        using var stream = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        return new StreamReader(stream).ReadToEnd();
    }
}

/// <summary>
/// The tests share the product catalogue and the DEVICE_IMAGE variable, so they run one at a time.
/// </summary>
[CollectionDefinition("Installer")]
public sealed class InstallerCollection : ICollectionFixture<InstallerFixture>
{
}
