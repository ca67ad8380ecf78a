/*
 * Face, colored-face, edge and collider meshes, each of which may be null, plus a validity flag
 * and Changed and Disposed events.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

namespace Services.LDraw
{
    public interface IMeshSet
    {
        Mesh FaceMesh { [return: MaybeNull] get; }
        
        Mesh ColoredFaceMesh { [return: MaybeNull] get; }
        
        Mesh EdgeMesh { [return: MaybeNull] get; }
        
        Mesh ColliderMesh { [return: MaybeNull] get; }
        
        bool IsValid { get; }
        
        event Action Changed;
        event Action Disposed;
    }
}
