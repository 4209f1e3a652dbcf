using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using CS.Base.RobotDesign;
using CS.Base.ZigbeeCOM;
using Microsoft.Robotics.Simulation.Engine;
using Xunit;

namespace CS.Rescue.Lib.Tests
{
    /// <summary>
    /// A real robot (WheelBot_Real) on a socat pty pair: side a is its ZigBee port, side b is
    /// played by the test as the robot's radio.
    /// </summary>
    public class RealRobotTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "realrobot" + Guid.NewGuid().ToString("N"));
        readonly Process _socat;
        readonly SerialPort _device;

        string A { get { return Path.Combine(_dir, "a"); } }

        public RealRobotTests()
        {
            Directory.CreateDirectory(_dir);
            string b = Path.Combine(_dir, "b");
            // socat gets pipes of its own, so it never holds the runner's output open.
            _socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + A + " pty,raw,echo=0,link=" + b)
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            try
            {
                for (int i = 0; i < 50 && !(File.Exists(A) && File.Exists(b)); i++)
                    Thread.Sleep(100);
                _device = new SerialPort(b);
                _device.Open();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public void Dispose()
        {
            _device?.Close();
            _socat.Kill();
            _socat.WaitForExit();
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// The example design rewired for the real robot: its four wheel-like parts become motors
        /// on J connectors in slots 2 (two pins, halved), 0, 3 (halved) and 1, its front ultrasonic
        /// COM_US0 and its clock COM_BOT_TIME.
        /// </summary>
        static RE_Interface Design()
        {
            RE_Interface d = Scene.Design();
            Wire(d, COMPONENT_ENUM.LEFT_WHEEL, COMPONENT_ENUM.COM_WHEEL0, PIN_ENUM.PIN_J3P1, PIN_ENUM.PIN_J3P2);
            Wire(d, COMPONENT_ENUM.RIGHT_WHEEL, COMPONENT_ENUM.COM_WHEEL1, PIN_ENUM.PIN_J1P1, PIN_ENUM.NONE);
            Wire(d, COMPONENT_ENUM.CASTER_WHEEL, COMPONENT_ENUM.COM_WHEEL2, PIN_ENUM.PIN_J4P1, PIN_ENUM.PIN_J4P2);
            Wire(d, COMPONENT_ENUM.LED_LIGHT, COMPONENT_ENUM.COM_WHEEL3, PIN_ENUM.PIN_J1P2, PIN_ENUM.NONE);
            Wire(d, COMPONENT_ENUM.ULTRA_SONIC_SENSOR, COMPONENT_ENUM.COM_US0, PIN_ENUM.NONE, PIN_ENUM.NONE);
            Wire(d, COMPONENT_ENUM.CLOCK_SENSOR, COMPONENT_ENUM.COM_BOT_TIME, PIN_ENUM.NONE, PIN_ENUM.NONE);
            return d;
        }

        static void Wire(RE_Interface d, COMPONENT_ENUM from, COMPONENT_ENUM to, PIN_ENUM pin1, PIN_ENUM pin2)
        {
            RE_Component c = d.Components.Find(x => x.Component == from);
            c.Component = to;
            c.Pin1 = pin1;
            c.Pin2 = pin2;
        }

        WheelBot_Real Robot(string id, RE_Interface design)
        {
            WheelBot_Real r = new WheelBot_Real("Bot", new ComPara { PortName = A }, id, design);
            Assert.True(r.Connect());
            return r;
        }

        /// <summary>
        /// What the robot wrote to the radio, once the link has had time to carry it.
        /// </summary>
        string Heard()
        {
            Thread.Sleep(300);
            return _device.ReadExisting();
        }

        [DllImport("libc")]
        static extern int readlink(string path, byte[] buf, int size);

        static string Target(string link)
        {
            byte[] buf = new byte[256];
            int n = readlink(link, buf, buf.Length);
            return n < 0 ? null : Encoding.ASCII.GetString(buf, 0, n);
        }

        /// <summary>
        /// How many files this process has open on the pty the link points to.
        /// </summary>
        static int Opened(string link)
        {
            string pts = Target(link);
            return Directory.GetFileSystemEntries("/proc/self/fd").Count(fd => Target(fd) == pts);
        }

        [Fact]
        public void RealRobotPlaysAndHearsItsRadioOverThePty()
        {
            SimulationEngine.GlobalInstancePort.Clear();
            WheelBot_Real robot = new WheelBot_Real("Bot", new ComPara { PortName = A }, "R1", Design());
            SimulationEngine.GlobalInstancePort.Insert(robot);
            Assert.True(robot.bConnected);
            Assert.Equal(1, Opened(A));

            // The teammate info goes out in characters 9-10 (100 is "1T").
            robot.AI_TeammateInfo = 100;
            robot.Play();
            robot.SetSpeed(2, -3);
            Assert.Equal("<!R1P1101" + "1T!>" + "<!R1V2575!>", Heard());

            // New packet id 'a': mode 2, pause, own state 100, teleport 1, bot time 128; US0 100.
            _device.Write("<!R1pa2x21T1f20!><!R1s11T!>");
            Thread.Sleep(300);
            SimulationEngine.GlobalInstancePort.Step(0.05);
            int wait = 0;
            int[] data;
            Assert.Equal(2, robot.AI_Mode);
            Assert.Equal(PlayState.Pause, robot.GetPlayState(ref wait));
            Assert.Equal(100, robot.AI_MyState);
            Assert.Equal(1, robot.GetTeleport());
            Assert.True(robot.GetData(out data));
            Assert.Equal(new[] { 100, 128 }, data);
            Assert.True(robot.bCommunicating);

            robot.Close();
            Assert.False(robot.bConnected);
            Assert.Equal(0, Opened(A));
        }

        [Fact]
        public void CommandFramesAreByteExact()
        {
            WheelBot_Real r1 = Robot("R1", Design());
            // Connected before it is inserted, it is initialized all the same.
            SimulationEngine.GlobalInstancePort.Insert(r1);
            Assert.True(r1.HasBeenInitialized);
            // A motor-port pin (slot 14 - 13 = 1) makes the four-wheel frame a 'W' one.
            RE_Interface logo = Design();
            logo.Components.Find(c => c.Component == COMPONENT_ENUM.COM_WHEEL3).Pin1 = PIN_ENUM.PIN_PORT0_CH1;
            WheelBot_Real r2 = Robot("R2", logo);

            r1.SetSpeed(1, 2, 3, 4);
            r2.SetSpeed(1, 2, 3, 4);
            r1.SetLED(3, 1);
            r1.SendSensorsValueToReal(new[] { 100, 1, 64, 4095 }, new[] { 0, 65 }, 7, 200, 290, 359);
            r1.UpdateSensors();
            Assert.Equal("<!R1V7968!><!R2W7968!><!R1L31!>"
                + "<!R1Q1T0110oo00110738" + "4R5W!><!R1S!>", Heard());

            // Each new state takes the next packet id; a resend keeps it; 'z' wraps to '0'.
            r1.GameID = 1;
            r1.Start();
            r1.Play();
            r1.Pause();
            r1.Stop();
            Thread.Sleep(130);
            r1.ReSendCmd();
            r1.send_px_id = (byte)'z';
            r1.Stop();
            Assert.Equal("<!R1P1312" + "00!><!R1P2211" + "00!><!R1P3312" + "00!><!R1P4110" + "00!>"
                + "<!R1P4110" + "00!><!R1P0110" + "00!>", Heard());
            r1.Close();
            r2.Close();
        }

        [Fact]
        public void PacketsApplyOnlyNewIdsAndRightLengths()
        {
            WheelBot_Real r = new WheelBot_Real("Bot", new ComPara { PortName = A }, "R1", Design());
            int wait = 0;
            int[] data;
            r.MyParsePacket("pa2x21T1f20".ToCharArray());
            r.MyParsePacket("s11T".ToCharArray());
            // Same id: mode and state stay, own state, teleport and time follow.
            r.MyParsePacket("pa0x1102f30".ToCharArray());
            // New id but mode and state out of range.
            r.MyParsePacket("pb5x4102f30".ToCharArray());
            // Wrong length, wrong sensor count.
            r.MyParsePacket("s1AA0".ToCharArray());
            r.MyParsePacket("s0AA".ToCharArray());

            Assert.Equal(2, r.AI_Mode);
            Assert.Equal(PlayState.Pause, r.GetPlayState(ref wait));
            Assert.Equal(64, r.AI_MyState);
            Assert.Equal(2, r.GetTeleport());
            Assert.True(r.GetData(out data));
            Assert.Equal(new[] { 100, 192 }, data);
        }

        [Fact]
        public void SevenSilentResendsEndCommunicating()
        {
            WheelBot_Real r = Robot("R1", Design());
            r.MyParsePacket("pa2x21T1f20".ToCharArray());
            for (int i = 1; i <= 7; i++)
            {
                Thread.Sleep(130);
                r.ReSendCmd();
                Assert.Equal(i < 7, r.bCommunicating);
            }
            Assert.Equal(string.Concat(Enumerable.Repeat("<!R1P0202" + "00!>", 7)), Heard());
            r.Close();
        }
    }
}
