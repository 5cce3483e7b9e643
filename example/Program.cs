/*
 * The start: it does the controller runtime's part for one block call a line of standard input,
 * such as "Y_CreateListeningSocket LocalPort=5000", and prints the block's outputs (see README).
 */
using System;
using System.Iec61131Lib;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Eclr;

// Each line of input is one block call: the block's type name first, then Name=value pairs; the
// loop ends when standard input ends.
string line;
while ((line = Console.ReadLine()) != null)
{
    // Words are split on spaces with empty entries dropped, so a value cannot hold a literal
    // space; Regex.Unescape on each value lets it be written as an escape such as \x20. A blank
    // line gives no words and is skipped.
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
        continue;
    try
    {
        // With throwOnError true, an unknown block name throws here, and the catch prints it as
        // "name: message".
        Type type = Type.GetType($"com.ixbeza.MotionWorksIEC.{words[0]}, DeviceComm", true);
        object block = Activator.CreateInstance(type, true);
        type.GetMethod("__Init").Invoke(block, null);
        FieldInfo variable = null;
        bool number = false;
        foreach (string pair in words[1..])
        {
            string[] input = pair.Split('=', 2);
            FieldInfo field = type.GetField(input[0]) ?? throw new ArgumentException($"no input {input[0]}");
            string text = Regex.Unescape(input[1]);
            // An Any input is copied into unmanaged memory. Text that parses as an int becomes its
            // 4 bytes in machine order, and other text becomes its Latin-1 bytes. For example,
            // Value=5 gives 4 bytes and Buffer=hi gives 2. Only the last Any field is kept in
            // variable and number so that it can be printed after the call.
            if (field.FieldType == typeof(Any))
            {
                number = int.TryParse(text, out int value);
                byte[] bytes = number ? BitConverter.GetBytes(value) : Encoding.Latin1.GetBytes(text);
                Any any = new Any { pValue = Marshal.AllocHGlobal(bytes.Length), Size = bytes.Length };
                Marshal.Copy(bytes, 0, any.pValue, bytes.Length);
                field.SetValue(block, any);
                variable = field;
            }
            else
                field.SetValue(block, field.FieldType == typeof(IecString80) ? new IecString80(text)
                    : field.FieldType == typeof(bool) ? bool.Parse(text) : Convert.ChangeType(long.Parse(text), field.FieldType));
        }
        type.GetField("Execute").SetValue(block, true);
        // __Process is called at least once, then again every 10 ms while Busy, up to 500 calls
        // (about 5 s).
        for (int cycle = 0; cycle < 500 && (cycle == 0 || (bool)type.GetField("Busy").GetValue(block)); cycle++, Thread.Sleep(10))
            type.GetMethod("__Process").Invoke(block, null);
        StringBuilder outputs = new StringBuilder("->");
        foreach (FieldInfo field in type.GetFields())
            if (field.IsDefined(typeof(VAR_OUTPUT)))
                outputs.Append($" {field.Name}={field.GetValue(block) switch { true => "TRUE", false => "FALSE", object value => value }}");
        if (variable != null)
        {
            Any any = (Any)variable.GetValue(block);
            byte[] bytes = new byte[any.Size];
            Marshal.Copy(any.pValue, bytes, 0, any.Size);
            string text = number ? BitConverter.ToInt32(bytes).ToString() : Encoding.Latin1.GetString(bytes);
            // Any character outside 0x21-0x7e is shown as \xNN, so "a b" prints as a\x20b.
            outputs.Append($" {variable.Name}={Regex.Replace(text, @"[^\x21-\x7e]", c => $"\\x{(int)c.Value[0]:x2}")}");
        }
        Console.WriteLine(outputs);
    }
    catch (Exception e)
    {
        // GetBaseException unwraps the TargetInvocationException from the reflected Invoke, so the
        // block's own error message is printed.
        Console.WriteLine($"{words[0]}: {e.GetBaseException().Message}");
    }
}
