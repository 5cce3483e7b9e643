/*
 * Declares the IEC interface of a function block that sends a datagram from a caller buffer
 * through a socket to a remote address and port. It has no output for bytes sent, only status.
 */
using Eclr;
using System;
using System.Iec61131Lib;

namespace com.ixbeza.MotionWorksIEC
{
    [FUNCTION_BLOCK]
    [Native]
    class Y_SendDatagram : DcgNonGeneric
    {
        [VAR_IN_OUT("ANY")]
        public Any Buffer;
        [VAR_INPUT("BOOL")]
        public bool Execute;
        /// <summary>
        /// For datagrams this is a socket from Y_CreateSocket with SocketType SOCK_DGRAM, which
        /// Y_SocketTypes defines as 1.
        /// </summary>
        [VAR_INPUT("DINT")]
        public System.Int32 Socket;
        [VAR_INPUT("UDINT")]
        public System.UInt32 Length;
        [VAR_INPUT("UINT")]
        public System.UInt16 RemotePort;
        [VAR_INPUT("STRING")]
        public IecString80 RemoteIPAddress;
        [VAR_OUTPUT("BOOL")]
        public bool Done;
        [VAR_OUTPUT("BOOL")]
        public bool Busy;
        [VAR_OUTPUT("BOOL")]
        public bool Error;
        [VAR_OUTPUT("UINT")]
        public System.UInt16 ErrorID;

        ~Y_SendDatagram()
        {
        }

        [Managed]
        public void __Init()
        {
        }

        public void __Process()
        {
            DeviceComm.Cycle(Execute, ref Done, ref Busy, ref Error, ref ErrorID, () =>
            {
                DeviceComm.SocketOf(Socket).SendTo(DeviceComm.From(Buffer, Length), DeviceComm.Remote(RemoteIPAddress, RemotePort));
                return true;
            });
        }

        public override void Change(Object o)
        {
        }

        public override void Epilog(Object o)
        {
        }

        public override bool Prolog(Object o)
        {
            return true;
        }
    }
}
