/*
 * Declares the IEC interface of a function block that connects an existing socket to a remote
 * address and port. Unlike the create blocks, it returns no handle, only status outputs.
 */
using Eclr;
using System;
using System.Iec61131Lib;

namespace com.ixbeza.MotionWorksIEC
{
    [FUNCTION_BLOCK]
    [Native]
    class Y_ConnectSocket : DcgNonGeneric
    {
        [VAR_INPUT("BOOL")]
        public bool Execute;
        /// <summary>
        /// Takes the DINT handle given by Y_CreateSocket's Socket output.
        /// </summary>
        [VAR_INPUT("DINT")]
        public System.Int32 Socket;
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

        private System.Threading.Tasks.Task connecting;

        ~Y_ConnectSocket()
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
                if (!Busy)
                    connecting = DeviceComm.SocketOf(Socket).ConnectAsync(DeviceComm.Remote(RemoteIPAddress, RemotePort));
                if (!connecting.IsCompleted)
                    return false;
                connecting.GetAwaiter().GetResult();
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
