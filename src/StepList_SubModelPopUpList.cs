/*
 * Fills a pop-up list with the loaded file's main model. When the file has more than one sub
 * model, it also adds a separator followed by the tree of user-level sub models. Start does all
 * the work once: it builds each entry from a resource prefab, sizes it to the list width and adds
 * it, and it calls init only after the last entry is in. Sub model entries carry their
 * SubModelInfo chain in mData, which the selection handler walks back to the root to choose the
 * model to view.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using Studio.Application.Signals.FileState;
using Script.Services;

public class StepList_SubModelPopUpList : MonoBehaviour
{
    private SBPopUpList popUpList = null;
    private GameObject popUpDialog = null;

    void Start()
    {
        popUpList = GetComponent<SBPopUpList>();

        GameObject popUpListItem = null;
        string itemLabel = "Main Model";
        popUpListItem = Instantiate(Resources.Load("UI Elements/PopUpList/MenuItem_Style2") as GameObject);
        popUpListItem.name = itemLabel;
        popUpListItem.GetComponent<UIWidget>().width = popUpList.mWidth;
        SBMenuItem_Style2 menuItemScriptMyExports = popUpListItem.GetComponent<SBMenuItem_Style2>();
        menuItemScriptMyExports.MainText = itemLabel;
        menuItemScriptMyExports.SubText = "";
        popUpList.addMenuItem(popUpListItem);

        // With a single sub model, only the main entry is listed.
        if (LoadedFileService.Instance.LoadedFile.SubModels.Count > 1)
        {
            itemLabel = "Separator";
            popUpListItem = Instantiate(Resources.Load("UI Elements/PopUpList/Separator2") as GameObject);
            popUpListItem.name = itemLabel;
            popUpListItem.GetComponent<UIWidget>().width = popUpList.mWidth;
            popUpList.addMenuItem(popUpListItem);

            Stack<SubModelInfo> modelStack = new Stack<SubModelInfo>();
            // The root entry has depth -1 and no parent, so it is walked but never listed, and its
            // direct children get depth 0.
            modelStack.Push(new SubModelInfo(null, null, LoadedFileService.Instance.LoadedFile.SubModels[0], -1));
            SubModelInfo modelInfo;
            LDrawModel model;
            HashSet<LDrawModel> addedModels = new HashSet<LDrawModel>();
            while (modelStack.Count != 0)
            {
                modelInfo = modelStack.Pop();
                model = modelInfo.model;
                // The seen-set is cleared for each popped model, so a sub model used by several
                // models is listed under each of them.
                addedModels.Clear();

                // Steps and parts are scanned backwards and only the first hit per model is
                // pushed, so siblings pop in the order of their last use. Each popped model's
                // children are pushed on top, so they are listed right after their parent, depth
                // first.
                for (int i = model.Steps.Count - 1; i >= 0 ; i--)
                {
                    LDrawStep step = model.Steps[i];
                    for (int j = step.SubPrimitives.Count - 1; j >= 0 ; j--)
                    {
                        if(step.SubPrimitives[j] is LDrawPart && (step.SubPrimitives[j] as LDrawPart).Model.IsUserLevelSubModel)
                        {
                            LDrawModel parentModel = (step.SubPrimitives[j] as LDrawPart).Model;
                            if (!addedModels.Contains(parentModel))
                            {
                                modelStack.Push(new SubModelInfo(modelInfo, step, parentModel, modelInfo.depth + 1));
                                addedModels.Add(parentModel);
                            }
                        }
                    }
                }
                
                if (modelInfo.depth >= 0)
                {
                    // The label is indented two spaces per level, e.g. depth 2 gives four leading
                    // spaces.
                    itemLabel = new string(' ', modelInfo.depth * 2) + model.ModelName;
                    popUpListItem = Instantiate(Resources.Load("UI Elements/PopUpList/MenuItem_Style2") as GameObject);
                    popUpListItem.name = itemLabel;
                    popUpListItem.GetComponent<UIWidget>().width = popUpList.mWidth;
                    SBMenuItem_Style2 menuItemScript = popUpListItem.GetComponent<SBMenuItem_Style2>();
                    menuItemScript.MainText = itemLabel;
                    menuItemScript.SubText = "";
                    menuItemScript.OriginalText = model.FileName;
                    menuItemScript.mData = modelInfo;
                    popUpList.addMenuItem(popUpListItem);
                }
            }
        }

        popUpList.init();
    }
}
