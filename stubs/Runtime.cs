/*
 * Stand-in for the motion controller's runtime: just the attributes, the block base class and the
 * IEC types that the blocks in src/ use, so that they build and run on .NET.
 */
using System;

namespace Eclr
{
    public class FUNCTION_BLOCK : Attribute { }
    public class Native : Attribute { }
    public class Managed : Attribute { }

    public class VAR_INPUT : Attribute { public VAR_INPUT(string type) { } }
    public class VAR_OUTPUT : Attribute { public VAR_OUTPUT(string type) { } }
    public class VAR_IN_OUT : Attribute { public VAR_IN_OUT(string type) { } }

    /// <summary>Base of every block; the runtime calls these hooks on a download change.</summary>
    public abstract class DcgNonGeneric
    {
        public virtual bool Prolog(Object o) { return true; }
        public virtual void Change(Object o) { }
        public virtual void Epilog(Object o) { }
    }
}

namespace System.Iec61131Lib
{
    /// <summary>The caller's variable of any type: where it lies and how many bytes it has.</summary>
    public struct Any
    {
        public IntPtr pValue;
        public int Size;
    }

    /// <summary>An IEC STRING of at most 80 characters.</summary>
    public struct IecString80
    {
        private readonly string value;

        public IecString80(string s) { value = s?[..Math.Min(s.Length, 80)]; }

        public static implicit operator IecString80(string s) { return new IecString80(s); }

        public override string ToString() { return value ?? ""; }
    }
}
