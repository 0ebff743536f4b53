// Stand-in for the oven controller: a Modbus RTU server at address 247 on the device end of the
// socat pty pair (args[0], default /tmp/ttyOvenDevice), serving the register map of PLAN.md:
//   0-15  device descriptor, 16-19 soft descriptor (fixed values of its own),
//   32-35 temperatures front, rear, TC-T, TC-B (signed tenths of °C, computed each second),
//   48-49 set points of the front and rear heater (the only writable registers).
using System.Collections.Concurrent;
using System.Text;

const byte ADDRESS = 247;
string path = args.Length > 0 ? args[0] : "/tmp/ttyOvenDevice";
ushort[] bank = new ushort[64];
ushort[] descriptors = { 0x4F56, 2, 306, 2, 1, 4, 12345, 0x0306, 3, 7, 5021, 0x0F41, 48, 3, 2024, 0x0315,
                         1, 306, 0x0101, 12 };
descriptors.CopyTo(bank, 0);
double[] temps = { 25.0, 25.0, 25.0, 25.0 };
bank[48] = 1500;
bank[49] = 1800;
string[] idents = { "Oven Stand-in Works", "X306-SIM", "1.0" };

void setTemps()
{
    for (int i = 0; i < 4; i++) bank[32 + i] = (ushort)(short)Math.Round(temps[i] * 10);
}
setTemps();

// Each second the heaters move 5% toward their set points, the thermocouples 2% toward a heater.
var timer = new Timer(_ =>
{
    lock (bank)
    {
        temps[0] += ((short)bank[48] / 10.0 - temps[0]) * 0.05;
        temps[1] += ((short)bank[49] / 10.0 - temps[1]) * 0.05;
        temps[2] += (temps[0] - temps[2]) * 0.02;
        temps[3] += (temps[1] - temps[3]) * 0.02;
        setTemps();
    }
}, null, 1000, 1000);

using var line = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 0);
Console.WriteLine($"Oven stand-in: Modbus RTU server at address {ADDRESS} on {path}");

// A reader thread feeds the bytes in; a frame ends at its expected length or at 5 ms of silence.
var input = new BlockingCollection<byte>();
new Thread(() =>
{
    byte[] chunk = new byte[256];
    while (true)
    {
        int n = line.Read(chunk, 0, chunk.Length);
        if (n <= 0) { Thread.Sleep(50); continue; }                             // No peer on the line yet
        for (int i = 0; i < n; i++) input.Add(chunk[i]);
    }
}) { IsBackground = true }.Start();

var frame = new List<byte>();
while (true)
{
    bool got = input.TryTake(out byte b, frame.Count == 0 ? Timeout.Infinite : 5);
    if (got) frame.Add(b);
    if (got && frame.Count < 256 && frame.Count != expectedLength(frame)) continue;
    byte[] reply;
    lock (bank) reply = answer(frame.ToArray());
    frame.Clear();
    if (reply == null) continue;
    ushort crc = crc16(reply, reply.Length - 2);
    reply[^2] = (byte)crc;                                                      // Low byte first
    reply[^1] = (byte)(crc >> 8);
    line.Write(reply, 0, reply.Length);
    line.Flush();
}

static int expectedLength(List<byte> f)
{
    if (f.Count < 2) return -1;
    switch (f[1])
    {
        case 0x03: case 0x06: return 8;
        case 0x10: return f.Count < 7 ? -1 : 9 + f[6];
        case 0x2B: return 7;
        default: return -1;                                                     // Ends by silence
    }
}

static ushort crc16(byte[] data, int count)
{
    ushort crc = 0xFFFF;
    for (int i = 0; i < count; i++)
    {
        crc ^= data[i];
        for (int bit = 0; bit < 8; bit++) crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
    }
    return crc;
}

static bool readable(int reg) => reg <= 19 || (reg >= 32 && reg <= 35) || reg == 48 || reg == 49;
static bool writable(int reg) => reg == 48 || reg == 49;

// The reply to a request, its last two bytes left for the checksum; null for no reply.
byte[] answer(byte[] req)
{
    if (req.Length < 4 || req[0] != ADDRESS || crc16(req, req.Length) != 0) return null;
    byte function = req[1];
    int start = req.Length >= 6 ? (req[2] << 8) | req[3] : 0;
    int count = req.Length >= 6 ? (req[4] << 8) | req[5] : 0;
    bool inRange(Func<int, bool> ok) =>
        count >= 1 && count <= 123 && Enumerable.Range(start, count).All(ok);
    byte[] exception(byte code) => new byte[] { ADDRESS, (byte)(function | 0x80), code, 0, 0 };

    switch (function)
    {
        case 0x03 when req.Length == 8:
            if (!inRange(readable)) return exception(2);
            var read = new List<byte> { ADDRESS, 0x03, (byte)(count * 2) };
            for (int r = start; r < start + count; r++) { read.Add((byte)(bank[r] >> 8)); read.Add((byte)bank[r]); }
            return read.Concat(new byte[2]).ToArray();
        case 0x06 when req.Length == 8:
            if (!writable(start)) return exception(2);
            bank[start] = (ushort)count;                                        // The value sits where a count would
            return req;
        case 0x10 when req.Length >= 9 && req.Length == 9 + req[6]:
            if (!inRange(writable) || req[6] != count * 2) return exception(2);
            for (int i = 0; i < count; i++) bank[start + i] = (ushort)((req[7 + 2 * i] << 8) | req[8 + 2 * i]);
            return req.Take(6).Concat(new byte[2]).ToArray();
        case 0x2B when req.Length == 7 && req[2] == 0x0E:
            var ident = new List<byte> { ADDRESS, 0x2B, 0x0E, req[3], 0x01, 0, 0, (byte)idents.Length };
            for (int id = 0; id < idents.Length; id++)
            {
                ident.Add((byte)id);
                ident.Add((byte)idents[id].Length);
                ident.AddRange(Encoding.ASCII.GetBytes(idents[id]));
            }
            return ident.Concat(new byte[2]).ToArray();
        default:
            return exception(1);
    }
}
