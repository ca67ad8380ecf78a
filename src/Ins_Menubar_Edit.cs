/*
 * Sets the Edit menu items each frame from three sources: the undo/redo service, the current page
 * view's selection type and the copy-and-paste service. Zenject supplies the services through
 * Init, and Start looks up the six items under FlowLayout and marks them disabled. Update runs the
 * selection pass before the undo/redo pass. Both passes switch an item only when its IsDisable
 * flag differs from the wanted state.
 */
using UnityEngine;
using Zenject;
using UnityEngine.UI;
using UndoRedo;
using Script.Supports;

public class Ins_Menubar_Edit : MonoBehaviour
{
    SBMenuItem_Style6 undoMenu;
    SBMenuItem_Style6 redoMenu;
    SBMenuItem_Style6 cutMenu;
    SBMenuItem_Style6 copyMenu;
    SBMenuItem_Style6 pasteMenu;
    SBMenuItem_Style6 delMenu;

    IUndoRedoService _undoRedoService;
    ICopyNPasteService _copyNPasteService;

    /// <summary>
    /// Zenject calls this with both services. Update reads them every frame, so this has to run
    /// before the first Update.
    /// </summary>
    [Inject]
    public void Init(
        IUndoRedoService undoRedoService, 
        ICopyNPasteService copyNPasteService)
    {
        _undoRedoService = undoRedoService;
        _copyNPasteService = copyNPasteService;
    }

    void Start()
    {
        Transform flowItems = this.transform.Find("FlowLayout");
        undoMenu = flowItems.Find("Undo").GetComponent<SBMenuItem_Style6>();
        redoMenu = flowItems.Find("Redo").GetComponent<SBMenuItem_Style6>();
        cutMenu = flowItems.Find("Cut").GetComponent<SBMenuItem_Style6>();
        copyMenu = flowItems.Find("Copy").GetComponent<SBMenuItem_Style6>();
        pasteMenu = flowItems.Find("Paste").GetComponent<SBMenuItem_Style6>();
        delMenu = flowItems.Find("Delete").GetComponent<SBMenuItem_Style6>();

        undoMenu.IsDisable = true;
        redoMenu.IsDisable = true;
        cutMenu.IsDisable = true;
        copyMenu.IsDisable = true;
        pasteMenu.IsDisable = true;
        delMenu.IsDisable = true;
    }

    void Update()
    {
        // Order matters: OnUpdateUndoRedo runs last, so any undo or redo item that the first call
        // enabled is disabled again within the same frame.
        OnUpdateSelectionOrCopyPaste();
        OnUpdateUndoRedo();
    }

    void OnUpdateSelectionOrCopyPaste()
    {
        // Undo/Redo
        if (_undoRedoService.IsRedoStackEmpty)
        {
            // The IsDisable check means disable is called once when the state changes, not every
            // frame while the redo stack stays empty.
            if (redoMenu.IsDisable == false)
            {
                redoMenu.disable();
            }
        }
        else
        {
            if (redoMenu.IsDisable)
            {
                redoMenu.enable();
            }
        }
        if (_undoRedoService.IsUndoStackEmpty)
        {
            if (undoMenu.IsDisable == false)
            {
                undoMenu.disable();
            }
        }
        else
        {
            if (undoMenu.IsDisable)
            {
                undoMenu.enable();
            }
        }

        // Selecting
        if (Ins_PageDesign_PageView.Current != null)
        {
            // Only these five selection types enable copy, cut and delete; every other value of
            // SelectingComponentType disables all three.
            if((Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Text) ||
            (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Image) ||
            (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Arrow) ||
            (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.SizeGuide) ||
            (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.ColorGuide))
            {
                if(copyMenu.IsDisable)
                {
                    copyMenu.enable();
                }
                if(cutMenu.IsDisable)
                {
                    cutMenu.enable();
                }
                if(delMenu.IsDisable)
                {
                    delMenu.enable();
                }
            }
            else
            {
                if (!copyMenu.IsDisable)
                {
                    copyMenu.disable();
                }
                if (!cutMenu.IsDisable)
                {
                    cutMenu.disable();
                }
                if (!delMenu.IsDisable)
                {
                    delMenu.disable();
                }
            }
        }
        else
        {
            if (!copyMenu.IsDisable)
            {
                copyMenu.disable();
            }
            if (!cutMenu.IsDisable)
            {
                cutMenu.disable();
            }
            if (!delMenu.IsDisable)
            {
                delMenu.disable();
            }
        }

        // Copy & Paste
        if (_copyNPasteService.IsEmpty)
        {
            if (!pasteMenu.IsDisable)
            {
                pasteMenu.disable();
            }
        }
        else
        {
            if (pasteMenu.IsDisable)
            {
                pasteMenu.enable();
            }
        }
    }

    /// <summary>
    /// Turns undo and redo off whenever they are on, whatever the stacks hold. Because Update calls
    /// this last, both items end every frame disabled.
    /// </summary>
    void OnUpdateUndoRedo()
    {
        if (undoMenu.IsDisable == false)
        {
            undoMenu.disable();
        }
        if (redoMenu.IsDisable == false)
        {
            redoMenu.disable();
        }
    }
}
