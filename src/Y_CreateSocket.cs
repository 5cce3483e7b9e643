/*
 * Declares the IEC interface of a function block that creates a socket of a chosen type bound to a
 * local port and address. It follows the same Execute, Done, Busy, Error and ErrorID pattern as
 * the other blocks.
 */
using Eclr;
using System;
using System.Iec61131Lib;

namespace com.ixbeza.MotionWorksIEC
{
    [FUNCTION_BLOCK]
    [Native]
    class Y_CreateSocket : DcgNonGeneric
    {
        [VAR_INPUT("BOOL")]
        public bool Execute;
        /// <summary>
        /// Y_SocketTypes names the values for this INT code: SOCK_STREAM is 0 and SOCK_DGRAM is 1.
        /// </summary>
        [VAR_INPUT("INT")]
        public System.Int16 SocketType;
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
        [VAR_OUTPUT("DINT")]
        public System.Int32 Socket;

        ~Y_CreateSocket()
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
                Socket = DeviceComm.Add(DeviceComm.Bind((Y_SocketTypes)SocketType, LocalPort, LocalIPAddress));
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
