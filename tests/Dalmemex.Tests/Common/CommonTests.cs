/*
 * Unit checks for shared helpers. They check that crc32 matches a known value and gives the same
 * result in chunks, that resource keys resolve and format, and that the configurator view model
 * base reports attribute validation errors. A TFTP upload and download round trip against an
 * in-process TftpServer is also checked.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Dalmemex.Common;
using Dalmemex.Common.Res;
using Dalmemex.Standins;
using Xunit;

namespace Dalmemex.Tests.Common
{
    public class CommonTests
    {
        [Fact]
        public void Crc32_KnownValueAndChunkedRunEqualsOnePass()
        {
            byte[] data = Encoding.ASCII.GetBytes("123456789");
            // The expected value is the complement of the standard CRC-32 check value for
            // "123456789", so crc32 returns the running register without the final inversion and
            // takes uint.MaxValue as its start.
            Assert.Equal(~0xCBF43926u, Crc32.crc32(uint.MaxValue, ref data, 0, data.Length));

            byte[] big = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();
            // The start offset of 12 checks that crc32 honours its offset and does not always
            // start at index 0.
            uint whole = Crc32.crc32(uint.MaxValue, ref big, 12, big.Length - 12);
            uint chained = uint.MaxValue;
            // Feeding each result back in as the next start value must equal one pass. For 2988
            // bytes from offset 12 the chunks are 12..1036, 1036..2060 and 2060..3000, the last
            // being 940 bytes.
            for (int off = 12; off < big.Length; off += 1024)
                chained = Crc32.crc32(chained, ref big, off, Math.Min(1024, big.Length - off));
            Assert.Equal(whole, chained);
        }

        [Fact]
        public void ResManager_KeysResolveAndFormat()
        {
            var culture = CultureManager.Instance.UICulture;
            foreach (var key in new[] { "ShellView_Title", "Info_FailConnToHost", "ConnectionView_DeviceFound" })
                Assert.False(string.IsNullOrEmpty(ResManager.Instance.GetResourceString(key, culture)), key);
            // The version title resource must hold a format placeholder for its first argument, or
            // the version text would not appear.
            Assert.Contains("1.2.3", string.Format(ResManager.Instance.GetResourceString("WorkspaceView_VersionTitle"), "1.2.3"));
        }

        class Probe : Dalmemex.Configurator.Common.CfgViewModelBase
        {
            /// <summary>
            /// Value defaults to 0, which lies outside 1..10, so a fresh Probe is invalid without
            /// any setter being called.
            /// </summary>
            [System.ComponentModel.DataAnnotations.Range(1, 10)]
            public int Value { get; set; }
        }

        // An attribute without its own message still reports the invalid value.
        [Fact]
        public void CfgViewModelBase_InvalidValue_ReportsTheAttributesMessage()
        {
            // Touching the container first wires the program's services, which the view model base
            // reads when it is built.
            _ = Wiring.Container;
            var probe = new Probe();
            Assert.Contains("Value", probe["Value"]);
            Assert.Contains("Value", probe.Error);
        }

        // Multi-block, exact multiple of 512 (ends with an empty block), and a missing file.
        [Fact]
        public void TftpClient_UploadThenDownloadRoundTrips()
        {
            using (var peer = new TftpServer(0))
            {
                // TftpClient.Port is static, so every later client call in this process targets
                // this peer.
                TftpClient.Port = peer.Port;
                // The 1300 bytes go as 512 + 512 + 276. The 1024 bytes are two full blocks, so the
                // transfer has to finish with an empty block.
                foreach (int size in new[] { 1300, 1024 })
                {
                    byte[] content = Enumerable.Range(0, size).Select(i => (byte)(i * 31)).ToArray();
                    string src = Path.GetTempFileName(), dst = Path.GetTempFileName();
                    File.WriteAllBytes(src, content);
                    Assert.Equal(0, TftpClient.Upload(IPAddress.Loopback, @"c:\f" + size, src));
                    // The server's Files dictionary is keyed by the remote name exactly as the
                    // client sent it.
                    Assert.Equal(content, peer.Files[@"c:\f" + size]);
                    Assert.Equal(0, TftpClient.Download(IPAddress.Loopback, @"c:\f" + size, dst));
                    Assert.Equal(content, File.ReadAllBytes(dst));
                    File.Delete(src);
                    File.Delete(dst);
                }
                // A download of a name the server lacks must return a non-zero result instead of
                // 0.
                Assert.NotEqual(0, TftpClient.Download(IPAddress.Loopback, @"c:\missing.dat", Path.GetTempFileName()));
            }
        }
    }
}
