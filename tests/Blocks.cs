/*
 * Helpers that drive a block the way the runtime does. Run initializes the block, sets Execute and
 * processes it until it is no longer Busy. Buffer builds the caller's variable in unmanaged memory
 * from Latin-1 text, and Text reads it back. Write, Read and Option wrap the device blocks, and
 * dynamic lets one helper serve every block type.
 */
using System;
using System.Iec61131Lib;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace com.ixbeza.MotionWorksIEC
{
    /// <summary>Calls blocks as the runtime does, with the caller's variables.</summary>
    static class Blocks
    {
        internal static dynamic Run(dynamic block, int cycles = 300)
        {
            block.__Init();
            block.Execute = true;
            // __Process runs at least once, then every 10 ms while Busy, up to cycles calls; the
            // default of 300 is about 3 s.
            for (int cycle = 0; cycle < cycles && (cycle == 0 || block.Busy); cycle++, Thread.Sleep(10))
                block.__Process();
            return block;
        }

        internal static Any Buffer(string text)
        {
            byte[] bytes = Encoding.Latin1.GetBytes(text);
            Any buffer = new Any { pValue = Marshal.AllocHGlobal(bytes.Length), Size = bytes.Length };
            Marshal.Copy(bytes, 0, buffer.pValue, bytes.Length);
            return buffer;
        }

        internal static string Text(dynamic block, uint count)
        {
            byte[] bytes = new byte[count];
            Marshal.Copy(((Any)block.Buffer).pValue, bytes, 0, (int)count);
            return Encoding.Latin1.GetString(bytes);
        }

        internal static dynamic Write(int handle, string text)
        {
            return Run(new Y_WriteDevice { Handle = handle, Buffer = Buffer(text), Length = (uint)text.Length });
        }

        internal static string Read(int handle, int cycles = 300)
        {
            // With a 20-byte buffer at most 20 bytes are read; a block still Busy after the cycles
            // gives null.
            dynamic read = Run(new Y_ReadDevice { Handle = handle, Buffer = Buffer("...................."), Length = 20 }, cycles);
            return read.Done ? Text(read, read.BytesRead) : null;
        }

        /// <summary>Sets an option, or gets it when value is null; an Error gives -ErrorID.</summary>
        internal static int Option(int handle, Y_DeviceOptions option, int? value = null)
        {
            dynamic block = value == null ? (dynamic)new Y_GetDeviceOption() : new Y_SetDeviceOption();
            block.Handle = handle;
            block.Option = (short)option;
            // Value is 4 bytes holding the int, or 0 for a get. The result is read back as an
            // Int32 from that same memory, and an error is returned as -ErrorID so that it cannot
            // be mistaken for a value.
            block.Value = Buffer(Encoding.Latin1.GetString(BitConverter.GetBytes(value ?? 0)));
            Run(block);
            return block.Error ? -block.ErrorID : Marshal.ReadInt32(block.Value.pValue);
        }
    }
}
