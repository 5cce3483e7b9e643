/*
 * Tests the serial blocks over a pseudo-terminal pair made by socat in a fresh temporary folder
 * for each test. The constructor opens both ends as handles one and two, and Dispose closes them,
 * stops socat and deletes the folder. The tests check text in both directions, option round trips,
 * the line switches and error codes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;
using static com.ixbeza.MotionWorksIEC.Blocks;
using static com.ixbeza.MotionWorksIEC.Y_DeviceOptions;

namespace com.ixbeza.MotionWorksIEC
{
    /// <summary>Ports 1 and 2 are the ends of a socat pseudo-terminal pair, through DEVICECOMM_SERIAL.</summary>
    public sealed class SerialTests : IDisposable
    {
        readonly string folder = Directory.CreateTempSubdirectory().FullName;
        readonly Process socat;
        readonly int one, two;

        public SerialTests()
        {
            socat = Process.Start("socat", $"pty,raw,echo=0,link={folder}/tty1 pty,raw,echo=0,link={folder}/tty2");
            // Waits up to about 2 s for socat to create the links before the ports are opened.
            for (int wait = 0; wait < 100 && !File.Exists($"{folder}/tty2"); wait++)
                Thread.Sleep(20);
            Environment.SetEnvironmentVariable("DEVICECOMM_SERIAL", folder + "/tty{0}");
            one = Run(new Y_OpenSerialPort { Port = 1 }).Handle;
            two = Run(new Y_OpenSerialPort { Port = 2 }).Handle;
        }

        public void Dispose()
        {
            // A handle the test has already closed just sets Error here; Run does not throw.
            Run(new Y_CloseDevice { Handle = one });
            Run(new Y_CloseDevice { Handle = two });
            socat.Kill();
            socat.WaitForExit();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void PortsCarryTextBothWaysAndClose()
        {
            Assert.Equal(5u, Write(one, "hello").BytesWritten);
            Assert.Equal("hello", Read(two));
            Write(two, "back");
            Assert.Equal("back", Read(one));
            Assert.True(Run(new Y_CloseDevice { Handle = one }).Done);
            // Writing to a closed handle gives Error.
            Assert.True(Run(new Y_WriteDevice { Handle = one, Buffer = Buffer("x"), Length = 1 }).Error);
        }

        [Fact]
        public void OptionsReachThePort()
        {
            foreach (var (option, value) in new[] { (SERIALOPT_SENDBUF, 8192), (SERIALOPT_RCVBUF, 8192), (SERIALOPT_BAUD, 19200),
                (SERIALOPT_DATABITS, 8), (SERIALOPT_STOPBITS, 2), (SERIALOPT_PARITY, 1), (SERIALOPT_FLOWCONTROL, 1) })
            {
                // Each option is set and then read back, and both must give the value that was
                // set.
                Assert.Equal(value, Option(one, option, value));
                Assert.Equal(value, Option(one, option));
            }
        }

        [Fact]
        public void LineSwitchesChangeWhatIsReadAndWritten()
        {
            Option(two, SERIALOPT_LINEMODE, 1);
            Write(one, "par");
            // In line mode "par" has no LF, so the read is still Busy after 20 cycles.
            Assert.Null(Read(two, 20));
            Write(one, "t\nrest");
            Assert.Equal("part\n", Read(two));
            Option(two, SERIALOPT_LINEMODE, 0);
            // With line mode off, the pending "rest" is handed out.
            Assert.Equal("rest", Read(two));

            Option(two, SERIALOPT_CRMODE, 1);
            Write(two, "a\nb");
            // Port two expands LF to CR LF on sending; port one has no CR mode and reads the bytes
            // unchanged.
            Assert.Equal("a\r\nb", Read(one));
            Write(one, "x\ry");
            Assert.Equal("x\ny", Read(two));

            Option(two, SERIALOPT_7_BIT, 1);
            Write(one, "\xc1");
            // 0xC1 with its high bit cleared is 0x41, 'A'.
            Assert.Equal("A", Read(two));

            Option(two, SERIALOPT_LOCALECHO, 1);
            Write(one, "echo");
            Assert.Equal("echo", Read(two));
            // Port two echoed what it read back to port one.
            Assert.Equal("echo", Read(one));
        }

        [Fact]
        public void OpenOrOptionFailuresGiveTheirErrorID()
        {
            // No link exists for port 9, so opening it fails with ERR_SERIAL.
            Assert.Equal(DeviceComm.ERR_SERIAL, Run(new Y_OpenSerialPort { Port = 9 }).ErrorID);
            // A TCP option on a serial handle, the invalid option, and parity 5, which
            // Y_SerialParity does not define, each give ERR_BAD_CODE.
            Assert.Equal(-DeviceComm.ERR_BAD_CODE, Option(one, SOCKOPT_TCP_NODELAY, 1));
            Assert.Equal(-DeviceComm.ERR_BAD_CODE, Option(one, DEVICEOPT_INVALID));
            Assert.Equal(-DeviceComm.ERR_BAD_CODE, Option(one, SERIALOPT_PARITY, 5));
        }
    }
}
