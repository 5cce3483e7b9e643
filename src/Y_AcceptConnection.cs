/*
 * Declares the IEC interface of a function block that accepts a connection on a listening socket.
 * It returns a new data socket and the peer's address.
 */
using Eclr;
using System;
using System.Iec61131Lib;
using System.Net;
using System.Net.Sockets;

namespace com.ixbeza.MotionWorksIEC
{
    [FUNCTION_BLOCK]
    [Native]
    class Y_AcceptConnection : DcgNonGeneric
    {
        [VAR_INPUT("BOOL")]
        public bool Execute;
        [VAR_INPUT("DINT")]
        public System.Int32 ListenSocket;
        [VAR_OUTPUT("BOOL")]
        public bool Done;
        [VAR_OUTPUT("BOOL")]
        public bool Busy;
        [VAR_OUTPUT("BOOL")]
        public bool Error;
        [VAR_OUTPUT("UINT")]
        public System.UInt16 ErrorID;
        /// <summary>
        /// This is a separate handle from ListenSocket, and it is the one to pass to Y_ReadDevice
        /// and Y_WriteDevice.
        /// </summary>
        [VAR_OUTPUT("DINT")]
        public System.Int32 DataSocket;
        [VAR_OUTPUT("STRING")]
        public IecString80 RemoteIPAddress;

        ~Y_AcceptConnection()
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
                Socket listener = DeviceComm.SocketOf(ListenSocket);
                if (!listener.Poll(0, SelectMode.SelectRead))
                    return false;
                Socket client = listener.Accept();
                DataSocket = DeviceComm.Add(client);
                RemoteIPAddress = ((IPEndPoint)client.RemoteEndPoint).Address.ToString();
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
