using System.Diagnostics;
using System.Globalization;

namespace AscentInstaller
{
    /// <summary>
    /// Builds and runs the STM32 programmer command lines that read and write the device's flash.
    /// </summary>
    public static class CMD
    {
        /// <summary>
        /// The text every caller tests for when the programmer could not reach the device.
        /// </summary>
        private const string _connection_error = "Error connecting to device";

        /// <summary>
        /// Runs the programmer named by the <c>programmer</c> setting and waits for it to finish.
        /// </summary>
        /// <param name="arguments">The programmer's command line arguments.</param>
        /// <returns>What the programmer printed, or "Error connecting to device" when it could not
        /// be started or exited with an error.</returns>
        public static string Run_Programmer(string arguments)
        {
            try
            {
                var info = new ProcessStartInfo(Properties.Settings.Default.programmer, arguments)
                {
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using var process = Process.Start(info)!;
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                if (process.ExitCode == 0)
                {
                    return output;
                }

                Logger.Error($"Programmer exited with code {process.ExitCode}: {output.Trim()}");
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to start the programmer: " + ex.Message);
            }

            return _connection_error;
        }

        /// <summary>
        /// Gets the arguments that read <paramref name="count"/> 32-bit words from the device.
        /// </summary>
        /// <param name="address">The hex address to read from, e.g. "0x081fa000".</param>
        /// <param name="count">The number of words to read.</param>
        public static string Read_Flash(string address, int count)
        {
            return $"-c port=SWD -r32 {address} {4 * count}";
        }

        /// <summary>
        /// Gets the arguments that erase a flash page and write the words at its address.
        /// </summary>
        /// <param name="page">The flash page number.</param>
        /// <param name="data">The words as given by <see cref="To_Hex_String"/>.</param>
        public static string Write_Flash(string page, string data)
        {
            string address = new FlashPage(int.Parse(page), []).AddressString;
            return $"-c port=SWD -e [{page}] -w32 {address} {data}";
        }

        /// <summary>
        /// Gets the arguments that download a firmware file into the device and verify it.
        /// </summary>
        /// <param name="filename">The path of the firmware file.</param>
        public static string Download_Firmware(string filename)
        {
            return $"-c port=SWD -d \"{filename}\" 0x{FlashMemoryMap.BaseAddress:x8} -v";
        }

        /// <summary>
        /// Extracts the words the programmer printed as lines of <c>0xADDRESS : WORD WORD ...</c>,
        /// starting at the line of <paramref name="address"/>.
        /// </summary>
        /// <param name="output">What the programmer printed.</param>
        /// <param name="address">The address of the first line to take.</param>
        /// <returns>The hex words in order; empty when no line has that address.</returns>
        public static List<string> Extract_Data_Strings(string output, string address)
        {
            var words = new List<string>();
            bool found = false;

            foreach (string line in output.Split('\n'))
            {
                string[] parts = line.Split(':');
                if (parts.Length != 2 || !parts[0].Trim().StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                found = found || parts[0].Trim().Equals(address, StringComparison.OrdinalIgnoreCase);
                if (found)
                {
                    words.AddRange(parts[1].Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
                }
            }

            return words;
        }

        /// <summary>
        /// Formats the words as 0x-prefixed eight-digit hex separated by spaces.
        /// </summary>
        /// <param name="data">The words to format; a negative value gives its 32-bit pattern.</param>
        public static string To_Hex_String(int[] data)
        {
            return string.Join(" ", data.Select(word => $"0x{word:X8}"));
        }

        /// <summary>
        /// Reads the words stored at the page's address, as many as the page holds.
        /// </summary>
        /// <param name="page">The page whose address and length are read.</param>
        /// <returns>The words read, or null when the programmer failed or returned too few.</returns>
        public static int[]? Read_Page_Data(FlashPage page)
        {
            string result = Run_Programmer(Read_Flash(page.AddressString, page.Data.Length));
            if (result.Equals(_connection_error))
            {
                return null;
            }

            var dataStrings = Extract_Data_Strings(result, page.AddressString);
            if (dataStrings.Count < page.Data.Length)
            {
                Logger.Error("Failed to read flash page " + page.PageNumber);
                return null;
            }

            return dataStrings
                .Take(page.Data.Length)
                .Select(word => int.Parse(word, NumberStyles.HexNumber))
                .ToArray();
        }

        /// <summary>
        /// Erases the page on the device and writes the page's data.
        /// </summary>
        /// <param name="page">The page to write.</param>
        public static void Write_Page(FlashPage page)
        {
            Logger.Log("Writing flash page " + page.PageNumber);
            Run_Programmer(Write_Flash(page.PageNumber.ToString(), To_Hex_String(page.Data)));
        }
    }
}
