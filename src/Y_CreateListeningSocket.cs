/*
 * Declares the IEC interface of a function block that opens a listening socket on a local port and
 * address. Prolog always returns true.
 */
using Eclr;
using System;
using System.Iec61131Lib;

namespace com.ixbeza.MotionWorksIEC
{
    [FUNCTION_BLOCK]
    [Native]
    class Y_CreateListeningSocket : DcgNonGeneric
    {
        [VAR_INPUT("BOOL")]
        public bool Execute;
        [VAR_INPUT("UINT")]
        public System.UInt16 LocalPort;
        [VAR_INPUT("STRING")]
        public IecString80 LocalIPAddress;
        [VAR_OUTPUT("BOOL")]
        public bool Done;
        [VAR_OUTPUT("BOOL")]
        public bool Busy;
        [VAR_OUTPUT("BOOL")]
        public bool Error;
        [VAR_OUTPUT("UINT")]
        public System.UInt16 ErrorID;
        /// <summary>
        /// DINT handle of the listening socket, the same type that Y_AcceptConnection takes as its
        /// ListenSocket input.
        /// </summary>
        [VAR_OUTPUT("DINT")]
        public System.Int32 ListenSocket;

        ~Y_CreateListeningSocket()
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
                System.Net.Sockets.Socket socket = DeviceComm.Bind(Y_SocketTypes.SOCK_STREAM, LocalPort, LocalIPAddress);
                socket.Listen();
                ListenSocket = DeviceComm.Add(socket);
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
