using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Dalmemex.Common;
using Dalmemex.Common.Res;
using Xunit;

namespace Dalmemex.Tests.Common
{
    public class Crc32Tests
    {
        [Fact]
        public void KnownValueAndChunkedRunEqualsOnePass()
        {
            byte[] data = Encoding.ASCII.GetBytes("123456789");
            Assert.Equal(~0xCBF43926u, Crc32.crc32(uint.MaxValue, ref data, 0, data.Length));

            byte[] big = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();
            uint whole = Crc32.crc32(uint.MaxValue, ref big, 12, big.Length - 12);
            uint chained = uint.MaxValue;
            for (int off = 12; off < big.Length; off += 1024)
                chained = Crc32.crc32(chained, ref big, off, Math.Min(1024, big.Length - off));
            Assert.Equal(whole, chained);
        }
    }

    public class ResManagerTests
    {
        [Fact]
        public void EveryKeyResolvesAndFormats()
        {
            var culture = CultureManager.Instance.UICulture;
            foreach (var key in new[] { "ShellView_Title", "Info_FailConnToHost", "ConnectionView_DeviceFound",
                "WorkspaceView_VersionTitle", "WorkspaceView_PathNotFound" })
                Assert.False(string.IsNullOrEmpty(ResManager.Instance.GetResourceString(key, culture)), key);
            Assert.False(string.IsNullOrEmpty(ResManager.Instance.GetResourceString("Info_FailConnToHost")));
            Assert.Contains("1.2.3", string.Format(ResManager.Instance.GetResourceString("WorkspaceView_VersionTitle", culture), "1.2.3"));
        }
    }

    /// <summary>Every test that points TftpClient.Port somewhere belongs to this collection.</summary>
    [Collection("TftpClient.Port")]
    public class TftpClientTests
    {
        [Fact]
        public void UploadThenDownloadRoundTripsMultiBlockAndExactMultipleFiles()
        {
            using (var peer = new TftpPeer())
            {
                TftpClient.Port = peer.Port;
                foreach (int size in new[] { 1300, 1024, 0 })
                {
                    byte[] content = Enumerable.Range(0, size).Select(i => (byte)(i * 31)).ToArray();
                    string src = Path.GetTempFileName(), dst = Path.GetTempFileName();
                    File.WriteAllBytes(src, content);
                    Assert.Equal(0, TftpClient.Upload(IPAddress.Loopback, @"c:\f" + size, src));
                    Assert.Equal(content, peer.Files[@"c:\f" + size]);
                    Assert.Equal(0, TftpClient.Download(IPAddress.Loopback, @"c:\f" + size, dst));
                    Assert.Equal(content, File.ReadAllBytes(dst));
                    File.Delete(src);
                    File.Delete(dst);
                }
                Assert.NotEqual(0, TftpClient.Download(IPAddress.Loopback, @"c:\missing.dat", Path.GetTempFileName()));
            }
        }

        /// <summary>
        /// Minimal RFC 1350 server: answers each request from a new port (its transfer id),
        /// serves Files for reads and stores writes into Files.
        /// </summary>
        private sealed class TftpPeer : IDisposable
        {
            private readonly UdpClient listen = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            public ConcurrentDictionary<string, byte[]> Files { get; } = new ConcurrentDictionary<string, byte[]>();
            public int Port => ((IPEndPoint)listen.Client.LocalEndPoint).Port;

            public TftpPeer() => Task.Run(() => Serve());

            private void Serve()
            {
                while (true)
                {
                    var client = new IPEndPoint(IPAddress.Any, 0);
                    byte[] req;
                    try { req = listen.Receive(ref client); } catch (Exception) { return; }
                    string name = Encoding.ASCII.GetString(req, 2, Array.IndexOf(req, (byte)0, 2) - 2);
                    using (var t = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                    {
                        t.Client.ReceiveTimeout = 2000;
                        if (req[1] == 1 && !Files.TryGetValue(name, out _))
                            Send(t, client, new byte[] { 0, 5, 0, 1, 0 });
                        else if (req[1] == 1)
                        {
                            byte[] d = Files[name];
                            for (int b = 1, off = 0; ; b++, off += 512)
                            {
                                int n = Math.Min(512, d.Length - off);
                                Send(t, client, new byte[] { 0, 3, (byte)(b >> 8), (byte)b }.Concat(d.Skip(off).Take(n)).ToArray());
                                t.Receive(ref client);
                                if (n < 512) break;
                            }
                        }
                        else
                        {
                            var ms = new MemoryStream();
                            Send(t, client, new byte[] { 0, 4, 0, 0 });
                            for (int b = 1; ; b++)
                            {
                                byte[] p = t.Receive(ref client);
                                ms.Write(p, 4, p.Length - 4);
                                if (p.Length < 516) Files[name] = ms.ToArray();
                                Send(t, client, new byte[] { 0, 4, (byte)(b >> 8), (byte)b });
                                if (p.Length < 516) break;
                            }
                        }
                    }
                }
            }

            private static void Send(UdpClient u, IPEndPoint to, byte[] p) => u.Send(p, p.Length, to);

            public void Dispose() => listen.Close();
        }
    }
}
