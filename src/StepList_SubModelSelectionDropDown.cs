/*
 * Handles the sub model drop-down: a selection either returns to the main model or opens the
 * chosen sub model through its parent chain, and a fully loaded file updates the shown name. Start
 * subscribes both handlers, and OnDestroy removes the signal one.
 */
using UnityEngine;
using Zenject;
using Studio.Application.Signals.FileState;
using Script.Services;

public class StepList_SubModelSelectionDropDown : MonoBehaviour
{
    private SignalBus _signalBus = null;

    void OnSelectMenuItem(SBMenuItem item)
    {
        LoadedFileService.Instance.LoadedFile.ActiveModel?.notifyModified();

        if (item.OriginalText.Equals("Main Model"))
        {
            SubModelViewManager.Instance.ReturnToMainModel();
        }
        else
        {
            var subModelInfoStack = new System.Collections.Generic.Stack<LDrawModel>();
            var subModelInfo = item.mData as SubModelInfo;
            // Walks up to the root, pushing each model but not the root; ToArray lists the
            // outermost first, e.g. root→A→B gives [A, B].
            while (subModelInfo.parentModelInfo != null)
            {
                subModelInfoStack.Push(subModelInfo.model);
                subModelInfo = subModelInfo.parentModelInfo;
            }
            SubModelViewManager.Instance.ViewSubModel(subModelInfoStack.ToArray());
        }
    }
    
    void OnCompleteOpenFile()
    {
        var file = LoadedFileService.Instance.LoadedFile;
        if(file == null)
        {
            return;
        }

        this.transform.Find("name").GetComponent<UILabel>().text = (file.ActiveModel == file.SubModels[0]) ? "Main Model" : file.ActiveModel.FileName;
    }

    void Start()
    {
        _signalBus = ProjectContext.Instance.Container.Resolve<SignalBus>();
        _signalBus.Subscribe<FileFullyLoadedSignal>(OnCompleteOpenFile);

        this.GetComponent<SBPopupListRoot>().onSelectMenuItem += OnSelectMenuItem;
    }

    void OnDestroy()
    {
        // The ?. covers destruction before Start ran.
        _signalBus?.TryUnsubscribe<FileFullyLoadedSignal>(OnCompleteOpenFile);
    }
}
