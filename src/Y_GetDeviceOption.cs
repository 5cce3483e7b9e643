/*
 * Declares the IEC interface of a function block that reads one option of an open handle into a
 * caller's ANY variable. It mirrors Y_SetDeviceOption field for field.
 */
using Eclr;
using System;
using System.Iec61131Lib;

namespace com.ixbeza.MotionWorksIEC
{
    [FUNCTION_BLOCK]
    [Native]
    class Y_GetDeviceOption : DcgNonGeneric
    {
        /// <summary>
        /// This in-out variable is the only place the block can return the option's value, since it
        /// has no value output.
        /// </summary>
        [VAR_IN_OUT("ANY")]
        public Any Value;
        [VAR_INPUT("BOOL")]
        public bool Execute;
        [VAR_INPUT("DINT")]
        public System.Int32 Handle;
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

        ~Y_GetDeviceOption()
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
                DeviceComm.WriteValue(Value, DeviceComm.Option(Handle, Option, null));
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
