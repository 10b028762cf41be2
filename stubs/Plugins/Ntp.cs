// Stand-in for Yort.Ntp: an SNTP client asking the server named by the setting NTP_SERVER ("host" or "host:port").
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Yort.Ntp
{
    public class NtpClient
    {
        private const int DefaultPort = 123;
        private const int TimeoutMilliseconds = 5000;

        public NtpClient() { }

        /// <summary>The server's transmit time, in UTC.</summary>
        public async Task<DateTime> RequestTimeAsync()
        {
            string setting = Stubs.Host.Setting("NTP_SERVER");
            if (setting == null)
                throw new InvalidOperationException("No network: NTP_SERVER is not set.");

            string host = setting.Trim();
            int port = DefaultPort;
            int colon = host.LastIndexOf(':');
            if (colon > 0 && host.IndexOf(':') == colon)
            {
                port = int.Parse(host.Substring(colon + 1));
                host = host.Substring(0, colon);
            }

            var request = new byte[48];
            request[0] = 0x1B; // LI 0, version 3, mode 3 (client)

            using (var udp = new UdpClient())
            using (var cts = new CancellationTokenSource(TimeoutMilliseconds))
            {
                udp.Client.ReceiveTimeout = TimeoutMilliseconds;
                udp.Connect(host, port);
                await udp.SendAsync(request, request.Length).ConfigureAwait(false);

                UdpReceiveResult result;
                try
                {
                    result = await udp.ReceiveAsync(cts.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    throw new TimeoutException("No answer from NTP server " + setting);
                }

                byte[] reply = result.Buffer;
                if (reply.Length < 48)
                    throw new InvalidOperationException("Short NTP reply (" + reply.Length + " bytes).");

                ulong seconds = ReadUInt32(reply, 40);
                ulong fraction = ReadUInt32(reply, 44);
                if (seconds == 0 && fraction == 0)
                    throw new InvalidOperationException("NTP reply has no transmit time.");

                double milliseconds = seconds * 1000.0 + fraction * 1000.0 / 4294967296.0;
                return new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(milliseconds);
            }
        }

        private static uint ReadUInt32(byte[] b, int offset)
        {
            return (uint)(b[offset] << 24 | b[offset + 1] << 16 | b[offset + 2] << 8 | b[offset + 3]);
        }
    }
}
