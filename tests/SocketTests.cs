/*
 * Tests the TCP blocks on loopback: connecting and accepting, text in both directions, the
 * Execute/Busy/Done cycle, reads and writes bounded by the buffer, option round trips, and the
 * ErrorID each failure gives. Each test uses its own port.
 */
using System.Net.Sockets;
using Xunit;
using static com.ixbeza.MotionWorksIEC.Blocks;
using static com.ixbeza.MotionWorksIEC.Y_DeviceOptions;

namespace com.ixbeza.MotionWorksIEC
{
    public class SocketTests
    {
        /// <summary>
        /// Opens a loopback listener, connects a new TCP socket to it, and accepts the connection.
        /// It returns the client handle and the accepted data handle; the listener stays open.
        /// </summary>
        static (int client, int server) Connect(ushort port)
        {
            int listener = Run(new Y_CreateListeningSocket { LocalPort = port, LocalIPAddress = "127.0.0.1" }).ListenSocket;
            int client = Run(new Y_CreateSocket { SocketType = 0 }).Socket;
            Assert.True(Run(new Y_ConnectSocket { Socket = client, RemotePort = port, RemoteIPAddress = "127.0.0.1" }).Done);
            dynamic accept = Run(new Y_AcceptConnection { ListenSocket = listener });
            Assert.Equal("127.0.0.1", accept.RemoteIPAddress.ToString());
            return (client, accept.DataSocket);
        }

        [Fact]
        public void ConnectedSocketsCarryTextBothWaysUntilClosed()
        {
            var (client, server) = Connect(5101);
            Assert.Equal(4u, Write(client, "ping").BytesWritten);
            Assert.Equal("ping", Read(server));
            Write(server, "pong");
            Assert.Equal("pong", Read(client));
            Assert.True(Run(new Y_CloseDevice { Handle = server }).Done);
            // The server handle is now out of the table, so reading from it gives ERR_NOT_OPEN.
            Assert.Equal(DeviceComm.ERR_NOT_OPEN, Run(new Y_ReadDevice { Handle = server, Buffer = Buffer("."), Length = 1 }).ErrorID);
        }

        [Fact]
        public void ExecuteRunsOnceAndBusyUntilDataWithinBuffer()
        {
            var (client, server) = Connect(5102);
            // With only one cycle and nothing sent yet, the read is left Busy.
            Y_ReadDevice read = Run(new Y_ReadDevice { Handle = server, Buffer = Buffer(".........."), Length = 10 }, 1);
            Assert.True(read.Busy);
            // The extra __Process on the finished write does nothing, because Done holds while
            // Execute stays TRUE.
            Write(client, "once").__Process();
            Run(read);
            Assert.Equal("once", Text(read, read.BytesRead));
            read.Execute = false;
            read.__Process();
            // Execute FALSE clears all of the outputs.
            Assert.False(read.Done || read.Busy || read.Error);
            // The earlier data was consumed, so nothing is left to read.
            Assert.Null(Read(server, 20));
            // Length 100 on a 3-byte buffer sends only 3 bytes, the limit Room sets.
            Assert.Equal(3u, Run(new Y_WriteDevice { Handle = client, Buffer = Buffer("abc"), Length = 100 }).BytesWritten);
            dynamic bound = Run(new Y_ReadDevice { Handle = server, Buffer = Buffer(".."), Length = 100 });
            // A 2-byte buffer takes 2 of the 3 bytes, even though Length is 100.
            Assert.Equal("ab", Text(bound, bound.BytesRead));
        }

        [Fact]
        public void OptionsReachTheSocket()
        {
            int socket = Run(new Y_CreateSocket { SocketType = 0 }).Socket;
            foreach (var (option, value) in new[] { (SOCKOPT_TCP_NODELAY, 1), (SOCKOPT_TCP_LINGER, 5),
                (SOCKOPT_TCP_KEEPALIVE, 1), (SOCKOPT_SOCK_SENDBUF, 16384), (SOCKOPT_SOCK_RCVBUF, 32768) })
            {
                Option(socket, option, value);
                // The system may report a larger buffer size than was set, such as double, so up
                // to twice the value is accepted.
                Assert.InRange(Option(socket, option), value, 2 * value);
            }
        }

        [Fact]
        public void FailuresGiveTheirErrorID()
        {
            int socket = Run(new Y_CreateSocket { SocketType = 0 }).Socket;
            // Nothing listens on port 5109, so the ErrorID is the ConnectionRefused number.
            Assert.Equal((ushort)SocketError.ConnectionRefused, Run(new Y_ConnectSocket { Socket = socket, RemotePort = 5109, RemoteIPAddress = "127.0.0.1" }).ErrorID);
            // A host name is not a numeric literal, so it gives ERR_BAD_CODE.
            Assert.Equal(DeviceComm.ERR_BAD_CODE, Run(new Y_ConnectSocket { Socket = socket, RemotePort = 1, RemoteIPAddress = "no.where" }).ErrorID);
            Assert.Equal(DeviceComm.ERR_BAD_CODE, Run(new Y_CreateSocket { SocketType = 7 }).ErrorID);
            Run(new Y_CreateListeningSocket { LocalPort = 5104 });
            // A second listener on the same port gives the AddressAlreadyInUse number.
            Assert.Equal((ushort)SocketError.AddressAlreadyInUse, Run(new Y_CreateListeningSocket { LocalPort = 5104 }).ErrorID);
        }
    }
}
