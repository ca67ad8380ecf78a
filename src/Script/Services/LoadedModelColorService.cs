using System;
using System.Collections.Generic;
using System.Linq;

using Script.StudioZenject.Signals.Model;
using Studio.Application.Services;
using Studio.Application.Signals.FileState;

using UnityEngine;

using Zenject;


namespace Script.Services
{
  /// <summary>
  /// <see cref="Studio.Presentation.ModelRootUtilities"/> update은 File을 설정한 직후인 <see cref="Studio.Presentation.Editor.FileLoaderPresenter"/>의 <see cref="LDrawFile.OnActiveModelChanged"/> 이벤트에서 이루어진다.
  /// 이는 사용하고자 하는 Signal이 호출되는 시점보다 이후이기 때문에
  /// <see cref="SignalBus"/>를 Subscribe하여 <see cref="ModelRootUtilities"/>를 직접 가져오는 방식으로는 Signal이 호출되는 시점에 색상 정보를 사용할 수 없다.
  /// 패널 초기화 시, 갱신하는 방식과, 다음 Frame에서 갱신하면 문제가 되지만 다음 Frame인 점,
  /// Signal을 호출하는 시점에서 <see cref="LDrawModel"/>을 참조하여 색상 정보를 가져오는 방법을 고려했으나
  /// - PartAdded/Removed: 변경이 예상되는 Model을 참조하온 색상 정보를 가져오기 어렵다.
  /// - FileFullyLoaded: 해당되는 Signal이 파일이 새로 로드됐을 시에만 호출된다.
  ///
  /// 이상의 이유로 이 서비스를 도입한다. 
  /// 이 서비스는 <see cref="ILateTickable.LateTick"/>(LateUpdate)에서 동작하므로, <see cref="ModelRootUtilities"/>가 갱신된 이후라는 보장이 있다.
  /// 따라서 Signal을 Subscribe하고 Flag만 세워뒀다가 갱신하도록 한다.
  /// </summary>
  public class LoadedModelColorService : ILoadedModelColorService, IInitializable, IDisposable, ILateTickable
  {
    public static readonly string MainModelIsNullExceptionMessage =
      $"Main model could not be found.  Cannot get the model's current colors.";

    public List<int> CurrentColors { get; private set; } = new();

    readonly ILoadedFileService _loadedFileService;
    readonly SignalBus _signalBus;

    bool _isDirty;


    public LoadedModelColorService(ILoadedFileService loadedFileService, SignalBus signalBus)
    {
      _loadedFileService = loadedFileService;
      _signalBus = signalBus;
    }

    public void Initialize()
    {
      _signalBus.Subscribe<PartAddedSignal>(OnModelChanged);
      _signalBus.Subscribe<PartRemovedSignal>(OnModelChanged);
      _signalBus.Subscribe<PrimitivesColorChangedSignal>(OnModelChanged);
      _signalBus.Subscribe<FileFullyLoadedSignal>(OnModelChanged);
    }

    public void Dispose()
    {
      _signalBus.TryUnsubscribe<PartAddedSignal>(OnModelChanged);
      _signalBus.TryUnsubscribe<PartRemovedSignal>(OnModelChanged);
      _signalBus.TryUnsubscribe<PrimitivesColorChangedSignal>(OnModelChanged);
      _signalBus.TryUnsubscribe<FileFullyLoadedSignal>(OnModelChanged);
    }

    /// <summary>
    /// Only sets a flag; the colour list is rebuilt once in LateTick however many signals arrive in
    /// a frame.
    /// </summary>
    void OnModelChanged()
    {
      _isDirty = true;
    }

    void UpdateColors()
    {
      // SubModels[0] is taken as the main model; with no loaded file this throws.
      var mainModel = _loadedFileService.LoadedFile?.SubModels[0];
      if (mainModel == null)
        throw new ApplicationException(MainModelIsNullExceptionMessage);

      var colors = new List<int>();
      foreach (var part in mainModel.RecursiveSubLDrawPartsInUserLevelSubModelSet)
      {
        // Colours keep the order they are first found, with no duplicates.
        if (colors.Contains(part.ColorCode))
          continue;

        // Colour code 0x10 (16) is left out of the list.
        if (part.ColorCode == 0x10)
          continue;

        var model = part.Model;
        // A user-level submodel placement is not a brick, so its own colour code is left out; its
        // parts are still walked.
        if (model is {IsUserLevelSubModel: true})
          continue;

        colors.Add(part.ColorCode);
      }

      // The signal fires only when the list differs, in content or order, from the last one.
      if (colors.SequenceEqual(CurrentColors))
        return;

      CurrentColors = colors;
      _signalBus.TryFire(new LoadedModelColorsChangedSignal(CurrentColors));
    }

    public void LateTick()
    {
      if (_isDirty == false)
        return;

      // The flag is cleared only after UpdateColors returns, so if it throws the update is tried
      // again on the next LateTick.
      UpdateColors();
      _isDirty = false;
    }
  }
}
