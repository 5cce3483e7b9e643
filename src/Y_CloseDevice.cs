/*
 * Declares the IEC interface of a function block that closes a socket or serial handle from any of
 * the create, open or accept blocks. It reports only Done, Busy, Error and ErrorID, and Prolog
 * returns true.
 */
using Eclr;
using System;
using System.Iec61131Lib;

namespace com.ixbeza.MotionWorksIEC
{
    [FUNCTION_BLOCK]
    [Native]
    class Y_CloseDevice : DcgNonGeneric
    {
        [VAR_INPUT("BOOL")]
        public bool Execute;
        [VAR_INPUT("DINT")]
        public System.Int32 Handle;
        [VAR_OUTPUT("BOOL")]
        public bool Done;
        [VAR_OUTPUT("BOOL")]
        public bool Busy;
        [VAR_OUTPUT("BOOL")]
        public bool Error;
        [VAR_OUTPUT("UINT")]
        public System.UInt16 ErrorID;

        ~Y_CloseDevice()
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
                DeviceComm.Close(Handle);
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
