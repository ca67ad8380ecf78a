/*
 * Controls action palettes: it activates rotation and move tools, including a move tool for
 * flexible parts, opens palettes for reference images and for assemblies with flexible elements,
 * and destroys all palettes. AreSelectedBricksRotatable returns rotation points and a hinge flag
 * of the same types that ShowRotationTool takes.
 */
using System.Collections.Generic;
using Studio.Connectivity;
using Studio.DataModel.Model;

namespace Script.UI_Script.ActionPalette
{
    public interface IActionPaletteService
    {
        void DestroyAllActionPalettes();
        
        void ActivateRotationTool();
        
        void ActivateMoveTool();
        
        void ActivateMoveToolForFlexiblePart();
        
        void ActivateActionPaletteForReferenceImage();
        
        bool AreSelectedBricksRotatable(out ICollection<IConnectivity> connectionPoints, out bool isForHinge);
        
        void ActivateActionPaletteForAssemblyAndFlexibleElement();

        void ShowRotationTool(bool returnToSelectAxis, ICollection<IConnectivity> rotationPoints, bool isForHinge);

        void ShowRotationToolSelectable(ISelectable targetObject);
        
        bool IsAnyActionPalettesActive { get; }
        
        bool IsRotationToolActive { get; }
        
        bool IsMoveToolActive { get; }
    }
}
