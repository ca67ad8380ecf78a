/*
 * Gives page-design property panels a shared base that Zenject injects with the loaded-file
 * service, a BelleMexWrapper and the signal bus through Init. On Start it runs InitEventHandlers
 * and then InitComponents, and it subscribes InitComponents to FileFullyLoadedSignal so subclasses
 * rebuild their components each time a file finishes loading. OnDestroy removes that subscription
 * before calling CleanUp.
 */
using UnityEngine;
using Zenject;
using Script.Services;
using Script.LDrawFiles;
using System;
using Studio.Application.Signals.FileState;

public abstract class Base_PageDesign_Property : MonoBehaviour {

    const string k_MissingInsDataErrorMsg = "Instruction Data for loaded model has not been initialized.";

    protected Ins_StyleData CurrentStyleData
    {
	    get
	    {
		    // Null at any step of the chain (service, file, instruction data or style data) ends
		    // up here and is reported as an exception, so subclasses must not read this before a
		    // file is loaded.
		    var styleData = _loadedFileService?.LoadedFile?.GetInsData()?.StyleData;
		    if (styleData == null)
		    {
			    throw new NullReferenceException(k_MissingInsDataErrorMsg);
		    }
		    return styleData;
	    }
    }

    protected BelleMexWrapper _belleMexWrapper;
    protected ILoadedFileService _loadedFileService;
    SignalBus _signalBus;
    
    [Inject]
    public void Init(ILoadedFileService loadedFileService, BelleMexWrapper belleMexWrapper, SignalBus signalBus) {
	    _belleMexWrapper = belleMexWrapper;
	    _loadedFileService = loadedFileService;
	    _signalBus = signalBus;
    }

    public virtual void Start()
    {
	    _signalBus.Subscribe<FileFullyLoadedSignal>(InitComponents);
	    InitEventHandlers();
        InitComponents();
    }

    public virtual void OnDestroy()
    {
	    _signalBus.TryUnsubscribe<FileFullyLoadedSignal>(InitComponents);
        CleanUp();
    }

    protected virtual void InitEventHandlers() { }
    protected virtual void InitComponents() { }
    protected virtual void CleanUp() { }
}
