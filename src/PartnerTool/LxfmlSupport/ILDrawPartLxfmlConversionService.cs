/*
 * Declares the two-way conversion of one brick: an LXFML brick becomes an LDraw part using a
 * shared dictionary of submodels, and an LDraw part of a file becomes an LXFML brick placed by an
 * optional world matrix.
 */
using System.Collections.Generic;
using PartnerTools.LxfmlReader.Runtime.DataModels;
using UnityEngine;

namespace PartnerTool.LxfmlSupport
{
    /// <summary>
    /// Converts single bricks between LXFML and LDraw.
    /// </summary>
    public interface ILDrawPartLxfmlConversionService
    {
        LDrawPart LxfmlBrickToLDraw(LxfmlBrick lxfmlBrick, Dictionary<string, LDrawModel> workingSubmodelDictionary);
        LxfmlBrick LDrawPartToLxfmlBrick(LDrawFile file, LDrawPart lDrawPart, Matrix4x4 worldOffset = default(Matrix4x4));
    }
}
