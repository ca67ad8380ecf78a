/*
 * Runs a dialog that uploads the currently loaded model under a user-chosen name and reports the
 * outcome. Zenject passes in the services through Init. Awake parents the dialog under the overlay
 * panel and creates a shadow below it, and Start prefills the name and wires the upload and cancel
 * controls. An upload turns the loaded file into an in-memory stream and sends it with a
 * cancellation token. It then fires a success or failure signal, closes the dialog, and either
 * raises OnSuccessUpload or opens an error window whose dismissal raises OnFail.
 */
using System;
using System.IO;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Application.Exceptions;
using Studio.Application.Services.Backend.Gallery;
using Studio.Application.Signals;
using Studio.DataModel.BackendData;
using Studio.UI.Handler;
using Studio.View.Overlay;
using UnityEngine;
using Zenject;


public class UploadToMyModelsDialog : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy.
    /// </summary>
    public static UploadToMyModelsDialog current;

    private IGalleryModelUploaderService _uploadService;
    private Script.Services.ILoadedFileService _loadedFileService;
    private Services.IFileSavingService _fileSavingService;
    /// <summary>
    /// Token for the upload in flight; it is replaced on each attempt and cancelled when the dialog
    /// is destroyed.
    /// </summary>
    private CancellationTokenSource _uploadCancellationTokenSource;

    [SerializeField] private UIButton _cancelButton;
    [SerializeField] private UIEventListener _eventListenerClose;
    [SerializeField] private UIInput _nameTextInput;
    private IOverlayShadowRoot _shadowRoot;
    private IOverlayShadow _overlayShadow;

    public event Action OnCancel;
    public event Action OnFail;
    /// <summary>
    /// Receives the model name and the edit URL returned by the upload service.
    /// </summary>
    public event Action<string, string> OnSuccessUpload;
    
    private SignalBus _signalBus;
    private ILinkHandler _linkHandler;

    [SerializeField] private UIDragObject _uidragObject;
    [SerializeField] private UIButton _uploadButton;
    [SerializeField] private UIWidget _widgetMain;

    [Inject]
    public void Init(
        IGalleryModelUploaderService uploadService,
        Services.IFileSavingService fileSavingService,
        Script.Services.ILoadedFileService loadedFileService,
        SignalBus signalBus,
        IOverlayShadowRoot shadowRoot,
        ILinkHandler linkhandler
    )
    {
        _uploadService = uploadService;
        _fileSavingService = fileSavingService;
        _loadedFileService = loadedFileService;
        _signalBus = signalBus;
        _shadowRoot = shadowRoot;
        _linkHandler = linkhandler;
    }

    private void HandleUpload()
    {
        // Starts the upload without awaiting it, so the button and submit handlers return at once.
        OnUploadAsync().Forget();
    }

    private async UniTask OnUploadAsync()
    {
        string modelName = _nameTextInput.value;
        // An empty name shows the naming error without starting an upload or closing the dialog.
        if (string.IsNullOrEmpty(modelName))
        {
            HandleInvalidModelNameError();
            return;
        }

        // A repeated attempt cancels and disposes the previous token before creating a new one,
        // which signals the earlier upload to stop.
        _uploadCancellationTokenSource?.Cancel();
        _uploadCancellationTokenSource?.Dispose();
        _uploadCancellationTokenSource = new CancellationTokenSource();
     


        try
        {
            ProgressCircular.Show("Uploading...");

            // The stream from SaveModelInMemory is disposed asynchronously when the block ends,
            // whether the upload succeeds or throws.
            await using (Stream stream = _fileSavingService.SaveModelInMemory( _loadedFileService.LoadedFile))
            {
                 ModelUploadResult response = await _uploadService.UploadModelAsync(
                    stream,
                    modelName,
                    _uploadCancellationTokenSource.Token);
                _signalBus.TryFire<UploadToMyModelsSucceededSignal>();
                // Unity defers Destroy until the end of the frame, so OnSuccessUpload still runs
                // on a live object. The later OnDestroy disposes the token and the shadow.
                Destroy(gameObject);
                OnSuccessUpload?.Invoke(modelName, response.EditModelURL);
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation ends quietly: no signal, no error window and no OnFail.
            return;
        }
        
      
        catch (Exception ex)
        {
          
            // Any other failure fires the failure signal and closes this dialog before an error
            // window opens; every such window raises OnFail when it is dismissed.
            _signalBus.TryFire<UploadToMyModelsFailedSignal>();
            Destroy(gameObject);
            // Specific exception types get their own messages. The listed service and application
            // exceptions, like any unmatched exception, are logged and get the generic failure
            // window.
            if (ex is MaxUploadSizeExceededException muse)
            {
                HandleModelExceedFileLimitError(muse);
                return;
            }
            if (ex is UnverifiedEmailException)
            {
                HandleUnauthorizedEmailError();
                return;
            }
            if (ex is InvalidNameException)
            {
                HandleInvalidModelNameError();
                return;
            }
            if (ex is Studio.Application.Exceptions.UnauthorizedAccessException || ex is StudioWebServiceException ||
                      ex is ApplicationException)
            {
                Debug.LogException(ex);
                HandleFailedUploadError();
                return;
            }
            
            Debug.LogException(ex);
            HandleFailedUploadError();
        }
        finally
        {
            // Runs on every exit from the try, including cancellation, and pairs with the Show
            // call above.
            ProgressCircular.Hide();
            
        }
    }

    private void HandleInvalidModelNameError()
    {
        OkayWindow okayWindow = OkayWindow.Instantiate(
            "There was an issue with the model name.  Please rename the model and try again.",
            "Upload to My Studio");
        // The window's result value is ignored, so any dismissal reports failure.
        okayWindow.OnSubmit += _ =>
        {
            OnFail?.Invoke();
            
        };
    }

    private  void HandleFailedUploadError()
    {
        OkayWindow okayWindow = OkayWindow.Instantiate("Failed to upload this model to My Studio", "Upload to My Studio");
        okayWindow.OnSubmit += _ =>
        {
            OnFail?.Invoke();
            
        };
    }

    private void HandleUnauthorizedEmailError()
    {
        YesNoWindow yesNo = YesNoWindow.Instantiate(
            "Failed to upload model. Please verify your account email address.",
            "Upload to My Studio",
            "Go to verify",
            "Cancel");

        // Confirming opens the email verification page before OnFail runs; either answer, or
        // cancelling, reports failure.
        yesNo.OnSubmit += isSuccess =>
        {
            if (isSuccess)
            {
                _linkHandler.OpenLink("https://www.privinex.com/v2/confirm.page");
            }
            OnFail?.Invoke();
        };
        yesNo.OnCancel += () =>
        {
            OnFail?.Invoke();
            
        };
    }

    private void HandleModelExceedFileLimitError(MaxUploadSizeExceededException exception)
    {
        string message;
        if (exception.MaxSizeBytes == null)
        {
            message = "Sorry, we could not upload the file as the design exceeds the file size limit. Please reduce the file size and try again";
        }
        else
        {
            // Integer division truncates: 52428800 bytes gives 50 MB, while 1572864 bytes (1.5 MB)
            // gives 1 MB.
            int maxSizeInMb = exception.MaxSizeBytes.Value / 1024 / 1024;
            message = $"Sorry, we could not upload the file as the design exceeds the file size limit ({maxSizeInMb} MB). Please reduce the file size and try again";
        }

        OkayWindow window = OkayWindow.Instantiate(message, "Upload to My Studio");
        window.OnSubmit += _ =>
        {
            OnFail?.Invoke();
        };
    }

    /// <summary>
    /// Raises OnCancel before destroying; a running upload is then cancelled through OnDestroy.
    /// </summary>
    private void HandleCancel()
    {
        OnCancel?.Invoke();
        Destroy(gameObject);
    }

    /// <summary>
    /// Cancels any running upload, clears current and disposes the overlay shadow created in
    /// BlockUIInput.
    /// </summary>
    private void OnDestroy()
    {
        _uploadCancellationTokenSource?.Cancel();
        _uploadCancellationTokenSource?.Dispose();

        current = null;
        _overlayShadow?.Dispose();
    
    }

    private void InitParent()
    {
        GameObject gameObjectForOverlay = GameObject.Find("PanelForOverlay");
        if (gameObjectForOverlay != null)
        {
            transform.parent = gameObjectForOverlay.transform;
        }

        transform.localScale = Vector3.one;
        transform.localPosition = Vector3.zero;

        BlockUIInput(gameObjectForOverlay);
    }

    private void InitComponents()
    {
        _uidragObject.restrictWithinPanel = true;
        _uidragObject.contentRect = _widgetMain;
        _uidragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();
        // Prefills the name from the first sub-model, so LoadedFile must have at least one
        // sub-model.
        _nameTextInput.value = _loadedFileService.LoadedFile.SubModels[0].ModelName;
    }

    private void InitEventHandler()
    {
        EventDelegate.Add(_uploadButton.onClick, HandleUpload);
        EventDelegate.Add(_cancelButton.onClick, HandleCancel);
        // Submitting the name field starts an upload, just like the Upload button.
        EventDelegate.Add(_nameTextInput.onSubmit, HandleUpload);
        _eventListenerClose.onClick += delegate(GameObject obj) { HandleCancel(); };
    }

    /// <summary>
    /// Parenting and shadow creation happen here, before Start wires the controls.
    /// </summary>
    private void Awake()
    {
        current = this;
        InitParent();
    }

    private void Start()
    {
        InitComponents();
        InitEventHandler();
     
    }

    private void BlockUIInput(GameObject gameObjectForOverlay)
    {
        var depth = 0;
        if (gameObjectForOverlay != null)
        {
            depth = gameObjectForOverlay.GetComponent<UIPanel>().depth;
        }

        // Blocking other layer than its MenuScreen (But for overlay, it is over gameobject itself actually)
        var index = _widgetMain.depth + depth - 1;
        // The shadow index is one below the dialog's combined depth: a widget depth of 10 under a
        // panel of depth 5 gives 14, and without an overlay panel the panel depth counts as 0. The
        // shadow is kept so OnDestroy can dispose it.
        _overlayShadow = _shadowRoot.Create(index, tag, true);
    }
}
