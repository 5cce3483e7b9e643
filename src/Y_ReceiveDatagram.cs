/*
 * Declares the IEC interface of a function block that receives one datagram from a socket into a
 * caller buffer, reporting its size and sender.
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
    class Y_ReceiveDatagram : DcgNonGeneric
    {
        [VAR_IN_OUT("ANY")]
        public Any Buffer;
        [VAR_INPUT("BOOL")]
        public bool Execute;
        [VAR_INPUT("DINT")]
        public System.Int32 Socket;
        [VAR_INPUT("BOOL")]
        public bool Peek;
        /// <summary>
        /// This input is named MaxLength, not Length as in Y_ReadDevice, and BytesRead is the
        /// separate output for what arrived.
        /// </summary>
        [VAR_INPUT("UDINT")]
        public System.UInt32 MaxLength;
        [VAR_OUTPUT("BOOL")]
        public bool Done;
        [VAR_OUTPUT("BOOL")]
        public bool Busy;
        [VAR_OUTPUT("BOOL")]
        public bool Error;
        [VAR_OUTPUT("UINT")]
        public System.UInt16 ErrorID;
        [VAR_OUTPUT("UDINT")]
        public System.UInt32 BytesRead;
        /// <summary>
        /// RemotePort and RemoteIPAddress are outputs here, giving the sender's endpoint, whereas
        /// in Y_SendDatagram the same names are inputs.
        /// </summary>
        [VAR_OUTPUT("UINT")]
        public System.UInt16 RemotePort;
        [VAR_OUTPUT("STRING")]
        public IecString80 RemoteIPAddress;

        ~Y_ReceiveDatagram()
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
                Socket socket = DeviceComm.SocketOf(Socket);
                if (!socket.Poll(0, SelectMode.SelectRead))
                    return false;
                byte[] bytes = new byte[65536];
                EndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                int count = socket.ReceiveFrom(bytes, Peek ? SocketFlags.Peek : SocketFlags.None, ref sender);
                BytesRead = DeviceComm.To(Buffer, bytes, Math.Min(count, DeviceComm.Room(Buffer, MaxLength)));
                RemotePort = (UInt16)((IPEndPoint)sender).Port;
                RemoteIPAddress = ((IPEndPoint)sender).Address.ToString();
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
