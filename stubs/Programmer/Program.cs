// Stand-in for the STM32 programmer command line, for running the installer without a device.
// The device's flash is the image file named by the environment variable DEVICE_IMAGE: byte 0 is
// address 0x08000000, words are little-endian and bytes past the file's end read as erased 0xFF.
// As in flash, writing only clears bits, so a page must be erased before it is written again.
// It takes the arguments class CMD gives: -c port=SWD, -r32 ADDRESS BYTES, -e [PAGE],
// -w32 ADDRESS WORDS..., -d FILE ADDRESS and -v.
using System.Buffers.Binary;

const long BaseAddress = 0x08000000;
const int PageSize = 8192;

string? imagePath = null;
var image = new List<byte>();
byte[]? downloaded = null;
long downloadOffset = 0;

for (int i = 0; i < args.Length; i++)
{
    if (imagePath == null && args[i] != "-c")
    {
        return Fail("Error: no connection to the device, -c must come first");
    }

    switch (args[i])
    {
        case "-c":
            i++;
            imagePath = Environment.GetEnvironmentVariable("DEVICE_IMAGE");
            if (imagePath == null || !File.Exists(imagePath))
            {
                return Fail("Error: no device attached");
            }
            image.AddRange(File.ReadAllBytes(imagePath));
            break;

        case "-r32":
            long start = Offset(args[++i]);
            int count = int.Parse(args[++i]) / 4;
            for (int line = 0; line < count; line += 4)
            {
                var words = Enumerable.Range(line, Math.Min(4, count - line))
                    .Select(w => $"{BinaryPrimitives.ReadUInt32LittleEndian(Read(start + 4 * w, 4)):X8}");
                Console.WriteLine($"0x{BaseAddress + start + 4 * line:X8} : {string.Join(" ", words)}");
            }
            break;

        case "-e":
            Erase(long.Parse(args[++i].Trim('[', ']')));
            break;

        case "-w32":
            long address = Offset(args[++i]);
            var data = new List<byte>();
            while (i + 1 < args.Length && !args[i + 1].StartsWith('-'))
            {
                var bytes = new byte[4];
                BinaryPrimitives.WriteUInt32LittleEndian(bytes, Convert.ToUInt32(args[++i], 16));
                data.AddRange(bytes);
            }
            Write(address, [.. data]);
            break;

        case "-d":
            downloaded = File.ReadAllBytes(args[++i]);
            downloadOffset = Offset(args[++i]);
            for (long page = downloadOffset / PageSize; page <= (downloadOffset + downloaded.Length - 1) / PageSize; page++)
            {
                Erase(page);
            }
            Write(downloadOffset, downloaded);
            break;

        case "-v":
            if (downloaded == null || !Read(downloadOffset, downloaded.Length).SequenceEqual(downloaded))
            {
                return Fail("Error: verification failed");
            }
            Console.WriteLine("Download verified successfully");
            break;

        default:
            return Fail("Error: unknown argument " + args[i]);
    }
}

if (imagePath != null)
{
    File.WriteAllBytes(imagePath, [.. image]);
}
return 0;

long Offset(string address) => Convert.ToInt64(address, 16) - BaseAddress;

byte[] Read(long offset, int length) =>
    Enumerable.Range(0, length).Select(b => offset + b < image.Count ? image[(int)(offset + b)] : (byte)0xFF).ToArray();

void Write(long offset, byte[] bytes)
{
    while (image.Count < offset + bytes.Length)
    {
        image.Add(0xFF);
    }
    for (int b = 0; b < bytes.Length; b++)
    {
        image[(int)offset + b] &= bytes[b];
    }
}

void Erase(long page)
{
    for (long b = page * PageSize; b < Math.Min((page + 1) * PageSize, image.Count); b++)
    {
        image[(int)b] = 0xFF;
    }
}

static int Fail(string message)
{
    Console.WriteLine(message);
    return 1;
}
