/*
 * Writes a physics object's shared transform as twelve values, as text or binary. It uses the
 * order and the sign flips that PhysicsBaseReader undoes. Objects that are not IPhysics write
 * nothing.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;


namespace Studio.Connectivity
{
    public abstract class PhysicsBaseWriter : IPhysicsWriter
    {
        public abstract Type[] WritableTypes { get; }

        public virtual void WriteToString(object obj, StringBuilder sb)
        {
            if (obj is not IPhysics physics)
                return;
            
            var m = physics.TransformMatrix;
            // Each value has six fixed decimals in invariant culture and is separated by spaces,
            // with no trailing space. Negating m20, m21, m02, m12 and m23 again restores the
            // file's signs, because flipping twice gives the original value.
            string str = FormattableString.Invariant($"{m.m00:f6} {m.m10:f6} {-m.m20:f6} ") + // y-up
                         FormattableString.Invariant($"{m.m01:f6} {m.m11:f6} {-m.m21:f6} ") +
                         FormattableString.Invariant($"{-m.m02:f6} {-m.m12:f6} {m.m22:f6} ") +    
                         FormattableString.Invariant($"{m.m03:f6} {m.m13:f6} {-m.m23:f6}");
            sb.Append(str);
        }

        public virtual void WriteToBinary(object obj, BinaryWriter bw)
        {
            if (obj is not IPhysics physics)
                return;

            var m = physics.TransformMatrix;
            // Writes twelve raw floats, 48 bytes. Unlike the string form, the values are not
            // rounded to six decimals.
            bw.Write(m.m00);
            bw.Write(m.m10);
            bw.Write(-m.m20);
            
            bw.Write(m.m01);
            bw.Write(m.m11);
            bw.Write(-m.m21);
            
            bw.Write(-m.m02);
            bw.Write(-m.m12);
            bw.Write(m.m22);

            bw.Write(m.m03);
            bw.Write(m.m13);
            bw.Write(-m.m23);
        }
    }
}
