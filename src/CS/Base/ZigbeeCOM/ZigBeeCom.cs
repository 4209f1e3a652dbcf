using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace CS.Base.ZigbeeCOM
{
    /// <summary>
    /// The ZigBee link to real robots over a serial port. Several robots may share one port (keyed
    /// by ComPara.PortName); each registers its two-character ID and a callback. Frames both ways
    /// are "&lt;!" + ID + payload + "!&gt;", one byte per character. A background thread per open
    /// port reads the bytes, cuts them into frames and hands each payload (payload[0] is 'p' or
    /// 's') to the callback registered for the frame's ID.
    /// </summary>
    public static class ZigBeeCom
    {
        /// <summary>
        /// Receives the payload of one frame: the characters between the ID and "!&gt;".
        /// </summary>
        public delegate void ParsePacket(char[] packet);

        /// <summary>
        /// The wait of one read or write in milliseconds. The reader checks after each read
        /// whether its port is being closed.
        /// </summary>
        private const int DefaultTimeout = 100;

        /// <summary>
        /// One open port, its reader thread and the robots registered on it by ID.
        /// </summary>
        private class OpenPort
        {
            public SerialPort Port;
            public Thread Reader;
            public volatile bool Stopping;
            public Dictionary<string, ParsePacket> Robots = new Dictionary<string, ParsePacket>();
        }

        // Open ports by port name; also the lock for everything in them.
        private static readonly Dictionary<string, OpenPort> _ports = new Dictionary<string, OpenPort>();

        /// <summary>
        /// Opens the port if it is not open yet and registers the robot on it; the frames use the
        /// first two characters of id. Its callers pass null for onError and 0 for timeout: a read
        /// or write waits DefaultTimeout, and a write that fails is dropped. Returns true when the
        /// port is open and the robot is registered, false when the port can't be opened.
        /// </summary>
        public static bool Open(ComPara para, string id, ParsePacket callback, Action<string> onError, int timeout)
        {
            lock (_ports)
            {
                OpenPort p;
                if (!_ports.TryGetValue(para.PortName, out p))
                {
                    p = new OpenPort();
                    try
                    {
                        p.Port = new SerialPort(para.PortName, para.BaudRate);
                        p.Port.ReadTimeout = DefaultTimeout;
                        p.Port.WriteTimeout = DefaultTimeout;
                        p.Port.Open();
                    }
                    catch
                    {
                        return false;
                    }
                    p.Reader = new Thread(new ParameterizedThreadStart(ReadLoop));
                    p.Reader.IsBackground = true;
                    p.Reader.Name = "ZigBee " + para.PortName;
                    _ports.Add(para.PortName, p);
                    p.Reader.Start(p);
                }

                p.Robots[id.Substring(0, 2)] = callback;
            }
            return true;
        }

        /// <summary>
        /// Writes the frame as it is, one byte per character. Nothing is sent when the port is not
        /// open.
        /// </summary>
        public static void Send(ComPara para, char[] frame)
        {
            lock (_ports)
            {
                OpenPort p;
                if (!_ports.TryGetValue(para.PortName, out p))
                    return;

                byte[] bytes = new byte[frame.Length];
                for (int i = 0; i < frame.Length; i++)
                    bytes[i] = (byte)frame[i];
                try
                {
                    p.Port.Write(bytes, 0, bytes.Length);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Unregisters the robot and closes the port when no robot is left on it. Returns the
        /// number of robots still on the port (0 when the port is now closed), or -1 when the robot
        /// was not registered on an open port.
        /// </summary>
        public static int Close(ComPara para, string id)
        {
            OpenPort p;
            lock (_ports)
            {
                if (!_ports.TryGetValue(para.PortName, out p) || !p.Robots.Remove(id.Substring(0, 2)))
                    return -1;
                if (p.Robots.Count > 0)
                    return p.Robots.Count;
                _ports.Remove(para.PortName);
                p.Stopping = true;
            }

            // Let the reader leave its read before the port goes, unless a callback closes it from
            // the reader itself; a callback that blocks (a message box) is not waited for long.
            if (p.Reader != Thread.CurrentThread)
                p.Reader.Join(p.Port.ReadTimeout + 1000);
            p.Port.Close();
            return 0;
        }

        /// <summary>
        /// The reader thread of one port: reads until the port is closed or fails, and passes the
        /// complete frames on.
        /// </summary>
        private static void ReadLoop(object state)
        {
            OpenPort p = (OpenPort)state;
            byte[] buffer = new byte[256];
            StringBuilder pending = new StringBuilder();
            while (!p.Stopping)
            {
                int n;
                try
                {
                    n = p.Port.Read(buffer, 0, buffer.Length);
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch
                {
                    return;
                }

                for (int i = 0; i < n; i++)
                    pending.Append((char)buffer[i]);
                CutFrames(p, pending);
            }
        }

        /// <summary>
        /// Takes the complete frames off the front of pending and hands each payload to the robot
        /// with the frame's ID. Bytes outside frames are dropped; a frame that starts again before
        /// it ends is dropped up to the new start; an incomplete frame stays for the next read.
        /// </summary>
        private static void CutFrames(OpenPort p, StringBuilder pending)
        {
            string s = pending.ToString();
            int pos = 0;
            while (true)
            {
                int start = s.IndexOf("<!", pos, StringComparison.Ordinal);
                if (start < 0)
                {
                    // Keep a last '<' that may begin the next frame.
                    pos = s.EndsWith("<", StringComparison.Ordinal) ? s.Length - 1 : s.Length;
                    break;
                }
                if (start + 4 > s.Length)
                {
                    pos = start;
                    break;
                }

                int end = s.IndexOf("!>", start + 4, StringComparison.Ordinal);
                int next = s.IndexOf("<!", start + 2, StringComparison.Ordinal);
                if (next >= 0 && (end < 0 || next < end))
                {
                    pos = next;
                    continue;
                }
                if (end < 0)
                {
                    pos = start;
                    break;
                }

                pos = end + 2;
                if (end > start + 4)
                    Deliver(p, s.Substring(start + 2, 2), s.Substring(start + 4, end - start - 4).ToCharArray());
            }
            pending.Remove(0, pos);
        }

        private static void Deliver(OpenPort p, string id, char[] payload)
        {
            ParsePacket parse;
            lock (_ports)
            {
                if (!p.Robots.TryGetValue(id, out parse))
                    return;
            }

            // An exception in a robot's callback must not end the reader of the port.
            try
            {
                parse(payload);
            }
            catch
            {
            }
        }
    }
}
