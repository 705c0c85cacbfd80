// Stand-in for the Bluetooth channel meter behind the socket: it answers the commands that
// MeterService sends (set remote=1, GET data_plans, GET plan=N, set channel=N,
// GET data_measures), each reply followed by a separate "\r\n" chunk. Its channel plans are
// its own; each measurement is computed from the selected channel and the time.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Android.Bluetooth
{
    internal class MeterDevice
    {
        // Plan id, name, type, sequence, and the first channel's number and frequency (MHz).
        private static readonly (int Id, string Name, string Type, int Sequence, int FirstChannel, decimal FirstFrequency, int Count)[] Plans =
        {
            (0, "STD", "Analog", 1, 2, 55.25m, 4),
            (1, "HRC", "Digital", 2, 2, 54.00m, 6)
        };

        private readonly Stream _input;
        private readonly Stream _output;
        private int _plan;
        private int _channel;

        public MeterDevice(Stream input, Stream output)
        {
            _input = input;
            _output = output;
        }

        public void Start() => new System.Threading.Thread(Run) { IsBackground = true, Name = "MeterDevice" }.Start();

        private void Run()
        {
            var buffer = new byte[1024];
            var pending = "";
            try
            {
                while (true)
                {
                    var count = _input.Read(buffer, 0, buffer.Length);
                    pending += Encoding.UTF8.GetString(buffer, 0, count);
                    int end;
                    while ((end = pending.IndexOf("\r\n", StringComparison.Ordinal)) >= 0)
                    {
                        var command = pending.Substring(0, end).Trim();
                        pending = pending.Substring(end + 2);
                        if (command.Length == 0)
                            continue;
                        Send(Answer(command));
                        Send("\r\n");
                    }
                }
            }
            catch (Java.IO.IOException)
            {
            }
        }

        private void Send(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            _output.Write(bytes, 0, bytes.Length);
        }

        private static string Number(decimal value) => value.ToString(CultureInfo.InvariantCulture);

        private string Answer(string command)
        {
            var parts = command.Split('=');
            switch (parts[0])
            {
                case "set remote":
                    return "OK " + parts[1];
                case "set plan":
                    _plan = int.Parse(parts[1]);
                    return "OK 1";
                case "set channel":
                    _channel = int.Parse(parts[1]);
                    return "OK " + _channel;
                case "GET data_plans":
                    return string.Concat(Plans.Select(p => p.Id + "|" + p.Name + "|" + p.Type + "|" + p.Sequence + "\n"));
                case "GET plan":
                    var plan = Plans.First(p => p.Id == int.Parse(parts[1]));
                    return string.Concat(Enumerable.Range(0, plan.Count).Select(i =>
                        (plan.FirstChannel + i) + "|" + Number(plan.FirstFrequency + 6 * i) + "|6|" + Number(1.75m) + "\n"));
                case "GET data_measures":
                    return Measure();
                default:
                    return "ERR " + command;
            }
        }

        /// <summary>A record for the selected channel: the level falls by 0.5 dBmV a channel, with a little noise.</summary>
        private string Measure()
        {
            var plan = Plans.First(p => p.Id == _plan);
            var now = DateTime.Now;
            var level = 12.0m - 0.5m * _channel + (now.Millisecond % 10) / 100m;
            var mer = 36.0m - 0.3m * _channel;
            return "Frequency;" + Number(plan.FirstFrequency + 6 * _channel) + ";" + plan.Name + ";" + (plan.FirstChannel + _channel) + ";QAM256"
                + "|Date;" + now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                + "|Time;" + now.ToString("HH:mm:ss", CultureInfo.InvariantCulture)
                + "|Level;" + Number(level) + ";dBmV;" + (level > 0 ? 1 : 0)
                + "|MER;" + Number(mer) + ";dB;" + (mer > 30 ? 1 : 0)
                + "|BER;1E-9;;1|Noise;-48;dBmV;1|Tilt;" + Number(0.1m * _channel) + ";dB;1|Hum;0.4;%;1"
                + "|Constellation;" + (mer > 30 ? "locked" : "unlocked") + ";" + (mer > 30 ? 1 : 0)
                + "|Spectrum;" + Number(level) + ";1\r\n";
        }
    }
}
