/*
 * Checks UDP through the blocks. A datagram arrives with its sender's port and address, a peek
 * leaves it queued, a short receive keeps only the first bytes, and an empty remote address gives
 * a bad code.
 */
using Xunit;
using static com.ixbeza.MotionWorksIEC.Blocks;

namespace com.ixbeza.MotionWorksIEC
{
    public class DatagramTests
    {
        [Fact]
        public void DatagramsArriveWithTheirSenderAndPeekKeepsThem()
        {
            int a = Run(new Y_CreateSocket { SocketType = 1, LocalPort = 6101, LocalIPAddress = "127.0.0.1" }).Socket;
            int b = Run(new Y_CreateSocket { SocketType = 1, LocalPort = 6102 }).Socket;
            // Length 5 sends only "first" from the 6-byte buffer.
            Assert.True(Run(new Y_SendDatagram { Socket = a, Buffer = Buffer("first!"), Length = 5, RemotePort = 6102, RemoteIPAddress = "127.0.0.1" }).Done);
            dynamic peek = Run(new Y_ReceiveDatagram { Socket = b, Buffer = Buffer(".........."), MaxLength = 10, Peek = true });
            Assert.Equal(("first", (ushort)6101, "127.0.0.1"), (Text(peek, peek.BytesRead), (ushort)peek.RemotePort, peek.RemoteIPAddress.ToString()));
            // After the peek, the same datagram is taken with room for only 3 bytes.
            dynamic take = Run(new Y_ReceiveDatagram { Socket = b, Buffer = Buffer(".........."), MaxLength = 3 });
            Assert.Equal("fir", Text(take, take.BytesRead));
            // The queue is now empty, so the receive is still Busy after 20 cycles.
            Assert.True(Run(new Y_ReceiveDatagram { Socket = b, Buffer = Buffer(".."), MaxLength = 10 }, 20).Busy);
            // An empty remote address fails IPAddress.Parse with FormatException, which gives
            // ERR_BAD_CODE.
            Assert.Equal(DeviceComm.ERR_BAD_CODE, Run(new Y_SendDatagram { Socket = a, Buffer = Buffer("x"), Length = 1, RemotePort = 6102, RemoteIPAddress = "" }).ErrorID);
        }
    }
}
