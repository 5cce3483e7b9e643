/*
 * Declares the IEC interface of a function block that reads from an open handle into a caller's
 * buffer and reports the byte count. Prolog returns true.
 */
using Eclr;
using System;
using System.Iec61131Lib;

namespace com.ixbeza.MotionWorksIEC
{
    [FUNCTION_BLOCK]
    [Native]
    class Y_ReadDevice : DcgNonGeneric
    {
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
        /// <summary>
        /// BytesRead is reported separately from the requested Length, so code that parses Buffer
        /// should use this count.
        /// </summary>
        [VAR_OUTPUT("UDINT")]
        public System.UInt32 BytesRead;

        ~Y_ReadDevice()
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
                byte[] bytes = DeviceComm.Read(Handle, DeviceComm.Room(Buffer, Length));
                if (bytes == null)
                    return false;
                BytesRead = DeviceComm.To(Buffer, bytes, bytes.Length);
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
