/*
 * Rigid systems are held as two nested shapes: Rigid groups bones under a GUID, with a
 * transformation kept as an unparsed string, and Joint links rigids through RigidRef entries. Each
 * RigidRef names its rigid by a string Ref rather than an object reference, so resolving a joint
 * means matching that string against the rigids.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PartnerTools.LxfmlReader.Runtime.DataModels
{
    public class LxfmlRigidSystem
    {
        public class Rigid
        {
            public Guid Uuid { get; set; }
            public List<LxfmlBone> Bones { get; set; } = new List<LxfmlBone>();
            /// <summary>
            /// Stored as raw text, so any numeric use has to parse it first.
            /// </summary>
            public string Transformation { get; set; }
        }

        public class Joint
        {
            public string Type { get; set; }
            public List<RigidRef> RigidRefs { get; set; } = new List<RigidRef>();

            public class RigidRef
            {
                /// <summary>
                /// Side is a plain int, so nothing here limits which values it can take.
                /// </summary>
                public int Side { get; set; }
                public string Ref { get; set; }
                public Vector3 A { get; set; }
                public Vector3 Z { get; set; }
                public Vector3 T { get; set; }
            }
        }
    }
}
