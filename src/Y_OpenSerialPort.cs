/*
 * Declares the IEC interface of a function block that opens a serial port by number and returns a
 * DINT handle. Prolog returns true.
 */
using Eclr;
using System;
using System.Iec61131Lib;

namespace com.ixbeza.MotionWorksIEC
{
    [FUNCTION_BLOCK]
    [Native]
    class Y_OpenSerialPort : DcgNonGeneric
    {
        [VAR_INPUT("BOOL")]
        public bool Execute;
        [VAR_INPUT("UINT")]
        public System.UInt16 Port;
        [VAR_OUTPUT("BOOL")]
        public bool Done;
        [VAR_OUTPUT("BOOL")]
        public bool Busy;
        [VAR_OUTPUT("BOOL")]
        public bool Error;
        [VAR_OUTPUT("UINT")]
        public System.UInt16 ErrorID;
        /// <summary>
        /// This is the same DINT handle type that Y_ReadDevice, Y_WriteDevice, the option blocks
        /// and Y_CloseDevice take as Handle.
        /// </summary>
        [VAR_OUTPUT("DINT")]
        public System.Int32 Handle;

        ~Y_OpenSerialPort()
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
                SerialLine line = new SerialLine { PortName = String.Format(Environment.GetEnvironmentVariable("DEVICECOMM_SERIAL") ?? "/dev/ttyS{0}", Port) };
                line.Open();
                Handle = DeviceComm.Add(line);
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
