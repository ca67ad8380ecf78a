/*
 * Runs photorealistic renders through an external renderer process and keeps a render queue that
 * is saved to disk. A direct render goes from DoRender to a worker thread in RunThread, which
 * builds a command line with CreateArgumentsString, waits for the process and moves its output to
 * the target path. CheckStatus later hands each finished or canceled RenderInfo to FinalizeRender
 * for cleanup. Queue items sit in a done list and a to-do list that share one index space, done
 * first, and CheckQueue moves the head of the to-do list one status step per call. The queue is
 * saved as a tab-separated "queue" file plus per-item .ldr, .info and .png files, presets go to a
 * separate "presets" file, and Initialize reloads both.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using PriviNex.Studio.Common;
using Cysharp.Threading.Tasks;
using Script.PriviNex.Analytics;
using Script.Services;
using Script.Services.ColladaExport;
using Studio.Application.Configuration;
using Studio.Application.Configuration.Path;
using Studio.Application.Services.Info;
using Studio.DataModel.Camera;
using UnityEngine;
using Zenject;
using Debug = UnityEngine.Debug;

/// <summary>
/// Zenject calls Initialize after construction and Dispose on teardown. The constructor publishes
/// the newest instance through the static Instance property, and RenderQueueFullList reads the
/// queue lists through that property rather than through this.
/// </summary>
public class RenderManager : IInitializable, System.IDisposable {
    /// <summary>
    /// Joined to the preset directory in the constructor to give the path that LoadPresets and
    /// SavePresets read and write.
    /// </summary>
    private const string presetFileName = "presets";
    /// <summary>
    /// Joined to the queue cache directory to give the index file. DeleteGarbageQueueData never
    /// removes that file.
    /// </summary>
    private const string renderQueueDataFileName = "queue";

    private readonly string _customColorSettingsPath;
    private readonly PovExporter_Factory _povExporterFactory;
    private readonly string _povRayRenderCachedDataPath;
    private readonly string _presetsFilePath;
    private readonly string _queueFilePath;
    private readonly string _renderPresetDirectory;

    /// <summary>
    /// A hexadecimal string of the hash of the Unity device identifier. It is only used inside the
    /// prefix that LdrawFileCopyForQueueRender gives to renamed submodels.
    /// </summary>
    private readonly string deviceUniqueIdentifier;

    // settable paths
    private readonly string _photorealisticRendererBinaryPath;
    private readonly string _photorealisticRendererDirectoryPath;

    private readonly ViewportsManager _viewportsManager;
    private readonly StudioPathInfoManager _studioPathInfoManager;
    private readonly ISystemInfoService _systemInfoService;
    private readonly Services.LDraw.Writer.ILDrawMpdFileWriter _mpdFileWriter;
    private readonly ILoadedFileService _loadedFileService;


    private IFeatureFlags _featureFlags;
    /// <summary>
    /// When non-empty, CreateArgumentsString appends this text verbatim after the format flags and
    /// before the settings file. Because the field is static, the text applies to every render.
    /// </summary>
    public static string testArgs = "";
    /// <summary>
    /// Camera presets keyed by name. LoadPresets rebuilds this dictionary from the presets file,
    /// and UpdatePresets and SavePresets write it back.
    /// </summary>
    public Dictionary<string, RenderCameraConfig> m_RendererConfigDic_Camera = new();

    /// <summary>
    /// Light and background presets keyed by name. Entries flagged IsSystemDefinedPreset stay in
    /// memory but SavePresets never writes them.
    /// </summary>
    public Dictionary<string, RenderBackgroundAndLightConfig> m_RendererConfigDic_Light =
        new();

    /// <summary>
    /// Direct renders that are in flight. DoRender adds to this list, FinalizeRender removes from
    /// it, and IsRendering reports whether it is non-empty.
    /// </summary>
    public List<RenderInfo> m_renderInfos = new();
    /// <summary>
    /// Items that ended as Finished or Canceled. In the combined index these occupy positions 0 to
    /// Count-1.
    /// </summary>
    public List<RenderQueueItem> m_renderQueueDone = new();
    /// <summary>
    /// Items waiting to render. Element 0 is the only one CheckQueue advances, and its combined
    /// index is m_renderQueueDone.Count.
    /// </summary>
    public List<RenderQueueItem> m_renderQueueToDo = new();
    /// <summary>
    /// Starts paused. Writes go through IsPaused so that onChangeQueuePaused fires.
    /// </summary>
    private bool m_isPaused = true;

    /// <summary>
    /// Output paths held by renders that are not yet done, checked by
    /// IsDupPathWithRendersInProgress. LoadQueue adds the paths of unfinished items, and
    /// FinalizeRender and DeleteQueueItems release them.
    /// </summary>
    public List<string> TargetFileNames = new();

    public RenderManager(
        string renderPresetDirectory,
        string renderQueueCacheDataDirectory,
        StudioPathInfoManager studioPathInfoManager,
        ViewportsManager viewportsManager,
        StudioPath.PhotorealisticRendererDirectory photorealisticRendererDirectoryPath,
        StudioPath.PhotorealisticRendererBinary photorealisticRendererBinaryPath,
        StudioPath.CustomColorSettings customColorSettingPath,
        IPovRayApplicationPaths povRayApplicationPaths,
        PovExporter_Factory povExporterFactory,
        IFeatureFlags featureFlags,
        ISystemInfoService systemInfoService,
        Services.LDraw.Writer.ILDrawMpdFileWriter mpdFileWriter,
        ILoadedFileService loadedFileService
    ) {
        // The delegate fields are still null at this point, so the change event raised by this
        // assignment reaches no listener.
        IsPaused = true;
        EditingQueueItem = null;

        // ToString("X") turns the int hash into uppercase hex, for example 255 becomes "FF". A
        // negative hash prints as its two's-complement hex.
        deviceUniqueIdentifier = SystemInfo.deviceUniqueIdentifier.GetHashCode().ToString("X");
        _renderPresetDirectory = renderPresetDirectory;
        RenderQueueCachedDataDirectory = renderQueueCacheDataDirectory;
        _povRayRenderCachedDataPath = povRayApplicationPaths.TempRenderDataPath;
        _povExporterFactory = povExporterFactory;


        _presetsFilePath = Path.Combine(_renderPresetDirectory, presetFileName);
        _queueFilePath = Path.Combine(RenderQueueCachedDataDirectory, renderQueueDataFileName);

        _studioPathInfoManager = studioPathInfoManager;
        _viewportsManager = viewportsManager;
        _photorealisticRendererDirectoryPath = photorealisticRendererDirectoryPath.Path;
        _photorealisticRendererBinaryPath = photorealisticRendererBinaryPath.Path;
        _customColorSettingsPath = customColorSettingPath.Path;

        _featureFlags = featureFlags;

        _systemInfoService = systemInfoService;
        _mpdFileWriter = mpdFileWriter;
        _loadedFileService = loadedFileService;

        // Assigned last, so the static accessor exposes only a fully initialised instance.
        Instance = this;
    }

    public static RenderManager Instance { get; private set; }
    public string RenderQueueCachedDataDirectory { get; }

    /// <summary>
    /// The setter raises onChangeQueuePaused on every write, even when the value does not change.
    /// ShouldShowQueueDone raises its event only on a real change.
    /// </summary>
    public bool IsPaused {
        get => m_isPaused;
        set {
            m_isPaused = value;
            onChangeQueuePaused?.Invoke();
        }
    }

    /// <summary>
    /// Records that the queue was paused for an instance-mode switch. CheckAndResume_PauseQueueBy
    /// resumes the queue only when both this flag and IsQueuePausedByFileLoad are false.
    /// </summary>
    public bool IsQueuePausedByInsMode { get; set; }
    public bool IsQueuePausedByFileLoad { get; set; }
    public RenderQueueItem EditingQueueItem { get; set; }

    /// <summary>
    /// The value is stored in RenderPref.Instance rather than in a field. Writing the current value
    /// again returns early and raises no event.
    /// </summary>
    public bool ShouldShowQueueDone {
        get => RenderPref.Instance.ShouldShowQueueDone;
        set {
            if (RenderPref.Instance.ShouldShowQueueDone == value) {
                return;
            }

            RenderPref.Instance.ShouldShowQueueDone = value;
            if (onChangeShouldShowQueueDone != null) {
                onChangeShouldShowQueueDone();
            }
        }
    }

    /// <summary>
    /// Returns a new list, done items first and then to-do items, so its indexes match
    /// GetQueueItem. Callers may change the returned list without touching the queue.
    /// </summary>
    public List<RenderQueueItem> RenderQueueFullList() {
        var result = new List<RenderQueueItem>();
        result.AddRange(Instance.m_renderQueueDone);
        result.AddRange(Instance.m_renderQueueToDo);
        return result;
    }

    /// <summary>
    /// Returns true when the path is already held by a pending render. Passing the item's own
    /// current path as dupCheckExcludeStr means re-checking an unchanged path is not reported. Both
    /// comparisons are exact, case-sensitive string matches.
    /// </summary>
    public bool IsDupPathWithRendersInProgress(string imagePath, string dupCheckExcludeStr = null) {
        if (dupCheckExcludeStr != null && dupCheckExcludeStr.Equals(imagePath)) {
            return false;
        }

        return TargetFileNames.Contains(imagePath);
    }


    #region RenderManager.Render

    /// <summary>
    /// Signature shared by the four notification delegates below. They are invoked directly on
    /// whichever thread changed the queue.
    /// </summary>
    public delegate void VoidDelegate();

    public VoidDelegate onChangeQueueList;
    public VoidDelegate onChangeQueuePaused;
    public VoidDelegate onChangeQueueProgress;
    public VoidDelegate onChangeShouldShowQueueDone;

    /// <summary>
    /// Marks the info as started and registers it before the worker thread exists, so IsRendering
    /// is already true when this returns. The outcome arrives later through renderInfo.status,
    /// which CheckStatus polls.
    /// </summary>
    public void DoRender(RenderInfo renderInfo, bool openRenderedResult = true) {
        renderInfo.status = RenderStatus.RenderStarted;
        renderInfo.errorCode = RenderErrorCode.None;
        renderInfo.isThreadAbortedByUser = false;

        m_renderInfos.Add(renderInfo);

        // RunThread derives the output image path from daeFile, so the renderer writes its image
        // into this same directory.
        Directory.CreateDirectory(Path.GetDirectoryName(renderInfo.daeFile));
        {
            // Logging the GPU details is only diagnostic. The catch keeps a failing SystemInfo
            // query from stopping the render.
            try {
                if (renderInfo.config.IsUsingGPU) {
                    Debug.Log(
                        "Graphic Device Info" +
                        "\ndevID: " + SystemInfo.graphicsDeviceID
                        + "\nvendor: " + SystemInfo.graphicsDeviceVendor
                        + "\nvendorID: " + SystemInfo.graphicsDeviceVendorID
                        + "\ndevName: " + SystemInfo.graphicsDeviceName
                        + "\ndevType: " + SystemInfo.graphicsDeviceType
                        + "\ndevVersion: " + SystemInfo.graphicsDeviceVersion
                        + "\nmemory: " + SystemInfo.graphicsMemorySize
                        + "\nmultiThreaded: " + SystemInfo.graphicsMultiThreaded
                        + "\nshaderLevel: " + SystemInfo.graphicsShaderLevel);
                }
            } catch (System.Exception e) {
                Debug.LogException(e);
            }
        }

        // The thread is stored on the info so that FinalizeRender can abort it if the render is
        // still running.
        var thread = new Thread(() => RunThread(renderInfo, openRenderedResult));
        renderInfo.thread = thread;
        thread.Start();
    }

    /// <summary>
    /// Runs on the worker thread and reports only through fields on renderInfo. Every exception
    /// after the process is set up is caught here. The early return for a missing binary leaves
    /// finishedAt unset.
    /// </summary>
    public void RunThread(RenderInfo renderInfo, bool openRenderedResult) {
        renderInfo.startedAt = System.DateTime.UtcNow;

        string daeFilePath = renderInfo.daeFile;
        // Only the extension changes. For example, "/cache/job.dae" with an image format whose
        // extension is ".png" becomes "/cache/job.png".
        string imageFilePath = Path.ChangeExtension(renderInfo.daeFile, RenderPref.GetFileExtension(renderInfo.config.ImageFormat));

        string fileName = _photorealisticRendererBinaryPath;
        // GetDirectoryName drops the last path segment. "/app/renderer/" gives "/app/renderer",
        // while "/app/renderer" gives "/app".
        string workingDirectory = Path.GetDirectoryName(_photorealisticRendererDirectoryPath);

        var p = new System.Diagnostics.Process();
        {
            var si = p.StartInfo;
            si.WorkingDirectory = workingDirectory;
            si.FileName = fileName;
            // A missing executable ends the render as Canceled with RendererNotFound, before any
            // process is created.
            if (!File.Exists(si.FileName)) {
                renderInfo.errorCode = RenderErrorCode.RendererNotFound;
                renderInfo.status = RenderStatus.Canceled;
                return;
            }

            si.UseShellExecute = true;
            si.RedirectStandardOutput = false;
            si.RedirectStandardError = false;
            // Only queue items run with a hidden window. Direct renders keep the default window
            // style.
            if (renderInfo.config.IsQueueItem) {
                si.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            }

            si.Arguments = CreateArgumentsString(renderInfo, daeFilePath, imageFilePath);

            Debug.Log("FileName: " + si.FileName + "\nArguments: " + si.Arguments);

            // wait for non-blocking export
            while (PovHelper.IsModelLoadingForRender()) {
            }

            // Everything from Start to the file moves sits inside one try, so the catch also
            // handles the abort that FinalizeRender raises on this thread.
            try {
                p.OutputDataReceived += OutputHandler;
                p.ErrorDataReceived += OutputHandler;
                p.EnableRaisingEvents = true;

                renderInfo.rendererProcess = p;

                p.Start();
                // PriorityClass can only be set on a started process, so it has to come after
                // Start.
                p.PriorityClass = RenderPref.Instance.ProcessPriority;

                // Blocks the worker thread until the renderer exits, so the exit-code checks below
                // see the final result.
                p.WaitForExit();

                // Exit code 0 means success and triggers the output handling. Code 1 cancels
                // without an error code. Any other code cancels with RendererError.
                if (p.ExitCode == 0) {
                    var config = renderInfo.config;
                    // Only the two RGBA PNG formats produce one file per frame. A GIF animation
                    // yields a single file and goes through the single-image branch.
                    bool shouldSaveAsSerialImages = (config.ImageFormat == RenderPref.ImageFormatT.PNG_8_BIT_RGBA
                                                     || config.ImageFormat == RenderPref.ImageFormatT.PNG_16_BIT_RGBA);

                    if (config.IsAnim && shouldSaveAsSerialImages) {
                        string animImagesDirectoryPath = Path.GetDirectoryName(imageFilePath);
                        string foreachItemFilePrefix = Path.GetFileNameWithoutExtension(imageFilePath);
                        string foreachIdemFileExt = Path.GetExtension(imageFilePath);

                        // In the per-frame case, targetFile is used as a directory, and the frames
                        // are renamed into it with the prefix "anim_".
                        string targetDirectoryPath = renderInfo.targetFile;
                        string targetFilePrefix = "anim_";

                        Directory.CreateDirectory(targetDirectoryPath);

                        // copy files
                        Debug.Log(Path.Combine(animImagesDirectoryPath, $"{foreachItemFilePrefix}##{foreachIdemFileExt}") + " -> " + Path.Combine(targetDirectoryPath, $"{targetFilePrefix}##{foreachIdemFileExt}"));

                        // The pattern matches the job name followed by anything. With output
                        // "job.png", the frame "job0012.png" yields "0012" and moves to
                        // "anim_0012.png". "job.png" itself leaves an empty suffix, fails the int
                        // parse and is skipped.
                        foreach (var foreachFilePath in Directory.GetFiles(animImagesDirectoryPath, (foreachItemFilePrefix + "*" + foreachIdemFileExt))) {
                            var number = Path.GetFileNameWithoutExtension(foreachFilePath).Substring(foreachItemFilePrefix.Length);
                            int intNumber = 0;
                            if (int.TryParse(number, out intNumber)) {
                                string targetFilePath = Path.Combine(targetDirectoryPath,
                                    $"{targetFilePrefix}{number}{foreachIdemFileExt}");
                                // File.Move throws when the destination exists, so an older frame
                                // with the same number is deleted first.
                                if (File.Exists(targetFilePath)) {
                                    File.Delete(targetFilePath);
                                }

                                File.Move(foreachFilePath, targetFilePath);
                            }
                        }

                        // open the output directory
                        if (openRenderedResult) {
                            // Opens the frame directory in the operating system's default handler.
                            // This happens only when the caller asked to see the result.
                            System.Diagnostics.Process.Start(targetDirectoryPath);
                        }

                        renderInfo.status = RenderStatus.Finished;
                    } else {
                        // If the renderer exited with 0 but wrote no file, the render is Canceled
                        // without an error code.
                        if (File.Exists(imageFilePath)) {
                            if (File.Exists(renderInfo.targetFile)) {
                                File.Delete(renderInfo.targetFile);
                            }

                            Directory.CreateDirectory(Path.GetDirectoryName(renderInfo.targetFile));
                            File.Move(imageFilePath, renderInfo.targetFile);

                            if (openRenderedResult) {
                                System.Diagnostics.Process.Start(renderInfo.targetFile);
                            }

                            renderInfo.status = RenderStatus.Finished;
                        } else {
                            renderInfo.status = RenderStatus.Canceled;
                        }
                    }
                } else if (p.ExitCode == 1) {
                    // Exit code 1 is treated as a cancellation without an error, so FinalizeRender
                    // shows no error dialog.
                    renderInfo.status = RenderStatus.Canceled;
                } else {
                    renderInfo.errorCode = RenderErrorCode.RendererError;
                    renderInfo.status = RenderStatus.Canceled;
                }
            } catch (System.Exception e) {
                // FinalizeRender sets isThreadAbortedByUser before aborting. A user abort
                // therefore resets the status to None with no error, while any other exception
                // becomes RendererError.
                if (renderInfo.isThreadAbortedByUser) {
                    renderInfo.errorCode = RenderErrorCode.None;
                    renderInfo.status = RenderStatus.None;
                } else {
                    renderInfo.errorCode = RenderErrorCode.RendererError;
                    renderInfo.status = RenderStatus.Canceled;
                }

                Debug.Log(e);
            }
        }

        // Stamped on every path that reaches the end of the method, whether it succeeded, failed
        // or was aborted.
        renderInfo.finishedAt = System.DateTime.UtcNow;
    }


    /// <summary>
    /// Builds the prefix the renderer uses for its log files and creates the log directory. For
    /// example, "/tmp/job.dae" gives "&lt;cache&gt;/log/log_job.dae_".
    /// </summary>
    private string GetLogPathPrefix(string daeFilePath) {
        string dirPath = Path.Combine(_studioPathInfoManager.PhotoRealisticRendererCachedDataDirectory, "log/");
        Directory.CreateDirectory(dirPath);
        var fileName = Path.GetFileName(daeFilePath);
        return dirPath + "log_" + fileName + "_";
    }

    /// <summary>
    /// Builds the renderer command line. It starts with fixed flags, then device, size and sample
    /// flags, then ground, transparency and lighting flags, then the input and output paths and
    /// format flags. It ends with bare file arguments: extra test arguments, the settings file, the
    /// studio-set XML when a ground is shown, and the custom colour file.
    /// </summary>
    public string CreateArgumentsString(RenderInfo renderInfo, string daeFilePath, string imageFilePath) {
        var telbevexConfig = renderInfo.config;

        // The camera rotation feeds the light or environment rotation when LightFollowsCamera is
        // set. The else branch below replaces it with a rotated copy.
        Quaternion cameraFwd = renderInfo.CameraInformation.rotation;

        var sb = new StringBuilder();

        // These flags appear in every command line regardless of configuration.
        sb.Append(
            "--daewindingorder clockwise --autoexit --device-occupation 5 --dae-overlap-tolerant");

        // The GPU setting selects between the CUDA and CPU device arguments.
        if (telbevexConfig.IsUsingGPU) {
            sb.Append(" --device CUDA");
        } else {
            sb.Append(" --device CPU");
        }

        // Queue items also get --background, which matches the hidden window RunThread sets for
        // them.
        if (renderInfo.config.IsQueueItem) {
            sb.Append(" --background");
        }

        // GetLogPathPrefix has already created the log directory. Creating it again from the
        // prefix's parent is harmless because CreateDirectory ignores a directory that exists.
        var logPathPrefix = GetLogPathPrefix(daeFilePath);
        Directory.CreateDirectory(Path.GetDirectoryName(logPathPrefix));
        // On Windows, forward slashes become backslashes, so "C:/c/log/log_a.dae_" is passed as
        // "C:\c\log\log_a.dae_".
        if (_systemInfoService.IsWindows()) {
            logPathPrefix = logPathPrefix.Replace("/", "\\");
        }

        sb.Append(" --logpath \"" + logPathPrefix + "\"");

        // Animation renders frames 1 through Anim_FrameEnd() at Anim_FPS.
        if (telbevexConfig.IsAnim) {
            sb.Append("  --animation --frame-sub 1 --frame-end " + telbevexConfig.Anim_FrameEnd() + " --fps " + telbevexConfig.Anim_FPS);
        }

        sb.Append(" --width " + telbevexConfig.ImageWidth +
                  " --height " + telbevexConfig.ImageHeight);
        sb.Append(" --samples " + telbevexConfig.Samples);

        // A shown ground always sends its RGB colour as parameter 0. The shadow-catching ground is
        // added only when the render has not asked to turn the ground off. A grey colour of 0.5
        // gives --param 0 "0.5 0.5 0.5".
        if (telbevexConfig.IsShowGround) {
            if (!renderInfo.shouldTurnOffGround) {
                sb.Append(" --shadow-ground");
            }

            sb.Append(" --param 0 \"" + telbevexConfig.GroundColor.r + " " +
                      telbevexConfig.GroundColor.g +
                      " " + telbevexConfig.GroundColor.b + "\"");
        }

        // With a transparent background, the shadow ground is added only when IsShowShadowGround
        // is set and the ground is not turned off for this render.
        if (telbevexConfig.IsTransBg) {
            sb.Append(" --transparent");
            if (telbevexConfig.IsShowShadowGround && !renderInfo.shouldTurnOffGround) {
                sb.Append(" --shadow-ground");
            }
        }

        // Copied to a local because the default-light branch scales it without changing the
        // config.
        float lightIntensity = telbevexConfig.LightIntensity;
        Debug.Log("telbevexConfig.IsUsingDefaultLight=" + telbevexConfig.IsUsingDefaultLight + " " +
                  false);
        // The default-light branch uses a named preset. With a transparent background it adds a
        // white environment at 0.2 times the unscaled intensity and lowers the light to 0.6 times,
        // otherwise 0.7 times. For example, intensity 2 gives an environment of 0.4 and a light of
        // 1.2.
        if (telbevexConfig.IsUsingDefaultLight) {
            sb.Append(" --defaultlight" + " --preset " + telbevexConfig.DefaultLightPreset);

            if (telbevexConfig.IsTransBg) {
                sb.Append(" --env-red " + 1 + " --env-green " + 1 +
                          " --env-blue " + 1 + " --env-intensity " + 0.2f * lightIntensity);
                sb.Append(" --alpha-adjust");
                lightIntensity *= 0.6f;
            } else {
                lightIntensity *= 0.7f;
            }

            // The camera yaw is taken off a copy of telbevexConfig.LightRotY, so the config is left
            // unchanged and each call for the same config passes the same rotation.
            float lightRotY = telbevexConfig.LightRotY;
            // Subtracts the camera's yaw in degrees. For example, LightRotY 10 with a camera yaw
            // of 30 passes --light-rotz -20.
            if (telbevexConfig.LightFollowsCamera) {
                Vector3 cameraEuler = (toEulerAngleXZY(cameraFwd)) * Mathf.Rad2Deg;
                lightRotY += -cameraEuler.y;
            }

            // Angles within 0.001 of zero are left off the command line, so the renderer keeps its
            // own default for them.
            if (!Vertex.FastApproximately(telbevexConfig.LightRotX, 0, 0.001f)) {
                sb.Append(" --light-rotx " + telbevexConfig.LightRotX);
            }

            if (!Vertex.FastApproximately(lightRotY, 0, 0.001f)) {
                sb.Append(" --light-rotz " + lightRotY);
            }

            // Always sent, carrying the intensity after the transparency scaling above.
            sb.Append(" --light-intensity " + lightIntensity);
        } else {
            // The environment-map branch turns the preset lights off with NO_LIGHT and lights the
            // scene from HdrName at HdrIntensity.
            sb.Append(" --defaultlight --preset NO_LIGHT");

            sb.Append(" --env-map \"" + telbevexConfig.HdrName + "\" --env-intensity " + telbevexConfig.HdrIntensity);

            if (!telbevexConfig.IsTransBg) {
                sb.Append(" --transparent");
            }

            // The total starts at zero so that the configured X and Y offsets still apply when the
            // light does not follow the camera.
            Vector3 totalRotation = Vector3.zero;
            if (telbevexConfig.LightFollowsCamera) {
                // Before the Euler angles are taken, the camera rotation is turned 180° about Z,
                // then 180° about Y, then tilted -20° about X. Quaternion products apply right to
                // left.
                cameraFwd = Quaternion.AngleAxis(-20, Vector3.right) *
                            Quaternion.AngleAxis(180, Vector3.up) *
                            Quaternion.AngleAxis(180, Vector3.forward) * cameraFwd;
                // toEulerAngleXZY returns radians, so the result is converted to degrees before it
                // is added.
                totalRotation += toEulerAngleXZY(cameraFwd) * Mathf.Rad2Deg;
            }

            if (!Vertex.FastApproximately(telbevexConfig.LightRotX, 0, 0.001f)) {
                totalRotation.x += telbevexConfig.LightRotX;
            }

            if (!Vertex.FastApproximately(telbevexConfig.LightRotY, 0, 0.001f)) {
                totalRotation.y += telbevexConfig.LightRotY;
            }

            // The axes are remapped for the renderer. The x angle goes to --env-rotx, the negated
            // y angle to --env-rotz and the negated z angle to --env-roty.
            sb.Append(" --env-rotx " + totalRotation.x + " --env-rotz " + -totalRotation.y +
                      " --env-roty " + -totalRotation.z);
        }

        // The input and output paths are quoted so that paths containing spaces stay single
        // arguments.
        sb.Append(" --daefile \"" + daeFilePath + "\" --output \"" + imageFilePath + "\"");


        // Only 16-bit PNG and GIF need a format flag. Every other format is sent without one.
        if (telbevexConfig.ImageFormat == RenderPref.ImageFormatT.PNG_16_BIT_RGBA) {
            sb.Append(" --img-format png-rgba16");
        } else if (telbevexConfig.ImageFormat == RenderPref.ImageFormatT.GIF) {
            sb.Append(" --anim-format gif-paletten");
        }

        if (!string.IsNullOrEmpty(testArgs)) {
            sb.Append(" " + testArgs);
        }

        // A null result from GetSettingFileName adds nothing, so the renderer runs with no
        // settings file.
        var settingFileName = GetSettingFileName();
        if (!string.IsNullOrEmpty(settingFileName)) {
            sb.Append(" " + settingFileName);
        }

        // Added as a bare file name, and only when a ground is shown.
        if (telbevexConfig.IsShowGround) {
            sb.Append(" LEGO_StudioSet.xml");
        }

        // The custom colour file goes last, and only if it exists on disk.
        if (File.Exists(_customColorSettingsPath)) {
            sb.Append(" \"" + _customColorSettingsPath + "\"");
        }

        return sb.ToString();
    }

    /// <summary>
    /// Chooses the settings XML passed to the renderer. It takes the highest-numbered
    /// "settings_vN.xml" in the renderer directory, then lets the official-colour feature flag
    /// override that choice. Only when nothing has been chosen does it fall back to "settings.xml"
    /// in the parent of the directory path. Returns null when none of these apply.
    /// </summary>
    internal string GetSettingFileName() {
        var dirPath = _photorealisticRendererDirectoryPath;
        string result = null;

        int currentSettingsNum = -1;
        string prefix = "settings_v";
        string ext = ".xml";
        // File names come from the text after the last forward slash of each returned path.
        foreach (var path in Directory.GetFiles(dirPath)) {
            int slash = path.LastIndexOf("/");
            string fileName = path.Substring(slash + 1);
            if (fileName.StartsWith(prefix) && fileName.EndsWith(ext)) {
                int settingsNumber;
                // Extracts the text between the prefix and ".xml" and compares it as a number.
                // "settings_v3.xml" gives Substring(10, 1), which is "3". v10 beats v9, although
                // v9 sorts later as text.
                if (int.TryParse(fileName.Substring(prefix.Length, fileName.Length - prefix.Length - ext.Length), out settingsNumber)) {
                    if (settingsNumber > currentSettingsNum) {
                        currentSettingsNum = settingsNumber;
                        result = fileName;
                    }
                }
            }
        }

        // When the flag is on, this name replaces any versioned match.
        if (_featureFlags.GetFlag(OptionalFeature.OfficialColorChange)) {
            // non versioned xml, with modified color
            result = "settings_official_colors.xml";
        }

        // The fallback is checked only when neither step above produced a name.
        if (result == null && File.Exists(Path.Combine(Path.GetDirectoryName(_photorealisticRendererDirectoryPath), "settings.xml"))) {
            result = "settings.xml";
        }

        return result;
    }

    // https://answers.unity.com/questions/1001252/whats-the-order-of-euler-angles-that-unity-uses.html
    private static Vector3 toEulerAngleXZY(Quaternion q) {
        // Builds the rotation matrix of q and reads the angles back in radians. The returned x is
        // the angle from atan2(m21, m11), y is from atan2(m02, m00), and z is asin(-m01). The
        // identity quaternion gives m01 = 0 and returns (0, 0, 0).
        Matrix4x4 M = Matrix4x4.TRS(Vector3.zero, q, Vector3.one);
        double th_z, th_y, th_x;

        // When m01 reaches ±1 the first two angles can no longer be separated, so y is fixed at 0
        // and the whole turn is put into the x component.
        if (M.m01 < 1.0f) {
            if (M.m01 > -1.0f) {
                // Reached only when m01 lies strictly between -1 and 1, so asin receives a valid
                // argument.
                th_x = System.Math.Asin(-M.m01);
                th_z = System.Math.Atan2(M.m21, M.m11);
                th_y = System.Math.Atan2(M.m02, M.m00);
            } else // m01 == -1
            {
                // m01 = -1 fixes that angle at +90°.
                th_x = System.Math.PI / 2.0f;
                th_z = -System.Math.Atan2(-M.m20, M.m22);
                th_y = 0;
            }
        } else // m01 == +1
        {
            // m01 = +1 fixes that angle at -90°.
            th_x = -System.Math.PI / 2.0f;
            th_z = System.Math.Atan2(-M.m20, M.m22);
            th_y = 0;
        }

        // The components are reordered, so the caller's x, y and z are the z, y and x angles
        // computed above.
        return new Vector3((float)th_z, (float)th_y, (float)th_x);
    }

    /// <summary>
    /// Converts a quaternion to roll about x, pitch about y and yaw about z, in radians, using the
    /// usual atan2 and asin formulas.
    /// </summary>
    private static Vector3 toEulerAngle_wiki(Quaternion q) {
        // roll (x-axis rotation)
        var sinr = 2.0 * (q.w * q.x + q.y * q.z);
        var cosr = 1.0 - 2.0 * (q.x * q.x + q.y * q.y);
        var roll = System.Math.Atan2(sinr, cosr);

        // pitch (y-axis rotation)
        var sinp = 2.0 * (q.w * q.y - q.z * q.x);
        double pitch;
        // Rounding can push sinp slightly past ±1, where asin would return NaN. In that case the
        // pitch is fixed at ±π/2 with the sign of sinp.
        if (System.Math.Abs(sinp) >= 1) {
            pitch = (double)(sinp > 0 ? 1 : -1) * System.Math.PI / 2.0; // use 90 degrees if out of range
        } else {
            pitch = System.Math.Asin(sinp);
        }

        // yaw (z-axis rotation)
        var siny = 2.0 * (q.w * q.z + q.x * q.y);
        var cosy = 1.0 - 2.0 * (q.y * q.y + q.z * q.z);
        var yaw = System.Math.Atan2(siny, cosy);
        return new Vector3((float)roll, (float)pitch, (float)yaw);
    }


    /// <summary>
    /// Logs each non-empty line of process output. An empty or null line marks the end of the
    /// stream or a blank line and is ignored.
    /// </summary>
    static void OutputHandler(object sendingProcess,
        System.Diagnostics.DataReceivedEventArgs e) {
        if (!string.IsNullOrEmpty(e.Data)) {
            Debug.Log(e.Data);
        }
    }

    /// <summary>
    /// Collects finished and canceled infos first and finalizes them afterwards, because
    /// FinalizeRender removes entries from m_renderInfos and changing a list while iterating over
    /// it throws.
    /// </summary>
    public void CheckStatus() {
        var removeTargets = new List<RenderInfo>();

        foreach (var info in m_renderInfos) {
            if (info.status == RenderStatus.Finished
                || info.status == RenderStatus.Canceled) {
                removeTargets.Add(info);
            }
        }

        foreach (var info in removeTargets) {
            FinalizeRender(info);
        }
    }

    public bool IsRendering() {
        return m_renderInfos.Count > 0;
    }

    /// <summary>
    /// Finishes one direct render. It optionally reports analytics, then shows an error dialog for
    /// non-queue renders, releases the reserved target path, and stops the thread and process if
    /// they are still running. It then deletes or sets aside the intermediate files and unregisters
    /// the info.
    /// </summary>
    public void FinalizeRender(RenderInfo info, bool report = true) {
        if (report) {
            var parameter = info.GetInfoStr();
            EventTrackingHelper.Instance.ReportRenderImage(parameter[0], parameter[1], parameter[2]);
        }

        // The error code is read before anything else runs, so the cleanup below can choose
        // between deleting and keeping files.
        RenderErrorCode error = info.errorCode;

        // Codes with no case in the switch, including RendererNotFound, leave the message empty.
        if (error != RenderErrorCode.None) {
            var message = "";
            switch (error) {
                case RenderErrorCode.TargetDirNotExist:
                    message = "Target directory does not exist. (" +
                              Path.GetDirectoryName(info.targetFile) + ")";
                    break;
                case RenderErrorCode.ColladaNotExist:
                    message = ("Data file for render is missing.");
                    break;
                case RenderErrorCode.RendererError:
                    message = ("An error occurred while rendering.");
                    break;
                case RenderErrorCode.ImageNotFound:
                    message = ("An error occurred while image saving.");
                    break;
            }

            if (!info.config.IsQueueItem) {
                OkayWindow.Instantiate(message, "Render Image Error");
            }
        }

        // Queue items keep their reservation unless they finished, so a canceled queued output
        // still counts as taken. Non-queue renders always release it.
        if (!info.config.IsQueueItem || info.status == RenderStatus.Finished) {
            if (TargetFileNames.Contains(info.targetFile))
                TargetFileNames.Remove(info.targetFile);
        }

        // Thread Abort
        try {
            // The flag is set before Abort so that the catch in RunThread sees a user abort and
            // resets the status to None instead of reporting an error.
            var thread = info.thread;
            if (thread != null) {
                if (thread.IsAlive) {
                    info.isThreadAbortedByUser = true;
                    thread.Abort("UserReset");
                }
            }

            info.thread = null;
        } catch (System.Exception e) {
            Debug.Log(e);
        }

        // Process Close
        try {
            var rendererProcess = info.rendererProcess;
            if (rendererProcess != null) {
                // Only a process that is still running is asked to close and then killed. Any
                // exception is logged, and the reference is still cleared when nothing throws.
                if (!rendererProcess.HasExited) {
                    rendererProcess.CloseMainWindow();
                    rendererProcess.Kill();
                    rendererProcess.Close();
                }
            }

            info.rendererProcess = null;
        } catch (System.Exception e) {
            Debug.Log(e);
        }

        try {
            var removeTargets = new List<string>();
            if (File.Exists(info.daeFile)) {
                removeTargets.Add(info.daeFile);
            }

            // serial images
            string serialImagePrefixer = ColladaExportJobUtility.GetFileNamePrefixForImage(info.daeFile);
            // Adds the serial frame images beside the data file whose names start with the prefix
            // that ColladaExportJobUtility derives from daeFile.
            removeTargets.AddRange(Directory.GetFiles(Path.GetDirectoryName(info.daeFile), serialImagePrefixer + "*.png"));

            // After a renderer error, the files are renamed with ".back" instead of deleted, so
            // "job.dae" becomes "job.dae.back". A Move or Delete that throws stops the loop,
            // leaving the remaining files untouched.
            if (error == RenderErrorCode.RendererError) {
                foreach (var foreachFilePath in removeTargets) {
                    File.Move(foreachFilePath, foreachFilePath + ".back");
                }
            } else {
                foreach (var foreachFilePath in removeTargets) {
                    File.Delete(foreachFilePath);
                }
            }
        } catch (System.Exception e) {
            Debug.Log(e);
        }

        // Unregistering happens last, so IsRendering stays true until the cleanup above has run.
        if (m_renderInfos.Contains(info)) {
            m_renderInfos.Remove(info);
        }
    }

    // vertical fov, render image width, height -> horizontal fov
    public static float GetHFov(float verticalFov, int imageWidth,
        int imageHeight) {
        // Computes hfov = 2·atan(tan(vfov/2)·width/height) in degrees. For example, 60° at
        // 1920x1080 gives tan 30° ≈ 0.577, times 1.778 ≈ 1.026, atan ≈ 45.8°, so about 91.5°.
        return (float)(Mathf.Rad2Deg * 2 * System.Math.Atan(
            System.Math.Tan(Mathf.Deg2Rad * (verticalFov / 2.0)) * imageWidth /
            imageHeight));
    }

    #endregion

    #region RenderManager.RenderQueue

    /// <summary>
    /// Acts only if the queue is running. In that case it pauses, returns the current item to the
    /// front, and sets both pause-reason flags. If the queue was already paused, both flags are
    /// cleared, so a pause started by the user is never resumed by CheckAndResume_PauseQueueBy.
    /// </summary>
    public void PauseQueueByInsMode() {
        var should_changed = !IsPaused;
        if (should_changed) {
            CancelCurrentQueueItem(true);
        }

        IsQueuePausedByInsMode = should_changed;
        IsQueuePausedByFileLoad = should_changed;
    }

    /// <summary>
    /// Same as PauseQueueByInsMode, but it records or clears only the file-load flag.
    /// </summary>
    public void PauseQueueByFileLoad() {
        var should_changed = !IsPaused;
        if (should_changed) {
            CancelCurrentQueueItem(true);
        }

        IsQueuePausedByFileLoad = should_changed;
    }

    /// <summary>
    /// Un-pausing only raises onChangeQueuePaused. The next CheckQueue call starts work again.
    /// </summary>
    public void CheckAndResume_PauseQueueBy() {
        if (!IsQueuePausedByInsMode && !IsQueuePausedByFileLoad) {
            IsPaused = false;
        }
    }

    /// <summary>
    /// Rebuilds the queue from the index file. Each line is "ldrPath&lt;TAB&gt;status", with the
    /// .info and .png files beside the .ldr. Lines whose .ldr or .info is missing are skipped.
    /// Enum.Parse throws on an unknown status name outside the per-item try, which ends LoadQueue
    /// and reaches Initialize's catch.
    /// </summary>
    public void LoadQueue() {
        if (!File.Exists(_queueFilePath))
            return;

        string strDoc = "";
        using (var sr = new StreamReader(_queueFilePath)) {
            strDoc = sr.ReadToEnd();
        }

        // Empty lines, including the one after the final newline, are skipped below.
        var lines = strDoc.Split('\n');
        for (int i = 0; i < lines.Count(); i++) {
            var line = lines[i];
            if (string.IsNullOrEmpty(line))
                continue;

            var list = line.Split('\t');
            if (list.Count() < 2)
                continue;

            // The queue file names only the .ldr. The .info and .png paths are derived by swapping
            // its extension.
            var ldrFilePath = list[0];
            var infoFilePath = Path.ChangeExtension(list[0], ".info");
            var imageFilePath = Path.ChangeExtension(list[0], ".png");
            if (!File.Exists(ldrFilePath) || !File.Exists(infoFilePath))
                continue;

            string mode;
            string contents;
            // Any saved status other than None, Canceled or Finished was interrupted mid-work, so
            // it is restored as Canceled.
            var status = (RenderStatus)System.Enum.Parse(typeof(RenderStatus), list[1]);

            switch (status) {
                case RenderStatus.None:
                case RenderStatus.Canceled:
                    break;
                case RenderStatus.Finished:
                    break;
                default:
                    status = RenderStatus.Canceled;
                    break;
            }

            RenderQueueItem queueItem;
            try {
                using (var sr = new StreamReader(infoFilePath)) {
                    // The format mirrors FlushInfo: the first line holds the renderer mode, and
                    // the rest is the serialised config. An item with empty contents is skipped.
                    mode = sr.ReadLine();
                    contents = sr.ReadToEnd();

                    if (string.IsNullOrEmpty(contents)) {
                        continue;
                    }
                }

                // "Eyesight" rebuilds a RenderInfo, "PovRay" rebuilds a PovConfig through the
                // exporter factory, and any other mode skips the line. Unfinished items re-reserve
                // their output path.
                if (mode.Equals("Eyesight")) {
                    var info = new RenderInfo(contents);

                    queueItem = new RenderQueueItem(info);

                    if (status != RenderStatus.Finished) {
                        TargetFileNames.Add(info.targetFile);
                    }
                } else if (mode.Equals("PovRay")) {
                    // The exporter is created through the factory, the same way ResetQueueItem
                    // recreates it later.
                    var povConf = new PovConfig(contents);

                    queueItem = new RenderQueueItem(_povExporterFactory.Create(povConf));

                    if (status != RenderStatus.Finished) {
                        TargetFileNames.Add(povConf.filePath);
                    }
                } else {
                    continue;
                }
            } catch {
                // A config that fails to parse or build drops only that line. The rest of the file
                // still loads.
                continue;
            }

            queueItem.QueueItemStatus = status;
            queueItem.LDrawFilePath = ldrFilePath;
            // The .ldr already exists on disk, so the item can move past Ready without waiting for
            // a new copy.
            queueItem.IsLdrawCopied = true;

            // Same hook as in AddQueueItem: a status change that asks for a flush rewrites the
            // index file.
            queueItem.onChangeStatus += shouldFlush => {
                if (shouldFlush) {
                    FlushQueue();
                }
            };

            // A 2x2 placeholder that LoadImage resizes on success. A missing or unreadable .png is
            // logged and the placeholder stays as the thumbnail.
            var texture = new Texture2D(2, 2);
            {
                try {
                    var bytes = File.ReadAllBytes(imageFilePath);
                    texture.LoadImage(bytes);
                } catch (System.Exception e) {
                    Debug.LogException(e);
                }
            }
            queueItem.CachedTexture = texture;

            // Restored canceled items land in the done list, so only items saved as None go back
            // to waiting.
            if (status == RenderStatus.Finished
                || status == RenderStatus.Canceled) {
                m_renderQueueDone.Add(queueItem);
            } else {
                m_renderQueueToDo.Add(queueItem);
            }
        }
    }

    #endregion

    #region RenderManager.LightAndBackground

    /// <summary>
    /// Reads "kind&lt;TAB&gt;name&lt;TAB&gt;data" lines. A kind of "light" fills the light
    /// dictionary and any other kind fills the camera dictionary. Both dictionaries are cleared
    /// only when the file exists, so a missing file keeps the in-memory presets.
    /// </summary>
    public void LoadPresets() {
        if (!File.Exists(_presetsFilePath))
            return;

        m_RendererConfigDic_Light.Clear();
        m_RendererConfigDic_Camera.Clear();

        string strDoc = "";
        using (var sr = new StreamReader(_presetsFilePath)) {
            strDoc = sr.ReadToEnd();
        }

        // Later lines with the same name overwrite earlier ones, because the dictionaries are
        // written through the indexer.
        var lines = strDoc.Split('\n');
        for (int i = 0; i < lines.Count(); i++) {
            var line = lines[i];
            if (string.IsNullOrEmpty(line))
                continue;

            var list = line.Split('\t');
            if (list.Count() < 2)
                continue;

            var daeFile = list[0];
            var name = list[1];
            if (daeFile == "light") {
                m_RendererConfigDic_Light[name] =
                    new RenderBackgroundAndLightConfig(list[2]);
            } else {
                m_RendererConfigDic_Camera[name] =
                    new RenderCameraConfig(list[2]);
            }
        }
    }

    /// <summary>
    /// Each update rewrites the whole presets file rather than appending one line.
    /// </summary>
    public void UpdatePresets(string name, RenderBackgroundAndLightConfig config) {
        m_RendererConfigDic_Light[name] = config;
        SavePresets();
    }

    public void UpdatePresets(string name, RenderCameraConfig config) {
        m_RendererConfigDic_Camera[name] = config;
        SavePresets();
    }

    /// <summary>
    /// First ensures the directory and file exist, and gives up if that fails. It then overwrites
    /// the file with every user light preset and every camera preset, using each config's ToString
    /// as the data column.
    /// </summary>
    public void SavePresets() {
        try {
            if (!File.Exists(_presetsFilePath)) {
                Directory.CreateDirectory(_renderPresetDirectory);
                using (File.Create(_presetsFilePath)) {
                }
            }
        } catch (System.Exception e) {
            Debug.Log(e);
            return;
        }

        try {
            using (var sw = new StreamWriter(_presetsFilePath, false)) {
                foreach (var preset in m_RendererConfigDic_Light) {
                    // System-defined light presets are left out, so after the next load only user
                    // presets come from the file.
                    if (preset.Value.IsSystemDefinedPreset) {
                        continue;
                    }

                    sw.WriteLine("light\t{0}\t{1}", preset.Key, preset.Value);
                }

                foreach (var preset in m_RendererConfigDic_Camera) {
                    sw.WriteLine("camera\t{0}\t{1}", preset.Key, preset.Value);
                }
            }
        } catch (System.Exception e) {
            Debug.Log(e);
        }
    }

    #endregion

    #region RenderManager.RenderQueue

    public bool IsExistQueueDone() {
        return m_renderQueueDone.Count > 0;
    }

    public bool IsExistQueueToDo() {
        return m_renderQueueToDo.Count > 0;
    }

    /// <summary>
    /// Resolves a combined index. With 3 done and 2 to-do items, index 4 returns
    /// m_renderQueueToDo[1], and index 5 or any negative index returns null.
    /// </summary>
    public RenderQueueItem GetQueueItem(int index) {
        if (index < 0) {
            return null;
        }

        if (index < m_renderQueueDone.Count) {
            return m_renderQueueDone[index];
        }

        index -= m_renderQueueDone.Count;
        if (index < m_renderQueueToDo.Count) {
            return m_renderQueueToDo[index];
        }

        return null;
    }

    /// <summary>
    /// The inverse of GetQueueItem, returning -1 for an item in neither list. With 3 done items,
    /// to-do item 0 has index 3.
    /// </summary>
    public int GetQueueItemIndex(RenderQueueItem item) {
        if (m_renderQueueDone.Contains(item)) {
            return m_renderQueueDone.IndexOf(item);
        }

        if (m_renderQueueToDo.Contains(item)) {
            return m_renderQueueDone.Count + m_renderQueueToDo.IndexOf(item);
        }

        return -1;
    }

    /// <summary>
    /// Returns the fraction still waiting. For example, 1 to-do and 3 done gives 0.25. With both
    /// lists empty, the float division yields NaN.
    /// </summary>
    public float GetQueueProgress() {
        return (float)m_renderQueueToDo.Count /
               (m_renderQueueToDo.Count + m_renderQueueDone.Count);
    }

    /// <summary>
    /// Returns an item to its initial state. A PovRay item gets a new exporter built from the same
    /// config, so no status from the previous run carries over.
    /// </summary>
    private void ResetQueueItem(RenderQueueItem queueItem) {
        queueItem.QueueItemStatus = RenderStatus.None;
        queueItem.IsRenderInputFormatCreated = false;

        if (queueItem.PovExporter != null) {
            queueItem.PovExporter = _povExporterFactory.Create(queueItem.PovExporter.conf);
        }
    }

    /// <summary>
    /// Acts on the head of the to-do list. A user cancel pauses the queue, stops any export or
    /// render through MenuHandler, and puts the item back at the front reset to None. Otherwise the
    /// item is marked Canceled and a forced CheckQueue moves it into the done list even while
    /// paused.
    /// </summary>
    public void CancelCurrentQueueItem(bool userCancel = false) {
        if (m_renderQueueToDo.Count == 0) {
            return;
        }

        if (userCancel) {
            IsPaused = true;
        }

        var queueItem = m_renderQueueToDo[0];
        switch (queueItem.QueueItemStatus) {
            case RenderStatus.DataExportStarted:
                MenuHandler.Current.StopPrepareQueueItem(queueItem);
                break;
            case RenderStatus.RenderStarted:
                MenuHandler.Current.StopRenderQueueItem(queueItem);
                break;
        }

        // MoveQueueItemToFirst also calls ResetQueueItem, so a user-canceled item starts again
        // from None.
        if (userCancel) {
            MoveQueueItemToFirst(queueItem);
        } else {
            queueItem.QueueItemStatus = RenderStatus.Canceled;
            CheckQueue(true);
        }
    }

    /// <summary>
    /// Names the item's .ldr after the data file's base name inside the queue cache directory, and
    /// draws a 92x86 thumbnail into a .png beside it. It then appends and resets the item and
    /// starts the asynchronous LDraw copy. Until that copy finishes, CheckQueue holds the item at
    /// Ready.
    /// </summary>
    public void AddQueueItem(RenderQueueItem queueItem) {
        var daeFile = queueItem.RenderInfo != null
            ? queueItem.RenderInfo.daeFile
            : queueItem.PovExporter.conf.povPath;

        var ldrFilePath = Path.Combine(RenderQueueCachedDataDirectory,
            Path.GetFileNameWithoutExtension(daeFile) + ".ldr");

        Directory.CreateDirectory(RenderQueueCachedDataDirectory);
        queueItem.LDrawFilePath = ldrFilePath;

        queueItem.onChangeStatus += shouldFlush => {
            if (shouldFlush) {
                FlushQueue();
            }
        };


        // When the render window is open, its preview draws the thumbnail. Otherwise the current
        // viewport camera renders it.
        if (RenderImageWindow.Current != null) {
            RenderImageWindow.Current.m_preview.CreateQueueItemTexture(queueItem, 92, 86);
        } else {
            // Without a viewport, the camera stays null. The bounding-box overlay is hidden only
            // while the thumbnail is drawn.
            Camera targetCamera = null;
            if (_viewportsManager.CurrentViewport != null) {
                targetCamera = _viewportsManager.CurrentViewport.ViewportCameraRig.RaycastCamera;
                _viewportsManager.CurrentViewport.ViewportCameraRig.BoundingBoxDrawer.enabled = false;
            }

            var rt = RenderTextureGenerator.generateRenderTexture(92, 86, 8, 24, FilterMode.Trilinear);

            CameraControlInfo cameraControlInfo = null;
            if (_viewportsManager.CurrentViewport != null) {
                cameraControlInfo = new CameraControlInfo();
                _viewportsManager.CurrentViewport.ViewportCameraRig.OrbitControl.exportTo(cameraControlInfo);
            }

            // For Eyesight items, a transparent background uses Color.clear and any other uses the
            // ground colour. For other items, a disabled floor uses Color.clear and an enabled one
            // uses the floor colour.
            var backgroundColor = queueItem.RendererType == RenderPref.RendererT.Eyesight
                ? queueItem.RenderInfo.config.IsTransBg ? Color.clear : queueItem.RenderInfo.config.GroundColor
                : !queueItem.PovExporter.conf.m_floor
                    ? Color.clear
                    : queueItem.PovExporter.conf.m_floorColor;

            var texture = RenderTextureWorld.Current.RenderToTexture(backgroundColor, rt, targetCamera);

            // The render texture is released once RenderToTexture has returned the texture read
            // from it.
            rt.Release();

            if (_viewportsManager.CurrentViewport != null) {
                _viewportsManager.CurrentViewport.ViewportCameraRig.BoundingBoxDrawer.enabled = true;
            }

            // The thumbnail shares the .ldr base name, which LoadQueue and DeleteQueueItems rely
            // on when they rebuild or remove it.
            var path = Path.ChangeExtension(queueItem.LDrawFilePath, ".png");
            try {
                var png = texture.EncodeToPNG();
                Stream stream = File.OpenWrite(path);
                stream.Write(png, 0, png.Length);
                stream.Close();
                queueItem.CachedTexture = texture;
            } catch (System.Exception e) {
                Debug.LogError(e);
            }
        }


        // Added before ResetQueueItem so that the item is already in the queue when its status
        // returns to None.
        m_renderQueueToDo.Add(queueItem);
        ResetQueueItem(queueItem);

        // Fire-and-forget call: AddQueueItem returns before the .ldr and .info files exist.
        LdrawFileCopyForQueueRender(queueItem).Forget();
        onChangeQueueList?.Invoke();
        onChangeQueueProgress?.Invoke();
    }


    /// <summary>
    /// Resolves every index to an item before removing anything, so removals cannot shift indexes
    /// still to be read. Each item's target path is released, its .ldr, .info and .png files are
    /// deleted, and the index file is rewritten.
    /// </summary>
    public void DeleteQueueItems(List<int> indexListToDelete) {
        var targetIndexList = new List<int>(indexListToDelete);
        // Cancelling the running head moves it to the end of the done list, so every combined
        // index still points at the same item. With 2 done items and to-do [A, B], deleting index
        // 2 first moves A to done[2], and index 2 then still selects A.
        if (targetIndexList.Contains(m_renderQueueDone.Count)) {
            CancelCurrentQueueItem();
        }

        var deleteTargetListDone = new List<RenderQueueItem>();
        var deleteTargetListToDo = new List<RenderQueueItem>();
        // Indexes are not checked, so one beyond the combined count throws from the to-do list
        // lookup.
        for (int i = 0; i < targetIndexList.Count; i++) {
            var index = targetIndexList[i];
            RenderQueueItem queueItem;

            if (index < m_renderQueueDone.Count) {
                queueItem = m_renderQueueDone[index];
                deleteTargetListDone.Add(queueItem);
            } else {
                queueItem = m_renderQueueToDo[index - m_renderQueueDone.Count];
                deleteTargetListToDo.Add(queueItem);
            }

            // Eyesight items release their target file path. Other items release the exporter
            // config's file path.
            if (queueItem.RenderInfo != null) {
                TargetFileNames.Remove(queueItem.RenderInfo.targetFile);
            } else {
                TargetFileNames.Remove(queueItem.PovExporter.conf.filePath);
            }
        }

        // Delete failures in the done loop are logged. The to-do loop below ignores them silently.
        for (int i = 0; i < deleteTargetListDone.Count; i++) {
            var ldrPath = deleteTargetListDone[i].LDrawFilePath;
            var paths = new[] {
                ldrPath,
                Path.ChangeExtension(ldrPath, ".info"),
                Path.ChangeExtension(ldrPath, ".png")
            };

            foreach (var path in paths) {
                try {
                    if (File.Exists(path)) {
                        File.Delete(path);
                    }
                } catch (System.Exception e) {
                    Debug.LogException(e);
                }
            }

            m_renderQueueDone.Remove(deleteTargetListDone[i]);
        }

        for (int i = 0; i < deleteTargetListToDo.Count; i++) {
            var ldrPath = deleteTargetListToDo[i].LDrawFilePath;
            var paths = new[] {
                ldrPath,
                Path.ChangeExtension(ldrPath, ".info"),
                Path.ChangeExtension(ldrPath, ".png")
            };

            foreach (var path in paths) {
                try {
                    if (File.Exists(path)) {
                        File.Delete(path);
                    }
                } catch { }
            }

            m_renderQueueToDo.Remove(deleteTargetListToDo[i]);
        }


        if (deleteTargetListDone.Count + deleteTargetListToDo.Count > 0) {
            if (onChangeQueueProgress != null) {
                onChangeQueueProgress();
            }
        }

        // Rewrites the index file so that deleted items do not come back on the next LoadQueue.
        FlushQueue();

        if (onChangeQueueList != null) {
            onChangeQueueList();
        }

        if (onChangeQueueProgress != null) {
            onChangeQueueProgress();
        }
    }

    /// <summary>
    /// Only Finished items are removed. Canceled items stay in the done list.
    /// </summary>
    public void DeleteCompleted() {
        var indexListToDelete = new List<int>();
        for (int i = 0; i < m_renderQueueDone.Count; i++) {
            if (m_renderQueueDone[i].QueueItemStatus != RenderStatus.Finished) {
                continue;
            }

            indexListToDelete.Add(i);
        }

        DeleteQueueItems(indexListToDelete);
    }

    /// <summary>
    /// Every combined index is included, so a running head item is canceled before the deletion.
    /// </summary>
    public void DeleteAll() {
        var all = RenderQueueFullList();
        var indexListToDelete = new List<int>();

        for (int i = 0; i < all.Count; i++) {
            indexListToDelete.Add(i);
        }

        DeleteQueueItems(indexListToDelete);
    }

    /// <summary>
    /// Does nothing if the item is already done. The index file is flushed before the queue pauses,
    /// and the queue pauses once the to-do list is empty.
    /// </summary>
    public void MoveQueueItemToDone(RenderQueueItem queueItem) {
        if (m_renderQueueDone.Contains(queueItem)) {
            return;
        }

        m_renderQueueDone.Add(queueItem);
        m_renderQueueToDo.Remove(queueItem);

        FlushQueue();

        if (m_renderQueueToDo.Count == 0) {
            IsPaused = true;
            Debug.Log("IsPaused on complete");
        }

        if (onChangeQueueList != null) {
            onChangeQueueList();
        }

        if (onChangeQueueProgress != null) {
            onChangeQueueProgress();
        }
    }

    /// <summary>
    /// Removes the item from whichever list holds it, appends it to the to-do list reset to None,
    /// and raises the change events. It does not rewrite the index file.
    /// </summary>
    public void MoveQueueItemToLast(RenderQueueItem queueItem) {
        if (m_renderQueueDone.Contains(queueItem)) {
            m_renderQueueDone.Remove(queueItem);
        } else {
            m_renderQueueToDo.Remove(queueItem);
        }

        m_renderQueueToDo.Add(queueItem);
        ResetQueueItem(queueItem);

        if (onChangeQueueList != null) {
            onChangeQueueList();
        }

        if (onChangeQueueProgress != null) {
            onChangeQueueProgress();
        }
    }

    /// <summary>
    /// Unlike MoveQueueItemToLast, the status is set through SetQueueItemStatus and the PovRay
    /// exporter is not recreated. The index file is flushed once after the loop.
    /// </summary>
    public void MoveQueueItemsToLast(List<RenderQueueItem> list) {
        for (int i = 0; i < list.Count; i++) {
            var queueItem = list[i];
            if (m_renderQueueDone.Contains(queueItem)) {
                m_renderQueueDone.Remove(queueItem);
            } else {
                m_renderQueueToDo.Remove(queueItem);
            }

            m_renderQueueToDo.Add(queueItem);
            queueItem.SetQueueItemStatus(RenderStatus.None, false);
            queueItem.IsRenderInputFormatCreated = false;
        }

        FlushQueue();

        if (onChangeQueueList != null) {
            onChangeQueueList();
        }

        if (onChangeQueueProgress != null) {
            onChangeQueueProgress();
        }
    }

    /// <summary>
    /// Putting the item at index 0 makes it the next one CheckQueue works on. No flush happens
    /// here.
    /// </summary>
    public void MoveQueueItemToFirst(RenderQueueItem queueItem) {
        if (m_renderQueueDone.Contains(queueItem)) {
            m_renderQueueDone.Remove(queueItem);
        } else {
            m_renderQueueToDo.Remove(queueItem);
        }

        m_renderQueueToDo.Insert(0, queueItem);
        ResetQueueItem(queueItem);

        if (onChangeQueueList != null) {
            onChangeQueueList();
        }

        if (onChangeQueueProgress != null) {
            onChangeQueueProgress();
        }
    }

    /// <summary>
    /// Moves the given to-do items, in list order, to just after the drop target. A null target, or
    /// a target not in the to-do list, drops them at the front. Items in the list that are only in
    /// the done list are ignored.
    /// </summary>
    public void MoveQueueItems(List<RenderQueueItem> list, RenderImage_QueueItemMeta itemMeta) {
        var targetQueueItem = itemMeta == null
            ? null
            : itemMeta.RenderQueueItem;

        // When the target is one of the moved items, the last item before it that is not being
        // moved becomes the anchor. With to-do [A, B, C, D], list [B, D] and target D, the anchor
        // is C, and the result is [A, C, B, D].
        if (targetQueueItem != null && list.Contains(targetQueueItem)) {
            int targetIndex = m_renderQueueToDo.IndexOf(targetQueueItem);
            targetQueueItem = null;

            // The loop keeps overwriting targetQueueItem, so the last match before targetIndex
            // wins. If there is no match, it stays null and the items go to the front.
            for (int i = 0; i < targetIndex; i++) {
                if (!list.Contains(m_renderQueueToDo[i])) {
                    targetQueueItem = m_renderQueueToDo[i];
                }
            }
        }

        // The items are removed first, so the anchor's index is read from the shortened list
        // before they are inserted after it.
        var removedList = new List<RenderQueueItem>();
        for (int i = 0; i < list.Count(); i++) {
            if (m_renderQueueToDo.Contains(list[i])) {
                removedList.Add(list[i]);
                m_renderQueueToDo.Remove(list[i]);
            }
        }

        // Inserting at index + i keeps the moved items in their list order, one after another.
        int index = targetQueueItem == null
            ? 0
            : m_renderQueueToDo.IndexOf(targetQueueItem) + 1;
        for (int i = 0; i < removedList.Count(); i++) {
            m_renderQueueToDo.Insert(index + i, removedList[i]);
        }

        FlushQueue();

        if (onChangeQueueList != null) {
            onChangeQueueList();
        }

        if (onChangeQueueProgress != null) {
            onChangeQueueProgress();
        }
    }


    /// <summary>
    /// Writes the current model to the item's .ldr as a multi-part file with the active model first
    /// and every submodel renamed to a unique lowercase name. It then writes the .info and sets
    /// IsLdrawCopied. A failure at either step marks the item Canceled and leaves IsLdrawCopied
    /// false.
    /// </summary>
    private async UniTaskVoid LdrawFileCopyForQueueRender(RenderQueueItem queueItem)  {
        // A one-millisecond delay, so the file writing runs after AddQueueItem has already
        // returned.
        await UniTask.Delay(1);

        Directory.CreateDirectory(RenderQueueCachedDataDirectory);
        {
            try {
                using var sw = new StreamWriter(queueItem.LDrawFilePath, false, Encoding.UTF8);

                var loadedFile = _loadedFileService.LoadedFile;
                {
                    // The active model is added first so that it becomes SubModels[0], which the
                    // rename map below treats as the main model.
                    var compatibleFile = new LDrawFile();
                    {
                        compatibleFile.AddSubModel(loadedFile.ActiveModel);
                        foreach (var subModel in loadedFile.SubModels) {
                            if (subModel != loadedFile.ActiveModel) {
                                compatibleFile.AddSubModel(subModel);
                            }
                        }
                    }

                    var renameMapping = new Dictionary<string, string>();
                    {
                        // The prefix joins the device hash and the local time to a ten-thousandth
                        // of a second, lowercased, so names from different queue items do not
                        // collide.
                        var prefix = string.Format("s_{0}_{1:yyyyMd_hhmmssffff}_", deviceUniqueIdentifier, System.DateTime.Now).ToLower();
                        int counter = 0;

                        // The main model always takes counter 0, the name prefix + "0".
                        renameMapping.Add(compatibleFile.SubModels[0].FileName.ToLower(), prefix + counter++);

                        // submodels
                        foreach (var subModel in compatibleFile.SubModels) {
                            foreach (var simpleStep in subModel.Steps) {
                                foreach (var primitive in simpleStep.SubPrimitives) {
                                    // Every distinct submodel name referenced by a part, compared
                                    // in lowercase, takes the next counter in the order it is
                                    // first seen. Repeated references reuse the first mapping.
                                    if (primitive is LDrawPart part && part.Model.IsSubModel) {
                                        var key = part.PartName.ToLower();
                                        string newName;
                                        if (!renameMapping.TryGetValue(key, out newName)) {
                                            renameMapping.Add(key, prefix + counter++);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The rename map is handed to the writer so that both the submodel headers and
                    // the part references in the output use the new names.
                    var writeOption = new Services.LDraw.Writer.LDrawFileWriteOptions {
                        IncludeStudioPartData = true,
                        WriteWithPriviNexIds = false,
                        FileNameConversionMap = renameMapping,
                    };
                    _mpdFileWriter.Write(compatibleFile, sw, writeOption);
                }
            } catch {
                // Once the item is Canceled, CheckQueue never prepares it and moves it to the done
                // list.
                queueItem.QueueItemStatus = RenderStatus.Canceled;
                return;
            }
        }

        try {
            // Written after the .ldr, because LoadQueue only accepts an item whose .ldr and .info
            // both exist.
            FlushInfo(queueItem);
        } catch {
            queueItem.QueueItemStatus = RenderStatus.Canceled;
            return;
        }

        // Set last, so CheckQueue's Ready step waits until both files are complete.
        queueItem.IsLdrawCopied = true;
    }

    /// <summary>
    /// Writes the .info beside the .ldr. The first line is "Eyesight" or "PovRay" and the rest is
    /// the config's ToString, which LoadQueue parses back.
    /// </summary>
    public void FlushInfo(RenderQueueItem queueItem) {
        using (var sw = new StreamWriter(
                   Path.ChangeExtension(queueItem.LDrawFilePath, ".info"))) {
            if (queueItem.RenderInfo != null) {
                sw.WriteLine("Eyesight");
                sw.Write(queueItem.RenderInfo.ToString());
            } else {
                sw.WriteLine("PovRay");
                sw.Write(queueItem.PovExporter.conf.ToString());
            }
        }
    }

    /// <summary>
    /// Creates the index file and its directory if needed, then overwrites it with one
    /// "ldrPath&lt;TAB&gt;status" line per item in combined order. Returns false if any step
    /// throws.
    /// </summary>
    public bool FlushQueue() {
        try {
            if (!File.Exists(_queueFilePath)) {
                Directory.CreateDirectory(RenderQueueCachedDataDirectory);
                using (File.Create(_queueFilePath)) {
                }
            }
        } catch (System.Exception e) {
            Debug.LogException(e);
            return false;
        }

        bool success = false;
        try {
            // Opening the writer with append false truncates the file, so removed items disappear
            // from it.
            using (var sw = new StreamWriter(_queueFilePath, false)) {
                var modelList = RenderQueueFullList();
                for (var i = 0; i < modelList.Count; i++) {
                    sw.WriteLine(modelList[i].LDrawFilePath + "\t" +
                                 modelList[i].QueueItemStatus.ToString());
                }
            }

            success = true;
        } catch (System.Exception e) {
            Debug.LogException(e);
        }

        return success;
    }


    /// <summary>
    /// Advances the head of the to-do list by at most one status step per call: None, Ready,
    /// DataExportStarted, RenderStarted, then Finished or Canceled. force skips only the pause
    /// check.
    /// </summary>
    public void CheckQueue(bool force = false) {
        if (!force && IsPaused) {
            return;
        }

        if (m_renderQueueToDo.Count == 0) {
            return;
        }

        var queueItem = m_renderQueueToDo[0];
        bool isRenderInfo = queueItem.RenderInfo != null;

        // Each case waits for its condition and returns if it is not met yet, so repeated calls
        // move the item forward once export and render report progress.
        switch (queueItem.QueueItemStatus) {
            case RenderStatus.None: {
                    // The item being edited stays at None and is not started until editing ends.
                    if (EditingQueueItem == queueItem) {
                        break;
                    }

                    queueItem.QueueItemStatus = RenderStatus.Ready;
                    break;
                }

            case RenderStatus.Ready: {
                    // Waits for LdrawFileCopyForQueueRender before export begins.
                    if (!queueItem.IsLdrawCopied) {
                        break;
                    }

                    MenuHandler.Current.DoPrepareQueueItem(queueItem);
                    queueItem.QueueItemStatus = RenderStatus.DataExportStarted;
                    break;
                }

            case RenderStatus.DataExportStarted: {
                    // IsRenderInputFormatCreated is set outside this method once export has
                    // produced the renderer input, and ResetQueueItem clears it again.
                    if (!queueItem.IsRenderInputFormatCreated) {
                        break;
                    }

                    MenuHandler.Current.DoRenderQueueItem(queueItem);
                    queueItem.QueueItemStatus = RenderStatus.RenderStarted;
                    break;
                }

            case RenderStatus.RenderStarted: {
                    // The item takes its final status from its RenderInfo or PovRay exporter once
                    // that reports Finished or Canceled.
                    if (isRenderInfo) {
                        if (queueItem.RenderInfo.status == RenderStatus.Finished
                            || queueItem.RenderInfo.status == RenderStatus.Canceled) {
                            queueItem.QueueItemStatus = queueItem.RenderInfo.status;
                        }
                    } else {
                        if (queueItem.PovExporter.Status == PovExporter.PovStatus.Finished
                            || queueItem.PovExporter.Status == PovExporter.PovStatus.Canceled) {
                            queueItem.QueueItemStatus = queueItem.PovExporter.Status == PovExporter.PovStatus.Finished
                                ? RenderStatus.Finished
                                : RenderStatus.Canceled;
                        }
                    }

                    break;
                }

            case RenderStatus.Finished:
            // Once the last to-do item finishes, ShouldShowQueueDone is set so that listeners
            // switch to the completed list.
            case RenderStatus.Canceled: {
                    MoveQueueItemToDone(queueItem);

                    if (!IsExistQueueToDo()) {
                        ShouldShowQueueDone = true;
                    }

                    break;
                }
        }
    }

    #endregion

    #region RenderManager.Other

    /// <summary>
    /// A running queue is paused with its current item returned to the front before the temporary
    /// files and orphaned queue files are deleted.
    /// </summary>
    public void terminate() {
        if (!IsPaused) {
            CancelCurrentQueueItem(true);
        }

        DeleteRenderTempFiles();
        DeleteGarbageQueueData();
    }

    /// <summary>
    /// Deletes only the files directly inside each directory, leaving subdirectories. Each failure
    /// is logged and the rest continue.
    /// </summary>
    private void DeleteRenderTempFiles() {
        // clean up certain directories best effort
        List<string> directoriesForDeletion = new ();
        directoriesForDeletion.Add(_povRayRenderCachedDataPath);
        directoriesForDeletion.Add(_studioPathInfoManager.PhotoRealisticRendererCachedDataDirectory);

        // The cached-data directory itself is already listed above, and this adds its "logs"
        // subdirectory.
        directoriesForDeletion.Add(Path.Combine(_studioPathInfoManager.PhotoRealisticRendererCachedDataDirectory, "logs"));

        foreach (var eachDirectory in directoriesForDeletion) {
            if (Directory.Exists(eachDirectory)) {
                foreach (var filePath in Directory.GetFiles(eachDirectory)) {
                    try {
                        File.Delete(filePath);
                    } catch (System.Exception e) {
                        Debug.Log(e);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Keeps the index file and every file whose base name matches a queued item's .ldr, and
    /// deletes the rest. An item at "/q/abc.ldr" protects abc.ldr, abc.info and abc.png.
    /// </summary>
    private void DeleteGarbageQueueData() {
        if (!Directory.Exists(RenderQueueCachedDataDirectory))
            return;

        var fullModelList = RenderQueueFullList();
        var normalLdrList = new HashSet<string>();

        for (int i = 0; i < fullModelList.Count(); i++) {
            if (string.IsNullOrEmpty(fullModelList[i].LDrawFilePath))
                continue;

            var fileName =
                Path.GetFileNameWithoutExtension(fullModelList[i].LDrawFilePath);
            if (string.IsNullOrEmpty(fileName)) {
                continue;
            }

            normalLdrList.Add(fileName);
        }

        var files = Directory.GetFiles(RenderQueueCachedDataDirectory);
        for (int i = 0; i < files.Count(); i++) {
            // An exact string comparison, so the index file is skipped only when its path is
            // spelled the same way as _queueFilePath.
            if (files[i].Equals(_queueFilePath))
                continue;

            if (normalLdrList.Contains(Path.GetFileNameWithoutExtension(files[i])))
                continue;

            try {
                File.Delete(files[i]);
            } catch (System.Exception e) {
                Debug.Log(e.StackTrace);
                Debug.LogException(e);
            }
        }
    }

    #endregion

    /// <summary>
    /// Both loads share one try, so an exception in LoadQueue also skips LoadPresets.
    /// </summary>
    public void Initialize() {
        try {
            LoadQueue();
            LoadPresets();
        } catch (System.Exception e) {
            Debug.LogError(e);
        }
    }

    /// <summary>
    /// Only clears the static accessor. Running renders and queue state are left as they are.
    /// </summary>
    public void Dispose() {
        Instance = null;
    }
}
