/*
 * Declares the IEC interface of a function block that sets one option on an open socket or serial
 * handle. The new value comes from an ANY in-out variable.
 */
using Eclr;
using System;
using System.Iec61131Lib;

namespace com.ixbeza.MotionWorksIEC
{
    [FUNCTION_BLOCK]
    [Native]
    class Y_SetDeviceOption : DcgNonGeneric
    {
        [VAR_IN_OUT("ANY")]
        public Any Value;
        [VAR_INPUT("BOOL")]
        public bool Execute;
        [VAR_INPUT("DINT")]
        public System.Int32 Handle;
        /// <summary>
        /// Y_DeviceOptions names the values for this option code, with 0 marked invalid.
        /// </summary>
        [VAR_INPUT("INT")]
        public System.Int16 Option;
        [VAR_OUTPUT("BOOL")]
        public bool Done;
        [VAR_OUTPUT("BOOL")]
        public bool Busy;
        [VAR_OUTPUT("BOOL")]
        public bool Error;
        [VAR_OUTPUT("UINT")]
        public System.UInt16 ErrorID;

        ~Y_SetDeviceOption()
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
                DeviceComm.Option(Handle, Option, DeviceComm.ReadValue(Value));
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
