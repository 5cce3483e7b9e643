/*
 * Defines the integer codes used with the socket and serial blocks: socket types, serial parity
 * and flow control, and the option numbers passed as the Option input.
 */
namespace com.ixbeza.MotionWorksIEC
{
using Eclr;
using System.Iec61131Lib;


internal enum Y_SocketTypes : int
{
	SOCK_STREAM = 0,
	SOCK_DGRAM
};

internal enum Y_SerialParity : int
{
	PARITY_NONE = 0,
	PARITY_ODD,
	PARITY_EVEN, 
};

internal enum Y_SerialFlowControl : int
{
	FLOWCONTROL_NONE = 0,
	FLOWCONTROL_XON_XOFF,
	FLOWCONTROL_HARDWARE,
};


internal enum Y_DeviceOptions : int
{
  /// <summary>
  /// Zero is reserved as invalid, so option numbering starts at 1 with SOCKOPT_TCP_NODELAY.
  /// </summary>
  DEVICEOPT_INVALID=0,
	SOCKOPT_TCP_NODELAY,
	SOCKOPT_TCP_LINGER,
	SOCKOPT_TCP_KEEPALIVE,
	SOCKOPT_SOCK_SENDBUF,
	SOCKOPT_SOCK_RCVBUF,
	SERIALOPT_BAUD,
	SERIALOPT_DATABITS,
	SERIALOPT_STOPBITS,
	SERIALOPT_PARITY,
	SERIALOPT_LINEMODE,
	SERIALOPT_LOCALECHO,
	SERIALOPT_CRMODE,
	SERIALOPT_FLOWCONTROL,
	SERIALOPT_7_BIT,
	SERIALOPT_SENDBUF,
	SERIALOPT_RCVBUF,
};

}
