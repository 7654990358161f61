/*
 * Declares the attribute types used for nullable-reference annotations under their standard names
 * and namespaces, all marked internal so they stay within this assembly.
 */
namespace Microsoft.CodeAnalysis {
    internal sealed class EmbeddedAttribute : global::System.Attribute { }
}

namespace System.Runtime.CompilerServices {
#pragma warning disable // Disable all warnings from the below classes
    [AttributeUsage(
    AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Property | 
    AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter,
    AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableAttribute : Attribute {
        /// <summary>
        /// Wraps the single flag in a one-element array so both constructors leave NullableFlags as
        /// an array.
        /// </summary>
        public NullableAttribute(byte n) {
            NullableFlags = new byte[1] { n };
        }
        /// <summary>
        /// Takes one flag per array element as given, for annotations that need more than one flag.
        /// </summary>
        public NullableAttribute(byte[] n) {
            NullableFlags = n;
        }
    }

    [AttributeUsage(
        AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Delegate | AttributeTargets.Method | AttributeTargets.Interface,
        AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableContextAttribute : Attribute {
        /// <summary>
        /// Holds one flag that applies as the default to members inside the annotated type or
        /// method.
        /// </summary>
        public NullableContextAttribute(byte n) {
            Flag = n;
        }
    }
#pragma warning restore // Enable all warnings
}
