/*
 * Attribute that holds nullability flags as a byte array, built from one byte or from a whole
 * array.
 */
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.GenericParameter | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue,
                     AllowMultiple = false,
                     Inherited = false)]
    internal sealed partial class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        public NullableAttribute(byte a)
        {
            // A single byte is wrapped in a one-element array, so readers always see an array.
            NullableFlags = new byte[] { a };
        }

        public NullableAttribute(byte[] a)
        {
            // Stores the caller's array reference as it is, so later writes to that array show
            // through NullableFlags.
            NullableFlags = a;
        }
    }
}
