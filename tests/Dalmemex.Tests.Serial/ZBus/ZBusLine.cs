using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;
using Dalmemex.ZBUS.Device;

namespace Dalmemex.Tests.Serial.ZBus
{
    /// <summary>A socat pseudo-terminal pair: the master opens MasterPort, the stand-in SlavePort.</summary>
    public class ZBusLine : IDisposable
    {
        public const byte Address = 5;
        public const ushort Ident = 0x1234;
        public const int Baud = 115200;
        public readonly string MasterPort, SlavePort;
        private readonly Process socat;

        public ZBusLine()
        {
            // Eight hex digits of a new GUID give each line its own link names under /tmp.
            var name = "/tmp/zbus" + Guid.NewGuid().ToString("N").Substring(0, 8);
            MasterPort = name + "A";
            SlavePort = name + "B";
            socat = Process.Start(new ProcessStartInfo("socat",
                $"-d -d pty,raw,echo=0,link={MasterPort} pty,raw,echo=0,link={SlavePort}")
            { RedirectStandardError = true, UseShellExecute = false });
            // socat's -d -d log goes to the redirected stderr. Reading it asynchronously with an
            // empty handler keeps that pipe drained.
            socat.ErrorDataReceived += (s, e) => { };
            socat.BeginErrorReadLine();
            // socat creates the links after it starts, so poll for both, for up to 10 seconds.
            if (!WaitFor(() => File.Exists(MasterPort) && File.Exists(SlavePort)))
                throw new InvalidOperationException("socat made no pty pair");
        }

        public ZBusSlaveStandin.ZBusSlaveStandin StartSlave() =>
            new ZBusSlaveStandin.ZBusSlaveStandin(ResetPty(SlavePort), Address, Ident, Baud);

        public ZBusMaster OpenMaster() => new ZBusMaster(ResetPty(MasterPort), Baud);

        // A pty keeps no parity bit, and System.IO.Ports fails an 8E1 open of a pty whose settings that open
        // does not change (the parity is dropped, all else is already set); so set another speed first.
        public static string ResetPty(string port)
        {
            using (var p = new SerialPort(port, 9600, Parity.None, 8, StopBits.One)) p.Open();
            return port;
        }

        /// <summary>Number of handles this process holds on the pty behind the link.</summary>
        public static int OpenHandles(string port)
        {
            // Following the whole link chain gives the pty device itself. A /proc/self/fd entry
            // that resolves to the same path is one handle on that device.
            var target = new FileInfo(port).ResolveLinkTarget(true).FullName;
            int n = 0;
            foreach (var fd in Directory.GetFiles("/proc/self/fd"))
                if (new FileInfo(fd).ResolveLinkTarget(true)?.FullName == target) n++;
            return n;
        }

        /// <summary>
        /// Polls every 10 ms. The condition is checked before each timeout test, so it returns true
        /// as soon as the condition holds and false only after more than ms milliseconds have
        /// passed.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int ms = 10000)
        {
            var sw = Stopwatch.StartNew();
            while (!condition())
            {
                if (sw.ElapsedMilliseconds > ms) return false;
                Thread.Sleep(10);
            }
            return true;
        }

        public static void Configure(ZBusMaster master, byte[] prm, byte[] cfg)
        {
            master.SetSlavePrm(Address, prm);
            master.SetSlaveCfg(Address, cfg);
            if (!WaitFor(() => master.SlaveLiveList[Address].State == ZBusSlaveState.DataExchange))
                throw new TimeoutException("slave did not reach data exchange");
        }

        public virtual void Dispose()
        {
            // Killing socat removes the pty pair. The links are then deleted explicitly, and
            // File.Delete does not throw for a file that is already gone.
            socat.Kill();
            socat.WaitForExit();
            File.Delete(MasterPort);
            File.Delete(SlavePort);
        }
    }

    /// <summary>The line with the stand-in slave and one ZBusMaster, shared by the job tests.</summary>
    public sealed class ZBusMasterLine : ZBusLine
    {
        public readonly ZBusSlaveStandin.ZBusSlaveStandin Slave;
        public readonly ZBusMaster Master;
        public int LiveListChanges;

        public ZBusMasterLine()
        {
            try
            {
                // A constructor that throws gets no Dispose call, so a failed OpenMaster must
                // close the slave and socat here before rethrowing.
                Slave = StartSlave();
                Master = OpenMaster();
            }
            catch
            {
                Slave?.Dispose();
                base.Dispose();
                throw;
            }
            // Interlocked keeps the count exact whichever thread raises the event.
            Master.SlaveLiveListChanged += (s, e) => Interlocked.Increment(ref LiveListChanges);
            // The result is not checked, so the line is still returned if the slave never shows up
            // as active within 10 seconds.
            WaitFor(() => Master.ActiveSlaveList.Exists(x => x.Address == Address));
        }

        public override void Dispose()
        {
            // The master is closed first, then the slave, and socat last, after both ports are
            // released.
            Master.Dispose();
            Slave.Dispose();
            base.Dispose();
        }
    }
}
