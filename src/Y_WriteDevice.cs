/*
 * Declares the IEC interface of a function block that writes bytes from a caller-owned buffer to
 * an open handle and reports how many were written.
 */
using Eclr;
using System;
using System.Iec61131Lib;

namespace com.ixbeza.MotionWorksIEC
{
    [FUNCTION_BLOCK]
    [Native]
    class Y_WriteDevice : DcgNonGeneric
    {
        /// <summary>
        /// VAR_IN_OUT of type ANY, so the block works on the caller's own variable, and Length
        /// gives how many of its bytes to send.
        /// </summary>
        [VAR_IN_OUT("ANY")]
        public Any Buffer;
        [VAR_INPUT("BOOL")]
        public bool Execute;
        [VAR_INPUT("DINT")]
        public System.Int32 Handle;
        [VAR_INPUT("UDINT")]
        public System.UInt32 Length;
        [VAR_OUTPUT("BOOL")]
        public bool Done;
        [VAR_OUTPUT("BOOL")]
        public bool Busy;
        [VAR_OUTPUT("BOOL")]
        public bool Error;
        [VAR_OUTPUT("UINT")]
        public System.UInt16 ErrorID;
        [VAR_OUTPUT("UDINT")]
        public System.UInt32 BytesWritten;

        ~Y_WriteDevice()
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
                BytesWritten = DeviceComm.Write(Handle, DeviceComm.From(Buffer, Length));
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
