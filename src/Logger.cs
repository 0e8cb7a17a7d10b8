using System.IO;
using System.Reflection;

namespace AscentInstaller;

/// <summary>
/// Provides functionality for logging line-by-line for the LanveVo Firmware
/// Installer application.
/// </summary>
public static class Logger
{
    // NOTE: See format: https://learn.microsoft.com/en-us/dotnet/api/system.datetime.tostring?view=net-8.0#ToString_System_String_
    private const string _date_format = "yyyy-MM-dd HH:mm:ss";

    /// <summary>
    /// Stays null when Initialize was never called or failed, and Log then drops messages silently.
    /// </summary>
    private static TextWriter? _logfile;

    /// <summary>
    /// Initiates and stamps the top of the log file, appending to the file if it
    /// already exists.
    /// </summary>
    /// <param name="filename">The log file to override.</param>
    public static void Initialize(string filename)
    {
        // Any failure to open or write the file is swallowed, so the installer keeps running
        // without a log.
        try
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;

            // Appends, so earlier runs stay in the file and each run starts with a banner block.
            _logfile = File.AppendText(filename);
            _logfile.WriteLine("=============================================================");
            _logfile.WriteLine($"LanveVo Firmware Installer (version {version})");
            _logfile.WriteLine(DateTime.Now.ToString(_date_format));
            _logfile.WriteLine("=============================================================");
            _logfile.Flush();
        }
        catch { }
    }

    /// <summary>
    /// Logs a line to the log file.
    /// </summary>
    /// <param name="line">The message to log.</param>
    public static void Log(string line)
    {
        if (_logfile != null)
        {
            _logfile.WriteLine(DateTime.Now.ToString(_date_format) + "  " + line);
            // Flushing on every line keeps the log complete if the process stops abruptly.
            _logfile.Flush();
        }
    }

    /// <summary>
    /// Logs an error line to the log file.
    /// </summary>
    /// <param name="line">The error message to log.</param>
    public static void Error(string line)
    {
        Log("ERROR: " + line);
    }
}
