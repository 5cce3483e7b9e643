/*
 * What the blocks share: the handle table, the Execute / Busy / Done / Error cycle, the caller's
 * Buffer or Value, and the device options.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Ports;
using System.Iec61131Lib;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using static com.ixbeza.MotionWorksIEC.Y_DeviceOptions;

namespace com.ixbeza.MotionWorksIEC
{
    /// <summary>
    /// Keeps every open socket and serial line in one process-wide table keyed by integer handle.
    /// It also gives the blocks the helpers they call inside Cycle: binding, reading and writing
    /// the caller's variable, and options.
    /// </summary>
    internal static class DeviceComm
    {
        /// <summary>The fixed ErrorID codes; a failing socket call gives its SocketError number.</summary>
        internal const ushort ERR_NOT_OPEN = 1, ERR_BAD_CODE = 2, ERR_SERIAL = 3;

        /// <summary>
        /// Shared by all blocks for the life of the process.
        /// </summary>
        static readonly ConcurrentDictionary<int, IDisposable> handles = new ConcurrentDictionary<int, IDisposable>();
        static int lastHandle;

        internal static int Add(IDisposable device)
        {
            // Handles start at 1 and only increase, so 0 is never issued and a closed handle is
            // not handed out again.
            int handle = Interlocked.Increment(ref lastHandle);
            handles[handle] = device;
            return handle;
        }

        internal static Socket SocketOf(int handle)
        {
            // An unknown handle throws KeyNotFoundException and a serial handle throws
            // InvalidCastException; Cycle maps both to ERR_NOT_OPEN.
            return (Socket)handles[handle];
        }

        internal static void Close(int handle)
        {
            // The handle is removed before Dispose, so closing the same handle twice throws
            // KeyNotFoundException the second time, which gives ERR_NOT_OPEN.
            if (!handles.TryRemove(handle, out IDisposable device))
                throw new KeyNotFoundException();
            device.Dispose();
        }

        /// <summary>
        /// One call of a block: outputs reset while Execute is FALSE, else the step runs, false being
        /// Busy until the next call, true Done and a throw Error; these hold until Execute falls.
        /// </summary>
        internal static void Cycle(bool execute, ref bool done, ref bool busy, ref bool error, ref ushort errorId, Func<bool> step)
        {
            if (!execute)
            {
                done = busy = error = false;
                errorId = 0;
                return;
            }
            // Once Done or Error is set, later calls do nothing until Execute goes FALSE, so
            // holding Execute TRUE runs the operation only once.
            if (done || error)
                return;
            try
            {
                // A step that returns false keeps the block Busy and is called again on the next
                // cycle.
                done = step();
                busy = !done;
            }
            catch (Exception e)
            {
                busy = false;
                error = true;
                // A SocketException gives its SocketErrorCode number, for example
                // ConnectionRefused. A closed handle, or a handle of the wrong kind, gives
                // ERR_NOT_OPEN. ArgumentException and its subclasses, and FormatException (such as
                // IPAddress.Parse of ""), give ERR_BAD_CODE. Anything else, such as an IOException
                // from a serial port, gives ERR_SERIAL.
                errorId = e is SocketException s ? (ushort)s.SocketErrorCode
                    : e is KeyNotFoundException || e is InvalidCastException ? ERR_NOT_OPEN
                    : e is ArgumentException || e is FormatException ? ERR_BAD_CODE : ERR_SERIAL;
            }
        }

        internal static Socket Bind(Y_SocketTypes type, ushort port, IecString80 address)
        {
            // Only IPv4 TCP or UDP sockets are made; any other type value throws
            // ArgumentException, which gives ERR_BAD_CODE.
            Socket socket = type == Y_SocketTypes.SOCK_STREAM ? new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)
                : type == Y_SocketTypes.SOCK_DGRAM ? new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp)
                : throw new ArgumentException("SocketType");
            // An empty address binds to all interfaces. Any other address must be a numeric IPv4
            // literal, because IPAddress.Parse does not resolve host names.
            socket.Bind(new IPEndPoint(address.ToString() == "" ? IPAddress.Any : IPAddress.Parse(address.ToString()), port));
            return socket;
        }

        internal static IPEndPoint Remote(IecString80 address, ushort port)
        {
            // The address must be a numeric literal. A host name such as "no.where", or an empty
            // string, throws FormatException, which gives ERR_BAD_CODE.
            return new IPEndPoint(IPAddress.Parse(address.ToString()), port);
        }

        /// <summary>How many bytes a read may put into the caller's variable.</summary>
        internal static int Room(Any buffer, uint length)
        {
            // The smaller of the requested length and the variable's size; for example, length 100
            // with a 2-byte buffer gives 2.
            return (int)Math.Min(length, (uint)buffer.Size);
        }

        /// <summary>At most length bytes of the caller's variable, never past its end.</summary>
        internal static byte[] From(Any buffer, uint length)
        {
            byte[] bytes = new byte[Room(buffer, length)];
            Marshal.Copy(buffer.pValue, bytes, 0, bytes.Length);
            return bytes;
        }

        internal static uint To(Any buffer, byte[] bytes, int count)
        {
            // count must not exceed buffer.Size; the callers pass a value taken from Room.
            Marshal.Copy(bytes, 0, buffer.pValue, count);
            return (uint)count;
        }

        internal static uint Write(int handle, byte[] bytes)
        {
            // A serial line does its own line translation; any other handle must be a socket. The
            // return value counts the caller's bytes.
            if (handles[handle] is SerialLine line)
                return line.Send(bytes);
            return (uint)SocketOf(handle).Send(bytes);
        }

        /// <summary>At most room bytes of what has arrived on a handle; null while nothing has.</summary>
        internal static byte[] Read(int handle, int room)
        {
            if (handles[handle] is SerialLine line)
                return line.Take(room);
            Socket socket = SocketOf(handle);
            // A poll with zero timeout checks without waiting. Returning null keeps the block
            // Busy. A readable socket whose peer has closed makes Receive return 0, so the result
            // is an empty array rather than null.
            if (!socket.Poll(0, SelectMode.SelectRead))
                return null;
            byte[] bytes = new byte[room];
            // Only the bytes actually received are returned, for example 4 of a 10-byte room.
            return bytes[..socket.Receive(bytes)];
        }

        /// <summary>The caller's BOOL or integer variable, read and written in its own size.</summary>
        internal static long ReadValue(Any value)
        {
            // At most 8 bytes are copied and the rest are padded with zeros. On a little-endian
            // machine, a 2-byte INT holding 5 therefore reads as 5.
            byte[] bytes = From(value, 8);
            Array.Resize(ref bytes, 8);
            return BitConverter.ToInt64(bytes);
        }

        internal static void WriteValue(Any value, long v)
        {
            // Only the variable's own size is written, so a 1-byte BOOL gets just the low byte.
            To(value, BitConverter.GetBytes(v), Room(value, 8));
        }

        /// <summary>
        /// Sets an option of a handle when set has a value, and returns the option's value. An
        /// option of the other kind of handle, or code 0, is a bad code.
        /// </summary>
        internal static long Option(int handle, short code, long? set)
        {
            // An unknown handle throws here. Because of the when guards, an option meant for the
            // other kind of handle falls through to default.
            IDisposable device = handles[handle];
            Socket socket = device as Socket;
            SerialLine line = device as SerialLine;
            switch ((Y_DeviceOptions)code)
            {
                case SOCKOPT_TCP_NODELAY when socket != null:
                    if (set != null) socket.NoDelay = set != 0;
                    return socket.NoDelay ? 1 : 0;
                case SOCKOPT_TCP_LINGER when socket != null:
                    // Any nonzero value both turns lingering on and sets the linger time in
                    // seconds; 0 turns it off.
                    if (set != null) socket.LingerState = new LingerOption(set != 0, (int)set);
                    return socket.LingerState.Enabled ? socket.LingerState.LingerTime : 0;
                case SOCKOPT_TCP_KEEPALIVE when socket != null:
                    if (set != null) socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, set != 0);
                    return (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive) != 0 ? 1 : 0;
                case SOCKOPT_SOCK_SENDBUF when socket != null:
                    if (set != null) socket.SendBufferSize = (int)set;
                    return socket.SendBufferSize;
                case SOCKOPT_SOCK_RCVBUF when socket != null:
                    if (set != null) socket.ReceiveBufferSize = (int)set;
                    return socket.ReceiveBufferSize;
                case SERIALOPT_BAUD when line != null:
                    if (set != null) line.BaudRate = (int)set;
                    return line.BaudRate;
                case SERIALOPT_DATABITS when line != null:
                    if (set != null) line.DataBits = (int)set;
                    return line.DataBits;
                case SERIALOPT_STOPBITS when line != null:
                    if (set != null) line.StopBits = (StopBits)set;
                    return (long)line.StopBits;
                case SERIALOPT_PARITY when line != null:
                    // The value must be defined in Y_SerialParity, or ArgumentException gives
                    // ERR_BAD_CODE. An accepted number is used directly as the Parity value.
                    if (set != null) line.Parity = (Parity)Code<Y_SerialParity>(set.Value);
                    return (long)line.Parity;
                case SERIALOPT_FLOWCONTROL when line != null:
                    if (set != null) line.Handshake = (Handshake)Code<Y_SerialFlowControl>(set.Value);
                    return (long)line.Handshake;
                case SERIALOPT_SENDBUF when line != null: // the port takes the sizes only while closed
                    // Closing and reopening keeps the same handle, so the caller does not have to
                    // open the port again.
                    if (set != null) { line.Close(); line.WriteBufferSize = (int)set; line.Open(); }
                    return line.WriteBufferSize;
                case SERIALOPT_RCVBUF when line != null:
                    if (set != null) { line.Close(); line.ReadBufferSize = (int)set; line.Open(); }
                    return line.ReadBufferSize;
#pragma warning disable CS0197 // .NET has no remoting, so a field of a port is a plain field
                case SERIALOPT_LINEMODE when line != null:
                    // The line switches are plain fields that Send and Take read, so a change
                    // applies from their next call.
                    return Switch(ref line.LineMode, set);
                case SERIALOPT_LOCALECHO when line != null:
                    return Switch(ref line.LocalEcho, set);
                case SERIALOPT_CRMODE when line != null:
                    return Switch(ref line.CrMode, set);
                case SERIALOPT_7_BIT when line != null:
                    return Switch(ref line.SevenBit, set);
#pragma warning restore CS0197
                // This covers code 0, any code not listed, and an option of the other kind of
                // handle.
                default:
                    throw new ArgumentException("Option");
            }
        }

        static int Code<T>(long value) where T : struct, Enum
        {
            if (!Enum.IsDefined(typeof(T), (int)value))
                throw new ArgumentException(typeof(T).Name);
            return (int)value;
        }

        static long Switch(ref bool flag, long? set)
        {
            // Any nonzero value turns the switch on, and the switch is reported as 1 or 0.
            if (set != null) flag = set != 0;
            return flag ? 1 : 0;
        }
    }

    /// <summary>A serial port with the line switches that the device options set.</summary>
    internal class SerialLine : SerialPort
    {
        internal bool LineMode, LocalEcho, CrMode, SevenBit;
        /// <summary>
        /// Bytes already read from the port but not yet handed out, such as a partial line, are
        /// kept here between calls.
        /// </summary>
        readonly List<byte> pending = new List<byte>();

        internal uint Send(byte[] bytes)
        {
            // In CR mode each LF is sent as CR LF. The Latin-1 round trip maps every byte to one
            // character and back unchanged. "a\nb" sends 4 bytes but reports 3.
            byte[] sent = CrMode ? Encoding.Latin1.GetBytes(Encoding.Latin1.GetString(bytes).Replace("\n", "\r\n")) : bytes;
            Write(sent, 0, sent.Length);
            return (uint)bytes.Length;
        }

        /// <summary>At most room bytes that have arrived, through the line switches; else null.</summary>
        internal byte[] Take(int room)
        {
            // Takes only what has already arrived; Read is skipped when BytesToRead is 0.
            byte[] got = new byte[BytesToRead];
            int count = got.Length == 0 ? 0 : Read(got, 0, got.Length);
            for (int i = 0; i < count; i++)
            {
                // The high bit is cleared before the CR test, so 0xC1 becomes 'A' and 0x8D becomes
                // LF when both switches are on.
                if (SevenBit) got[i] &= 0x7F;
                if (CrMode && got[i] == '\r') got[i] = (byte)'\n';
            }
            // The echo is sent after translation, so the sender sees the translated bytes.
            if (LocalEcho) Write(got, 0, count);
            pending.AddRange(got[..count]);
            int lineEnd = pending.IndexOf((byte)'\n') + 1;
            // Returns null when nothing is pending, or in line mode when no LF has arrived and
            // fewer than room bytes are pending; a full room is handed out even without an LF. For
            // example, in line mode with room 20, pending "par" gives null; after "t\nrest"
            // arrives, lineEnd is 5.
            if (pending.Count == 0 || LineMode && lineEnd == 0 && pending.Count < room)
                return null;
            // In line mode, output stops after the first LF, so "part\n" is returned and "rest"
            // stays pending; otherwise everything pending is returned, up to room.
            count = Math.Min(LineMode && lineEnd > 0 ? lineEnd : pending.Count, room);
            byte[] bytes = pending.GetRange(0, count).ToArray();
            pending.RemoveRange(0, count);
            return bytes;
        }
    }
}
