/*
 * Base for physics readers. It reads the twelve shared transform values from either a token array
 * or a binary stream into a Unity Matrix4x4 and flips the sign of each entry that couples Z with X
 * or Y, plus the Z translation. Kind-specific parsing is left to subclasses through the abstract
 * TryRead methods. The string path moves the shared token index only after a full parse, so a
 * failed parse leaves readerData at its starting position.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;


namespace Studio.Connectivity
{
    public abstract class PhysicsBaseReader : IPhysicsReader
    {
        public abstract Type[] ReadableTypes { get; }
        public abstract V0PhysicalType[] OldReadableTypes { get; }

        public abstract bool TryReadString(StringReaderData readerData, out IPhysics physicsObject);
        public abstract bool TryReadBinary(BinaryReaderData readerData, out IPhysics physicsObject);

        /// <summary>
        /// Consumes twelve tokens starting at readerData.CurrentIndex: three columns of the
        /// rotation-scale part, then the translation. This mirrors PhysicsBaseWriter.WriteToString,
        /// so the two must change together.
        /// </summary>
        protected virtual bool TryReadBaseDataFromString(StringReaderData readerData, IPhysics physicsObject)
        {
            // A null target fails without touching readerData.
            if (physicsObject == null)
                return false;

            string[] tokens = readerData.Tokens;
            int index = readerData.CurrentIndex;
            try
            {
                // Negating the entries that couple Z with X or Y, and the Z translation, mirrors
                // the Z axis on both sides (S·M·S with S = diag(1,1,-1)). For example, a file
                // translation of 1 2 3 becomes m03=1, m13=2, m23=-3, while m22 keeps its sign.
                physicsObject.TransformMatrix = new Matrix4x4()
                {
                    m00 = float.Parse(tokens[index++], CultureInfo.InvariantCulture),    // c0
                    m10 = float.Parse(tokens[index++], CultureInfo.InvariantCulture),
                    m20 = -float.Parse(tokens[index++], CultureInfo.InvariantCulture),   // c2 
                    m01 = float.Parse(tokens[index++], CultureInfo.InvariantCulture),    // c1
                    m11 = float.Parse(tokens[index++], CultureInfo.InvariantCulture),
                    m21 = -float.Parse(tokens[index++], CultureInfo.InvariantCulture),
                    m02 = -float.Parse(tokens[index++], CultureInfo.InvariantCulture),  // c2
                    m12 = -float.Parse(tokens[index++], CultureInfo.InvariantCulture),
                    m22 = float.Parse(tokens[index++], CultureInfo.InvariantCulture),
                    m03 = Common.Math.ParseFloat(tokens[index++]),
                    m13 = Common.Math.ParseFloat(tokens[index++]),
                    m23 = -Common.Math.ParseFloat(tokens[index++]),
                    m30 = 0,
                    m31 = 0,
                    m32 = 0,
                    m33 = 1,
                };
            }
            catch (Exception e)
            {
                // Any exception, such as too few tokens or an unparsable number, is logged and
                // turned into false. The object initializer throws before the setter runs, so the
                // old matrix stays in place.
                Debug.Log($"String parsing error: {e}");
                return false;    
            }

            // Only a full parse moves the shared index past the twelve tokens.
            readerData.CurrentIndex = index;

            return true;
        }

        /// <summary>
        /// Reads twelve 4-byte floats, 48 bytes in all, in the same order and with the same sign
        /// flips as the string form. The three translation values pass through
        /// Common.Math.RoundFloat.
        /// </summary>
        protected virtual bool TryReadBaseDataFromBinary(BinaryReaderData readerData, IPhysics physicsObject)
        {
            if (physicsObject == null)
                return false;

            BinaryReader binaryReader = readerData.BinaryReader;
            try
            {
                physicsObject.TransformMatrix = new Matrix4x4()
                {
                    m00 = binaryReader.ReadSingle(),
                    m10 = binaryReader.ReadSingle(),
                    m20 = -binaryReader.ReadSingle(),   
                    m01 = binaryReader.ReadSingle(),
                    m11 = binaryReader.ReadSingle(),
                    m21 = -binaryReader.ReadSingle(),
                    m02 = -binaryReader.ReadSingle(),
                    m12 = -binaryReader.ReadSingle(),
                    m22 = binaryReader.ReadSingle(),
                    m03 = Common.Math.RoundFloat(binaryReader.ReadSingle()),
                    m13 = Common.Math.RoundFloat(binaryReader.ReadSingle()),
                    m23 = -Common.Math.RoundFloat(binaryReader.ReadSingle()),
                    m30 = 0,
                    m31 = 0,
                    m32 = 0,
                    m33 = 1
                };
            }
            catch (Exception e)
            {
                // On failure the stream position is not restored, so any bytes already read stay
                // consumed.
                Debug.Log($"Binary parsing error: {e}");
                return false;
            }

            return true;
        }
    }
}
