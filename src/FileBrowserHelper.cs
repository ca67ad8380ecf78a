/*
 * Wraps the StandaloneFileBrowser native open, save and folder panels in one MonoBehaviour, giving
 * each model, image, export and instruction action its own extension filters and default name.
 * Each panel method in FileBrowserHelper follows the same path: raise the static FileBrowserOpened
 * event, create an overlay shadow, and open the panel asynchronously. In the completion callback
 * it disposes the shadow, usually resets input, passes the chosen path on, logs any exception and
 * raises FileBrowserClosed in a finally block. Default save names and folders come from the loaded
 * file held by the injected ILoadedFileService, and other code reaches the instance through the
 * static Current. Three small button components at the end use the synchronous panels to read a
 * text file into a Text field or to write a fixed PNG or string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Script.Services;
using SFB;
using SFB.Windows;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;
using Studio.View.Overlay;

/// <summary>
/// Holds no dialog state of its own between calls; each call captures its shadow and callbacks in
/// the completion lambda, so two panels opened in turn each clean up their own shadow.
/// </summary>
public class FileBrowserHelper : MonoBehaviour
{
    /// <summary>
    /// Receives the single chosen file or folder path; callers get only the first entry because
    /// every panel here is opened with multiselect false.
    /// </summary>
    public delegate void StringDelegator(string filePath);

    /// <summary>
    /// POV delegate
    /// </summary>
    public delegate void PovConfigDelegator(PovConfig povConf);

    /// <summary>
    /// Set in Start and cleared in OnDestroy, so it is null before the first Start and after
    /// destruction; with two instances, the last Start wins and either OnDestroy clears it.
    /// </summary>
    public static FileBrowserHelper Current;
    /// <summary>
    /// Filled by Zenject; SaveModel and the Export methods read LoadedFile from it, so they need
    /// injection to have run first.
    /// </summary>
    [Inject] private ILoadedFileService _loadedFileService;
    [Inject] private IOverlayShadowRoot _shadowPanelRoot;
    
    /// <summary>
    /// Shared by the four public OpenModel variants, which differ only in the extensions listed
    /// under "Model Files"; "All Files" is always offered as a second filter.
    /// </summary>
    private void _OpenModel(string[] formats, Action callback = null, Action cancelCallback = null)
    {
        var extensionFilters = new[]
        {
            new ExtensionFilter("Model Files", formats),
            new ExtensionFilter("All Files", "*"),
        };

        // The shadow is created before the panel opens and disposed first thing in the completion
        // callback, so it covers the app only while the native dialog is up.
        var shadow = _shadowPanelRoot.Create(10000);

        FileBrowserOpened?.Invoke();
        StandaloneFileBrowser.OpenFilePanelAsync("Open File", "", extensionFilters, false, (paths) =>
        {
            try
            {
                shadow.Dispose();
                // Input.ResetInputAxes zeroes all buttons and axes, so keys or mouse buttons that
                // were down when the native dialog took focus do not carry over into the scene.
                Input.ResetInputAxes();
                GameWorld.OnApplicationFocus_static(true);

                // An empty array, a null array or an empty first entry are all treated as a cancel
                // and routed to cancelCallback.
                if (paths != null && paths.Length > 0 && !string.IsNullOrEmpty(paths[0]))
                {
                    // The model is opened here before callback runs, so callback can rely on it;
                    // if opening throws, callback is skipped and the exception is only logged.
                    BelleMexWrapper.Instance.openModelByPath(paths[0]);
                    callback?.Invoke();
                }
                else
                {
                    cancelCallback?.Invoke();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                // Runs even when opening the model threw, so every FileBrowserOpened raised here
                // is paired with a FileBrowserClosed.
                FileBrowserClosed?.Invoke();
            }
        });
    }

    public void OpenModel(Action callback = null, Action cancelCallback = null)
    {
        _OpenModel(new string[] { "io", "mo", "ldr", "mpd", "lxf", "lxfml" }, callback, cancelCallback);
    }

    public void OpenModelIO(Action callback = null, Action cancelCallback = null)
    {
        _OpenModel(new string[] { "io", "mo" }, callback, cancelCallback);
    }

    public void OpenModelLDD(Action callback = null, Action cancelCallback = null)
    {
        _OpenModel(new string[] { "lxf", "lxfml" }, callback, cancelCallback);
    }

    public void OpenModelLDraw(Action callback = null, Action cancelCallback = null)
    {
        _OpenModel(new string[] { "ldr", "mpd" }, callback, cancelCallback);
    }

    /// <summary>
    /// Proposes a copy next to the loaded file: for "C:\models\castle.io" the panel starts in
    /// "C:\models" with the name "castle_Copy" and the "io" extension.
    /// </summary>
    public void SaveModel(StringDelegator callback, Action cancelCallback = null)
    {
        var file = _loadedFileService.LoadedFile;
        string defaultName = null;
        string dirPath = null;
        // When the loaded file has no path yet, the name and folder stay null and the panel uses
        // its own defaults.
        if (file.FilePath != null)
        {
            defaultName = System.IO.Path.GetFileNameWithoutExtension(file.FilePath) + "_Copy";
            dirPath = System.IO.Path.GetDirectoryName(file.FilePath);
        }

        var shadow = _shadowPanelRoot.Create(10000);

        FileBrowserOpened?.Invoke();
        StandaloneFileBrowser.SaveFilePanelAsync("Save File", dirPath, defaultName, "io", (path) =>
        {
            try
            {
                shadow.Dispose();
                Input.ResetInputAxes();
                GameWorld.OnApplicationFocus_static(true);

                // Unlike OpenFile, a cancel here is reported through cancelCallback, and callback
                // gets the raw path returned by the panel.
                if (!string.IsNullOrEmpty(path))
                {
                    callback?.Invoke(path);
                }
                else
                {
                    cancelCallback?.Invoke();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                FileBrowserClosed?.Invoke();
            }
        });
    }

    /// <summary>
    /// Reports only a successful pick; on cancel callback is not called, and a null callback simply
    /// makes the selection a no-op.
    /// </summary>
    public void OpenFile(StringDelegator callback, ExtensionFilter[] extensionFilters)
    {
        var shadow = _shadowPanelRoot.Create(10000);
        
        FileBrowserOpened?.Invoke();
        StandaloneFileBrowser.OpenFilePanelAsync("Open File", "", extensionFilters, false, (paths) =>
        {
            try
            {
                shadow.Dispose();
                Input.ResetInputAxes();
                GameWorld.OnApplicationFocus_static(true); 

                if (paths != null && paths.Length > 0 && !string.IsNullOrEmpty(paths[0]) && callback != null)
                {
                    callback(paths[0]);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                FileBrowserClosed?.Invoke();
            }
        });
    }

    /// <summary>
    /// The import methods differ from OpenModel in that they only hand the path back, leaving
    /// loading to the caller.
    /// </summary>
    public void ImportModel(StringDelegator callback)
    {
        var extensionFilters = new[]
        {
            new ExtensionFilter("Model Files", "io", "mo", "ldr", "mpd", "lxf", "lxfml"),
            new ExtensionFilter("All Files", "*"),
        };
        OpenFile(callback, extensionFilters);
    }

    public void ImportModelLDD(StringDelegator callback)
    {
        var extensionFilters = new[]
        {
            new ExtensionFilter("Model Files", "lxf", "lxfml"),
            new ExtensionFilter("All Files", "*"),
        };
        OpenFile(callback, extensionFilters);
    }

    public void ImportModelLDraw(StringDelegator callback)
    {
        var extensionFilters = new[]
        {
            new ExtensionFilter("Model Files", "ldr", "mpd"),
            new ExtensionFilter("All Files", "*"),
        };
        OpenFile(callback, extensionFilters);
    }

    public void ImportImage(StringDelegator callback)
    {
        var extensionFilters = new[]
        {
            new ExtensionFilter("Image Files", "png", "jpg", "jpeg", "bmp"),
            new ExtensionFilter("All Files", "*"),
        };
        OpenFile(callback, extensionFilters);
    }

    /// <summary>
    /// Used by all Export methods, ExportInstructionAsPdf and SaveAsDialog; callback fires only for
    /// a non-empty path, so cancelling calls nothing.
    /// </summary>
    private void SaveFile(StringDelegator callback, string startingDirectory, string defaultName, ExtensionFilter[] extensionFilters)
    {
        var shadow = _shadowPanelRoot.Create(10000);
        
        FileBrowserOpened?.Invoke();
        StandaloneFileBrowser.SaveFilePanelAsync("Save File", null, defaultName, extensionFilters, (path) =>
        {
            try
            {
                shadow.Dispose();
                Input.ResetInputAxes();
                GameWorld.OnApplicationFocus_static(true); 

                if (!string.IsNullOrEmpty(path) && callback != null)
                {
                    callback(path);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                FileBrowserClosed?.Invoke();
            }
        });
    }

    /// <summary>
    /// Used only by GetInputImagePath; callback receives the path exactly as the panel returns it,
    /// including null or empty on cancel, so the caller must test it.
    /// </summary>
    private void SaveFileCallback(StringDelegator callback, string startingDirectory, string defaultName, ExtensionFilter[] extensionFilters)
    {
        FileBrowserOpened?.Invoke();
        
        var shadow = _shadowPanelRoot.Create(10000);
        
        StandaloneFileBrowser.SaveFilePanelAsync("Save File", startingDirectory, defaultName, extensionFilters, (path) =>
        {
            try
            {
                shadow.Dispose();

                Input.ResetInputAxes();
                GameWorld.OnApplicationFocus_static(true);
                
                callback?.Invoke(path);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                FileBrowserClosed?.Invoke();
            }
        });
    }

    /// <summary>
    /// Both outputs are null when the loaded file has no path; for "/home/u/ship.lxfml" they become
    /// "/home/u" and "ship", with the extension dropped so the export filter can supply its own.
    /// </summary>
    private void ExtractDirectoryAndFileNameOfLoadedFile(out string directoryPath, out string filename)
    {
        filename = directoryPath = null;
        var file = _loadedFileService.LoadedFile;
        if (file.FilePath != null)
        {
            filename = System.IO.Path.GetFileNameWithoutExtension(file.FilePath);
            directoryPath = System.IO.Path.GetDirectoryName(file.FilePath);
        }
    }

    public void ExportAsLDraw(StringDelegator callback)
    {
        string filename, directoryname;
        ExtractDirectoryAndFileNameOfLoadedFile(out directoryname, out filename);

        var extensionFilters = new[]
        {
            new ExtensionFilter("Model Files", "ldr", "mpd"),
            new ExtensionFilter("All Files", "*"),
        };
        SaveFile(callback, directoryname, filename, extensionFilters);
    }

    public void ExportAsLxf(StringDelegator callback)
    {
        string filename, directoryname;
        ExtractDirectoryAndFileNameOfLoadedFile(out directoryname, out filename);

        var extensionFilters = new[]
        {
            new ExtensionFilter("Model Files", "lxfml"),
            new ExtensionFilter("All Files", "*"),
        };
        SaveFile(callback, directoryname, filename, extensionFilters);
    }

    public void ExportAsMosaic(StringDelegator callback)
    {
        string filename, directoryname;
        ExtractDirectoryAndFileNameOfLoadedFile(out directoryname, out filename);
        
        var extensionFilters = new[]
        {
            new ExtensionFilter("Mosaick Files", "mo"),
            new ExtensionFilter("All Files", "*"),
        };
        SaveFile(callback, directoryname, filename, extensionFilters);
    }

    public void ExportAsCollada(StringDelegator callback)
    {
        string filename, directoryname;
        ExtractDirectoryAndFileNameOfLoadedFile(out directoryname, out filename);

        var extensionFilters = new[]
        {
            new ExtensionFilter("Collada File", "dae"),
            new ExtensionFilter("All Files", "*"),
        };
        SaveFile(callback, directoryname, filename, extensionFilters);
    }

    public void ExportAsObj(StringDelegator callback)
    {
        string filename, directoryname;
        ExtractDirectoryAndFileNameOfLoadedFile(out directoryname, out filename);

        var extensionFilters = new[]
        {
            new ExtensionFilter("OBJ File", "obj"),
            new ExtensionFilter("All Files", "*"),
        };
        SaveFile(callback, directoryname, filename, extensionFilters);
    }

    /// <summary>
    /// ext must hold at least one entry, because ext[0] names the filter; for { "json", "txt" } the
    /// label is "json Files".
    /// </summary>
    public void OpenDialog(string title, string[] ext, string buttonText, StringDelegator callback)
    {
        var extensionFilters = new[]
        {
            new ExtensionFilter(ext[0] + " Files", ext),
            new ExtensionFilter("All Files", "*"),
        };

        OpenFile(callback, extensionFilters);
    }

    public void SaveAsDialog(string title, string[] ext, string buttonText, string defaultName, StringDelegator callback)
    {
        var extensionFilters = new[]
        {
            new ExtensionFilter(ext[0] + " Files", ext),
            new ExtensionFilter("All Files", "*"),
        };

        // defaultName is passed through as given, so the caller owns the proposed file name.
        SaveFile(callback, "", defaultName, extensionFilters);
    }

    public void ExportAsCSV(StringDelegator callback)
    {
        string filename, directoryname;
        ExtractDirectoryAndFileNameOfLoadedFile(out directoryname, out filename);

        // CSV and TSV appear as separate filters, so the chosen extension decides the format the
        // caller writes.
        var extensionFilters = new[]
        {
            new ExtensionFilter("CSV Files", "csv"),
            new ExtensionFilter("TSV Files", "tsv"),
            new ExtensionFilter("All Files", "*"),
        };
        SaveFile(callback, directoryname, filename, extensionFilters);
    }

    public void ExportAsXML(StringDelegator callback)
    {
        string filename, directoryname;
        ExtractDirectoryAndFileNameOfLoadedFile(out directoryname, out filename);

        var extensionFilters = new[]
        {
            new ExtensionFilter("XML Files", "xml"),
            new ExtensionFilter("All Files", "*"),
        };
        SaveFile(callback, directoryname, filename, extensionFilters);
    }

    public void ExportAsTSV(StringDelegator callback)
    {
        string filename, directoryname;
        ExtractDirectoryAndFileNameOfLoadedFile(out directoryname, out filename);
        
        var extensionFilters = new[]
        {
            new ExtensionFilter("TSV Files", "tsv"),
            new ExtensionFilter("All Files", "*"),
        };
        SaveFile(callback, directoryname, filename, extensionFilters);
    }

    /// <summary>
    /// The caller gets a ready PovConfig rather than a path; the path checks and the preference
    /// reads happen inside the SaveFile callback.
    /// </summary>
    public void ExportAsPovRay(PovConfigDelegator callback)
    {
        string filename, directoryname;
        ExtractDirectoryAndFileNameOfLoadedFile(out directoryname, out filename);
        
        var extensionFilters = new[]
        {
            new ExtensionFilter("POV Files", "pov"),
            new ExtensionFilter("All Files", "*"),
        };
        SaveFile((filePath) => {
            try
            {
                // Only two error kinds get a message box; any other non-NoError result returns
                // silently without calling callback.
                PovExporter.PovError res = PovExporter.CheckDirectory(filePath);
                if (res != PovExporter.PovError.NoError)
                {
                    if (res == PovExporter.PovError.TargetDirNotExist)
                    {
                        OkayWindow.Instantiate("The directory does not exist. Please check again.", "No such directory");
                    }
                    else if (res == PovExporter.PovError.TargetDirPermission)
                    {
                        OkayWindow.Instantiate("You don't have permission to save in this directory.", "Access Denied");
                    }
                    return;
                }

                var povPref = Preferences.Instance.PovrayPref;
                PovConfig povConf = new PovConfig();

                povConf.povPath = filePath;
                povConf.ImageFormat = ".pov";
                
                // Custom width and height replace the standard render size only when IsCustomSize
                // is set.
                if (RenderPref.Instance.IsCustomSize)
                {
                    povConf.ImageWidth = RenderPref.Instance.CustomWidth;
                    povConf.ImageHeight = RenderPref.Instance.CustomHeight;
                }
                else
                {
                    povConf.ImageWidth = RenderPref.Instance.ImageWidth;
                    povConf.ImageHeight = RenderPref.Instance.ImageHeight;
                }

                povConf.SetCameraSetting(null);
                povConf.RenderQuality = povPref.RenderQuality;
                povConf.SetDetails(povPref.IsUseLgeo, povPref.IsStudLogo,
                    povPref.ShadowSoftness, povPref.MaxTraceLevel);
                povConf.LightPositionType = povPref.LightPositionType;

                povConf.m_floorColor = RenderPref.Instance.Eyesight_FloorColor;

                // Exceptions from the config build or from callback are logged here, so the outer
                // SaveFile handler still reaches its finally and raises FileBrowserClosed.
                callback(povConf);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e); 
            }
        }, directoryname, filename, extensionFilters);
    }

    /// <summary>
    /// Keeps the extension in the default name: "renders/out.png" starts in "renders" proposing
    /// "out.png"; both PNG variants share the one png filter.
    /// </summary>
    public void GetInputImagePath(string path, RenderPref.ImageFormatT format, StringDelegator callback)
    {
        string directory = System.IO.Path.GetDirectoryName(path);
        string filename = System.IO.Path.GetFileName(path);

        ExtensionFilter[] extensionFilters;
        switch (format)
        {
            case RenderPref.ImageFormatT.PNG_8_BIT_RGBA:
            case RenderPref.ImageFormatT.PNG_16_BIT_RGBA:
                extensionFilters = new[] { new ExtensionFilter("PNG", "png") };
                break;
            case RenderPref.ImageFormatT.JPG:
                extensionFilters = new[] { new ExtensionFilter("JPEG", "jpg") };
                break;
            case RenderPref.ImageFormatT.BMP:
                extensionFilters = new[] { new ExtensionFilter("Bitmap", "bmp") };
                break;
            case RenderPref.ImageFormatT.GIF:
                extensionFilters = new[] { new ExtensionFilter("GIF", "gif") };
                break;
            case RenderPref.ImageFormatT.MP4:
                extensionFilters = new[] { new ExtensionFilter("MP4", "mp4") };
                break;
            case RenderPref.ImageFormatT.MOV:
                extensionFilters = new[] { new ExtensionFilter("MOV", "mov") };
                break;
            default:
                // Thrown before any panel opens, so no shadow is created and neither FileBrowser
                // event is raised.
                throw new ArgumentOutOfRangeException();
        }

        SaveFileCallback(callback, directory, filename, extensionFilters);
    }

    /// <summary>
    /// Unlike the file pickers, a cancel still calls callback, with null, so the caller always
    /// hears back once.
    /// </summary>
    public void GetInputImageFolder(string startingFolder, StringDelegator callback)
    {
        FileBrowserOpened?.Invoke();
        var shadow = _shadowPanelRoot.Create(10000);
        
        StandaloneFileBrowser.OpenFolderPanelAsync("Save Images", startingFolder, false, (paths) =>
        {
            try
            {
                shadow.Dispose();
                if (paths != null && paths.Length > 0 && !string.IsNullOrEmpty(paths[0]))
                {
                    callback(paths[0]);
                }
                else
                {
                    callback(null);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                // Here the input reset and focus call sit in the finally block, so they run even
                // when callback throws.
                Input.ResetInputAxes();
                GameWorld.OnApplicationFocus_static(true);
                FileBrowserClosed?.Invoke();
            }
        });
    }

    /// <summary>
    /// Only the chosen folder is returned; the caller decides the file names written into it, and a
    /// cancel calls nothing.
    /// </summary>
    public void ExportInstructionAsPng(string startingDirectory, StringDelegator callback)
    {
        FileBrowserOpened?.Invoke();
        
        var shadow = _shadowPanelRoot.Create(10000);
        
        StandaloneFileBrowser.OpenFolderPanelAsync("Export Instruction", startingDirectory, false, (paths) =>
        {
            try
            {
                shadow.Dispose();
                if (paths != null && paths.Length > 0 && !string.IsNullOrEmpty(paths[0]))
                {
                    callback(paths[0]);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                FileBrowserClosed?.Invoke();
            }
        });
    }

    /// <summary>
    /// Both the folder and the default name come from the caller rather than from the loaded file.
    /// </summary>
    public void ExportInstructionAsPdf(string startingDirectory, string defaultFileName, StringDelegator callback)
    {
        var extensionFilters = new[]
        {
            new ExtensionFilter("PDF Files", "pdf"),
            new ExtensionFilter("All Files", "*"),
        };
        SaveFile(callback, startingDirectory, defaultFileName, extensionFilters);
    }

    public void SelectInstructionBackgroundImage(StringDelegator callback)
    {
        var extensionFilters = new[]
        {
            new ExtensionFilter("Image Files", "png", "jpg", "jpeg", "bmp"),
            new ExtensionFilter("All Files", "*"),
        };
        OpenFile(callback, extensionFilters);
    }

    public void Start()
    {
        Current = this;
    }

    public void OnDestroy()
    {
        Current = null;
    }

    /// <summary>
    /// Static, so subscribers hear about panels opened by any instance; each panel method raises
    /// this once before showing its dialog.
    /// </summary>
    public static event Action FileBrowserOpened;
    /// <summary>
    /// Raised from every finally block, including after a logged exception, so subscribers can pair
    /// it with FileBrowserOpened.
    /// </summary>
    public static event Action FileBrowserClosed;
}

/// <summary>
/// Uses the blocking OpenFilePanel, so the frame waits until the dialog closes before the file is
/// read.
/// </summary>
[RequireComponent(typeof(Button))]
public class CanvasSampleOpenFileText : MonoBehaviour, IPointerDownHandler
{
    public string Title = "";
    public string FileName = "";
    public string Directory = "";
    public string Extension = "";
    public bool Multiselect = false;
    public Text output;

    public void OnPointerDown(PointerEventData eventData)
    {
    }

    private void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    private void OnClick()
    {
        var paths = StandaloneFileBrowser.OpenFilePanel(Title, Directory, Extension, Multiselect);
        if (paths.Length > 0) StartCoroutine(OutputRoutine(new System.Uri(paths[0]).AbsoluteUri));
    }

    private IEnumerator OutputRoutine(string url)
    {
        var loader = UnityEngine.Networking.UnityWebRequest.Get(url);
        // The using block disposes the request on both the error and the success exit of the
        // coroutine.
        using (loader)
        {
            yield return loader.SendWebRequest();
            // On a failed read the coroutine ends and output keeps its previous text.
            if (loader.isNetworkError || loader.isHttpError)
            {
                yield break;
            }
            else
            {
                output.text = loader.downloadHandler.text;
            }
        }
    }
}

[RequireComponent(typeof(Button))]
public class CanvasSampleSaveFileImage : MonoBehaviour, IPointerDownHandler
{
    private byte[] _textureBytes = null;
    
    /// <summary>
    /// Builds the image once at startup, a 100 by 100 solid red RGB24 texture, and keeps only its
    /// PNG bytes, so each save writes the same data.
    /// </summary>
    private void Awake()
    {
        var width = 100;
        var height = 100;
        var texture = new Texture2D(width, height, TextureFormat.RGB24, false);
        for (var x = 0; x < width; x++)
        {
            for (var y = 0; y < height; y++)
            {
                texture.SetPixel(x, y, Color.red);
            }
        }
        texture.Apply();
        _textureBytes = texture.EncodeToPNG();
        // The texture is destroyed right away because only the encoded bytes are needed afterward.
        Destroy(texture);
    }

    public string Title = "";
    public string Directory = "";
    public string FileName = "";
    public string Extension = "";

    public void OnPointerDown(PointerEventData eventData)
    {
    }

    private void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    public void OnClick()
    {
        var path = StandaloneFileBrowser.SaveFilePanel(Title, Directory, FileName, Extension);
        // An empty path means the dialog was cancelled, so nothing is written; File.WriteAllBytes
        // overwrites a file that already exists.
        if (!string.IsNullOrEmpty(path))
        {
            File.WriteAllBytes(path, _textureBytes);
        }
    }
}

[RequireComponent(typeof(Button))]
public class CanvasSampleSaveFileText : MonoBehaviour, IPointerDownHandler
{
    public string Title = "";
    public string Directory = "";
    public string FileName = "";
    public string Extension = "";
    /// <summary>
    /// Fixed text written on every save; File.WriteAllText replaces any existing contents of the
    /// chosen file.
    /// </summary>
    private string _data = "Example text created by StandaloneFileBrowser";

    public void OnPointerDown(PointerEventData eventData)
    {
    }

    private void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    public void OnClick()
    {
        var path = StandaloneFileBrowser.SaveFilePanel(Title, Directory, FileName, Extension);
        // The same cancel check as the image sample: an empty path skips the write.
        if (!string.IsNullOrEmpty(path))
        {
            File.WriteAllText(path, _data);
        }
    }
}
