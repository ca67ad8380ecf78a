using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using PriviNex.Studio.Common.Runtime;
using Cysharp.Threading.Tasks;
using Beltarel.Core;
using Script;
using Script.PriviNex.Analytics;
using Script.UI_Script.Viewport;
using Studio.Application.Configuration.Path;
using Studio.Application.Preferences;
using Studio.Application.Services;
using Studio.Application.Services.Backend;
using Studio.Application.Utility;
using UndoRedo;
using UnityEngine;
using Zenject;

public class MosaicWindow : MonoBehaviour
{
	private const string k_MosaicImageFile = "mosaic_viewport.png";

	public static MosaicWindow Current;
	public string forceToOpenFile;
	public bool IsStarted = false;
	public Mosaic_LeftPanel m_leftPanlel;
	public SBButton m_Button_Close;
	public SBButton m_Button_Import;
	public SBButton m_Button_CreateMosaic;
	public SBButton m_Button_WelcomeTextOpen;
	public UILabel m_UILabel_PriceInfo;
	public UIWidget m_UIWidget_PriceLabel;
	public GameObject m_GameObject_WarningTextEmptyPalette;
	public GameObject m_GameObject_WelcomeText;

	public Mosaic_Preview m_preview;

	public Mosaic_Properties_Original m_properties_Original;
	public Mosaic_Properties_Mosaic m_properties_Mosaic;
	public Mosaic_Properties_Mosaic m_properties_Mosaic2;
	private string m_lastOpenedImagePath = null;

	public MosaicConfig m_lastOpenedMosaicConfig = null;

	private MosaicCreator m_mosaicCreator = null;

	private bool isNeedUpdateMosaic = true;

	private bool isNeedUpdateOriginal = true;

	private int currentPreviewIndex = 0;

	private bool isAbort = false;

	private bool isNeedUpdatePreview = false;

	private BelleMex _belleMex;
	private BelleMexWrapper _belleMexWrapper;
	private IStudioAnalyticsService _studioAnalyticsService;
	private LazyInject<IThirdPartyServicesStatusService> _thirdPartyServicesStatusService;
	private string _cachedApplicationDataDirectory;
	private IColorLibrary _colorLibrary;
	private Script.Services.ILoadedFileService _loadedFileService;
	private IBrickMetaInfoService _brickMetaInfoManager;
	private IPriceGuidePreferences _priceGuidePreferences;
	private ViewportsManager _viewportsManager;
	private IUndoRedoService _undoRedoService;
	private Services.LDraw.IAsyncLDrawModelFlatteningService _flatteningService;

	void HandleOpenImage(bool isSuccess, string path)
	{
		// A new picture drops the creator, so UpdatePreview builds a new one from that picture's
		// textures.
		m_mosaicCreator = null;
		if (isSuccess)
		{
			if (m_lastOpenedMosaicConfig != null)
			{
				// The old config is unsubscribed first so that its edits no longer mark this
				// window dirty.
				m_lastOpenedMosaicConfig.onChanged -= HandleMosaicConfigChanged;
			}

			m_lastOpenedImagePath = path;
			m_lastOpenedMosaicConfig = m_leftPanlel.GetCachedMosaicConfig(path);
			if (m_lastOpenedMosaicConfig != null)
			{
				m_lastOpenedMosaicConfig.onChanged += HandleMosaicConfigChanged;
			}

			// A newly opened picture always starts on the original tab, with both previews marked
			// for rebuild.
			m_preview.m_tabControl.SetActiveTab(0, true);
			isNeedUpdateOriginal = true;
			isNeedUpdateMosaic = true;
			UpdatePreview();
		}
	}

	void HandleActiveTabChanged(int tabIndex)
	{
		currentPreviewIndex = tabIndex;
		UpdatePreview();
	}

	/// <summary>
	/// Tab 0 shows the resized original, tab 1 the mosaic with import enabled, and tab 2 the scaled
	/// preprocessed image. Rebuild work runs only while the matching dirty flag is set, so
	/// switching tabs alone reuses the last result.
	/// </summary>
	void UpdatePreview()
	{
		if (string.IsNullOrEmpty(m_lastOpenedImagePath))
		{
			return;
		}

		m_GameObject_WelcomeText.SetActive(false);
		m_GameObject_WarningTextEmptyPalette.SetActive(false);
		if (m_mosaicCreator == null)
		{
			m_mosaicCreator = new MosaicCreator(
				m_leftPanlel.GetCachedOriginalTexture(m_lastOpenedImagePath),
				m_leftPanlel.GetCachedResizedTexture(m_lastOpenedImagePath),
				m_lastOpenedMosaicConfig);
		}
		else
		{
			m_mosaicCreator.updateMosaic(
				m_lastOpenedMosaicConfig,
				m_leftPanlel.GetCachedOriginalTexture(m_lastOpenedImagePath),
				m_leftPanlel.GetCachedResizedTexture(m_lastOpenedImagePath));
		}

		if (currentPreviewIndex == 0)
		{
			m_Button_Import.gameObject.SetActive(false);
			m_Button_CreateMosaic.gameObject.SetActive(true);
			m_Button_CreateMosaic.isEnabled = true;
			// The resized texture may still be loading. The preview is then left empty until the
			// next update.
			if (m_mosaicCreator.TextureOriginalResizedImage == null)
			{
				return;
			}

			if (isNeedUpdateOriginal)
			{
				m_mosaicCreator.updateMosaic(
					m_lastOpenedMosaicConfig,
					m_mosaicCreator.TextureOriginalImage,
					m_mosaicCreator.TextureOriginalResizedImage);
				m_mosaicCreator.createPreProcessedImage();
				isNeedUpdateOriginal = false;
			}

			m_properties_Original.UpdateContents(m_mosaicCreator.TextureOriginalResizedImage, m_lastOpenedMosaicConfig);
			m_preview.UpdateTexture(m_mosaicCreator.TextureOriginalResizedImage, true);
			// The original tab has no price, so the label is hidden there.
			UpdatePriceInfo(true);
		}
		else if (currentPreviewIndex == 1)
		{
			m_Button_Import.gameObject.SetActive(true);
			m_Button_CreateMosaic.gameObject.SetActive(false);
			if (isNeedUpdateMosaic)
			{
				m_mosaicCreator.createCroppedImage();

				m_properties_Mosaic.UpdateContents(m_mosaicCreator.TextureCroppedImg, m_lastOpenedMosaicConfig);
				m_mosaicCreator.updateMosaic(m_lastOpenedMosaicConfig);
				m_mosaicCreator.createMosaic();
				isNeedUpdateMosaic = false;
			}
			else
			{
				m_properties_Mosaic.UpdateContents(m_mosaicCreator.TextureCroppedImg, m_lastOpenedMosaicConfig);
			}
			m_preview.UpdateTexture(m_mosaicCreator.TextureMosaicImg, false);
			// The warning shows when no palette colour is available, so the mosaic has nothing to
			// match against.
			m_GameObject_WarningTextEmptyPalette.SetActive(m_mosaicCreator.IsColorPaletteEmpty);

			UpdatePriceInfo();
		}
		else if (currentPreviewIndex == 2)
		{
			if (isNeedUpdateMosaic)
			{
				m_mosaicCreator.updateMosaic(m_lastOpenedMosaicConfig);
				m_mosaicCreator.updateMosaic(m_lastOpenedMosaicConfig);
				m_mosaicCreator.createCroppedImage();

				m_properties_Mosaic2.UpdateContents(m_mosaicCreator.TextureCroppedImg, m_lastOpenedMosaicConfig);
				m_mosaicCreator.updateMosaic(m_lastOpenedMosaicConfig);
				m_mosaicCreator.createMosaic();
				UpdatePriceInfo();
				isNeedUpdateMosaic = false;
			}
			else
			{
				m_properties_Mosaic2.UpdateContents(m_mosaicCreator.TextureCroppedImg, m_lastOpenedMosaicConfig);
			}

			m_preview.UpdateTexture(m_mosaicCreator.TexturePreProcessedAfterScaledImg, false);
		}
	}

	void UpdatePriceInfo(bool forceHide = false)
	{
		if (forceHide)
		{
			m_UILabel_PriceInfo.enabled = false;
			m_UIWidget_PriceLabel.gameObject.SetActive(false);
			return;
		}
		else
		{
			m_UILabel_PriceInfo.enabled = true;
			m_UIWidget_PriceLabel.gameObject.SetActive(true);
		}

		// A negative price means no price could be worked out, and the label falls back to fixed
		// anchors.
		if (m_mosaicCreator.OptimizedPrice >= 0)
		{
			m_UILabel_PriceInfo.text = string.Format("{0:0.###} {1}",
				m_mosaicCreator.OptimizedPrice,
				ICurrencyInfoService.Instance.DefaultCurrency.Code);
			m_UILabel_PriceInfo.UpdateNGUIText();
			Vector2 textSize = NGUIText.CalculatePrintedSize(m_UILabel_PriceInfo.text, false);
			// The price widget is anchored from the right edge, text width plus a 20-unit gap, and
			// is 100 units wide. For text 80 units wide, the right edge is -100 and the left edge
			// is -200.
			m_UIWidget_PriceLabel.rightAnchor.absolute = -(int)(textSize.x + 20);
			m_UIWidget_PriceLabel.leftAnchor.absolute = m_UIWidget_PriceLabel.rightAnchor.absolute - 100;
		}
		else
		{
			m_UILabel_PriceInfo.text = string.Format("Not available");
			m_UIWidget_PriceLabel.rightAnchor.absolute = -130;
			m_UIWidget_PriceLabel.leftAnchor.absolute = -230;
		}
		m_UIWidget_PriceLabel.UpdateAnchors();
	}

	/// <summary>
	/// Config changes only set flags. When asked, Update rebuilds the preview on the next frame, so
	/// several changes in one frame cause one rebuild.
	/// </summary>
	void HandleMosaicConfigChanged(bool needUpdatePreview)
	{
		isNeedUpdateMosaic = true;
		isNeedUpdateOriginal = true;
		isNeedUpdatePreview = needUpdatePreview;
	}

	void HandleOnOpen()
	{
		Mosaic_LeftPanel.Current.OnClickNew(null);
	}

	void HandleClose()
	{
		Debug.Log("HandleClose");
		Destroy(this.gameObject);
	}

	void HandleImport()
	{
		if (m_mosaicCreator == null)
		{
			return;
		}

		if (m_lastOpenedMosaicConfig != null)
		{
			_studioAnalyticsService.ReportSculpture(
				$"Mosaic. Size: {m_lastOpenedMosaicConfig.Width}, {m_lastOpenedMosaicConfig.Height}, type: {m_lastOpenedMosaicConfig.BrickType}, GenerateBase: {m_lastOpenedMosaicConfig.GenerateABase}, UseBaseplate: {m_lastOpenedMosaicConfig.UseBaseplate}");
		}

		StartCoroutine(HandleImportMosaic());
	}

	IEnumerator HandleImportMosaic()
	{
		// The window is hidden, but not destroyed, while pieces are added. It is destroyed on
		// success and made visible again on abort.
		GetComponent<UIWidget>().alpha = 0;
		isAbort = false;
		if (m_lastOpenedMosaicConfig == null)
		{
			m_lastOpenedMosaicConfig = new MosaicConfig();
			// Without a saved config, the height follows the picture's aspect ratio at the default
			// width. For a 300 x 200 picture and a width of 48, the height is round(200 / 300 *
			// 48) = 32.
			m_lastOpenedMosaicConfig.Height =
				Mathf.RoundToInt((float)m_mosaicCreator.TextureOriginalResizedImage.height /
				                 m_mosaicCreator.TextureOriginalResizedImage.width * m_lastOpenedMosaicConfig.Width);
		}

		m_mosaicCreator.updateMosaic(m_lastOpenedMosaicConfig);
		m_mosaicCreator.createMosaic();

		// The mosaic is placed into a fresh model, unless the loaded model is empty (bounds of
		// zero size).
		if (_loadedFileService.LoadedFile == null || _loadedFileService.LoadedFile.ActiveModel.Bounds.size.magnitude > 0)
		{
			_belleMex.CreateEmptyModel();
		}

		int yOffset = 0;
		if (m_lastOpenedMosaicConfig.GenerateABase)
		{
			// The base goes into its own step. A new step is added only when the last step already
			// holds parts.
			if (_loadedFileService.LoadedFile?.ActiveModel.LastStep.SubPrimitives.Count != 0)
			{
				_belleMexWrapper.addEmptyStep();
			}

			if (m_lastOpenedMosaicConfig.UseBaseplate && GetPossibleToUseBasePlate() != null)
			{
				// A baseplate is one plate thick, so the mosaic sits one plate lower (-8) to rest
				// on top of it.
				yOffset = -8;
				IEnumerator enumerator = GeneateBaseUsingBasePlate_CO();
				while (enumerator.MoveNext())
				{
					yield return enumerator.Current;
				}
			}
			else
			{
				// The generated base has two plate layers (y = 0 and y = 1 at -8 and -16 in
				// GeneateBase_CO), so the mosaic is lowered by two plates.
				yOffset = -16;
				IEnumerator enumerator = GeneateBase_CO();
				while (enumerator.MoveNext())
				{
					yield return enumerator.Current;
				}
			}
		}

		if (m_lastOpenedMosaicConfig.BrickType == MosaicConfig.BrickTypeT.Brick)
		{
			// Bricks are placed another 16 units lower than plates on top of whatever base offset
			// was chosen. With a generated base, a brick mosaic ends at yOffset -32.
			yOffset += -16;
		}

		// The mosaic pieces also start in their own step after the base.
		if (_loadedFileService.LoadedFile?.ActiveModel.LastStep.SubPrimitives.Count != 0)
		{
			_belleMexWrapper.addEmptyStep();
		}

		// Pieces are added one column at a time, so the progress bar and the abort button stay
		// responsive.
		for (int x = 0; x < m_lastOpenedMosaicConfig.Width; x++)
		{
			if (ProgressBox.current == null)
			{
				ProgressBox.Instance(true, true, 13);
				// The handler is attached only when this code creates the box, so one box gets one
				// subscription.
				ProgressBox.current.Aborted += () => { isAbort = true; };
			}

			if (ProgressBox.current != null)
			{
				ProgressBox.current.setProgressInfo(x, m_lastOpenedMosaicConfig.Width, "Converting...");
			}

			foreach (Viewport v in _viewportsManager.ViewportList)
			{
				v.zoomToFit();
			}

			// Two frames pass after each column so the progress and the refit views are drawn
			// before the next column.
			yield return null;
			yield return null;
			for (int y = 0; y < m_lastOpenedMosaicConfig.Height; y++)
			{
				BrickPixel BrickPixel = m_mosaicCreator.brickMap[x, y];
				// A piece larger than one cell is stored at every cell it covers. It is added only
				// from its top-left cell, and cells without a part name stay empty.
				if (BrickPixel.isPartTopLeft && !string.IsNullOrEmpty(BrickPixel.partName))
				{
					LDrawPart l = new LDrawPart(BrickPixel.partName);
					l.ColorCode = BrickPixel.ldrawColorCodeCIE;
					// One stud is 20 units and one plate is 8 units high, so a cell's stud
					// coordinates scale by 20. The +10 on x and z moves the part origin to the
					// centre of its cell, and z is negated so image rows run toward negative z.
					// For example, brickPos (3, 2) with yOffset -16 lands at (70, -24, -30).
					Vector3 pos = new Vector3(BrickPixel.brickPos.x * 20, -8 + yOffset, -BrickPixel.brickPos.y * 20) +
					              new Vector3(10, 0, 10);
					l.TransformMatrix = Matrix4x4.TRS(
						pos,
						Quaternion.Euler(0, (BrickPixel.IsRotated) ? 90 : 0, 0),
						Vector3.one);
					_belleMex.addBrick(l);
				}
			}

			// Abort is checked after a whole column. Parts already added stay in the model, and
			// the window is shown again instead of closing.
			if (isAbort)
			{
				GetComponent<UIWidget>().alpha = 1;
				if (ProgressBox.current != null)
				{
					ProgressBox.current.Complete();
				}

				yield break;
			}
		}

		if (ProgressBox.current != null)
		{
			ProgressBox.current.Complete();
		}

		Destroy(this.gameObject);
	}

	IEnumerator GeneateBaseUsingBasePlate_CO()
	{
		// The baseplate table only has parts with the long side along x. A portrait mosaic
		// therefore turns the plate by 90 degrees.
		bool isRotated = m_lastOpenedMosaicConfig.Width < m_lastOpenedMosaicConfig.Height;

		LDrawPart l = GetPossibleToUseBasePlate();
		if (l == null)
		{
			yield break;
		}

		l.ColorCode = 15;
		l.TransformMatrix = Matrix4x4.TRS(Vector3.zero,
			Quaternion.Euler(0, (isRotated ? 90 : 0), 0),
			Vector3.one);

		ProgressCircular.Show("Preparing...");

		yield return null;
		yield return null;

		// The part must be flattened before its bounds and meta can be read. Each frame
		// re-requests and checks it until it is ready.
		while (!_flatteningService.RequestAndCheckModelFlattening(l.PartName))
		{
			yield return null;
		}

		var meta = _brickMetaInfoManager.GetMetaInfo(l.Model.PartInfo.BLItemNo);
		if (meta == null)
		{
			// Meta info may still be loading, so it is polled once a second for up to 10 seconds.
			// If it never arrives, no baseplate is added, but the caller has already chosen
			// yOffset -8.
			for (int i = 0; i < 10; i++)
			{
				yield return new WaitForSeconds(1);
				meta = _brickMetaInfoManager.GetMetaInfo(l.Model.PartInfo.BLItemNo);
				if (meta != null)
				{
					break;
				}
			}

			if (meta == null)
			{
				ProgressCircular.Hide();
				yield break;
			}
		}

		// Every available colour must have price info before the cheapest one is trusted. If any
		// price is still missing, the whole scan repeats after a second, for up to 10 attempts.
		bool isReady = false;
		double minVal = double.MaxValue;

		for (int i = 0; i < 10; i++)
		{
			isReady = true;
			minVal = double.MaxValue;
			foreach (var color in meta.AvailableColors)
			{
				// Colour id 0 is never a candidate for the baseplate colour.
				if (color.ColorId == 0)
				{
					continue;
				}

				var priceInfo = _brickMetaInfoManager.GetBLBrickPriceInfo(l.Model.PartInfo.BLItemNo, color.ColorId);
				if (priceInfo == null)
				{
					isReady = false;
					break;
				}

				// Negative prices are treated as unknown and skipped. The baseplate keeps colour
				// 15 if no colour has a price of zero or more.
				var price = priceInfo.GetPriceWithConfig(_priceGuidePreferences);
				if (price >= 0 && price < minVal)
				{
					minVal = price;
					l.ColorCode = _colorLibrary.GetLDrawColorCodeFromBLId(color.ColorId);
				}
			}

			if (isReady)
			{
				break;
			}

			yield return new WaitForSeconds(1);
		}

		// When prices never become complete, the baseplate is dropped and the mosaic is still
		// placed one plate down.
		if (!isReady)
		{
			ProgressCircular.Hide();
			yield break;
		}

		Vector3 center = l.getCenter();
		// This centres the baseplate under the mosaic grid. The grid centre is (Width - 1) / 2 *
		// 20 + 10, minus the part's own centre. For Width 16 that is 7.5 * 20 + 10 = 160 on x
		// before subtracting center.x. z mirrors this with -20 because rows run toward negative z.
		Vector3 newPos =
			new Vector3((m_lastOpenedMosaicConfig.Width - 1) / 2f * 20 - center.x,
				-8,
				(m_lastOpenedMosaicConfig.Height - 1) / 2f * -20 - center.z) +
			new Vector3(10, 0, 10);
		l.TransformMatrix = Matrix4x4.TRS(newPos, Quaternion.Euler(0, (isRotated ? 90 : 0), 0), Vector3.one);

		_belleMexWrapper.addBrick(l, false);
		ProgressCircular.Hide();
	}

	/// <summary>
	/// Matching ignores orientation: the smaller side and the larger side are looked up, so 16 x 8
	/// and 8 x 16 both find the same part. Any size pair not listed returns null, and the caller
	/// then builds a plate base instead.
	/// </summary>
	private LDrawPart GetPossibleToUseBasePlate()
	{
		LDrawPart l = null;
		int bigSize = m_lastOpenedMosaicConfig.Width > m_lastOpenedMosaicConfig.Height
			? m_lastOpenedMosaicConfig.Width
			: m_lastOpenedMosaicConfig.Height;
		int smallSize =
			m_lastOpenedMosaicConfig.Width > m_lastOpenedMosaicConfig.Height
				? m_lastOpenedMosaicConfig.Height
				: m_lastOpenedMosaicConfig.Width;

		switch (smallSize)
		{
			case 8:
				switch (bigSize)
				{
					case 12:
						l = new LDrawPart("819.dat");
						break;
					case 16:
						l = new LDrawPart("3865.dat");
						break;
					case 24:
						l = new LDrawPart("3497.dat");
						break;
				}

				break;
			case 10:
				switch (bigSize)
				{
					case 16:
						l = new LDrawPart("397.dat");
						break;
				}

				break;
			case 14:
				switch (bigSize)
				{
					case 14:
						l = new LDrawPart("400.dat");
						break;
				}

				break;
			case 16:
				switch (bigSize)
				{
					case 16:
						l = new LDrawPart("3867.dat");
						break;
					case 18:
						l = new LDrawPart("184.dat");
						break;
					case 22:
						l = new LDrawPart("210.dat");
						break;
					case 24:
						l = new LDrawPart("3334.dat");
						break;
					case 32:
						l = new LDrawPart("3857.dat");
						break;
				}

				break;
			case 24:
				switch (bigSize)
				{
					case 24:
						l = new LDrawPart("u1193.dat");
						break;
					case 32:
						l = new LDrawPart("10b.dat");
						break;
					case 40:
						l = new LDrawPart("3645.dat");
						break;
				}

				break;
			case 32:
				switch (bigSize)
				{
					case 32:
						l = new LDrawPart("3811.dat");
						break;
				}

				break;
			case 48:
				switch (bigSize)
				{
					case 48:
						l = new LDrawPart("4186.dat");
						break;
				}

				break;
			case 50:
				switch (bigSize)
				{
					case 50:
						l = new LDrawPart("782.dat");
						break;
				}

				break;
		}

		return l;
	}

	IEnumerator GeneateBase_CO()
	{
		BrickInfo[,,] brickWorld = new BrickInfo[m_lastOpenedMosaicConfig.Width, 2, m_lastOpenedMosaicConfig.Height];

		getPlateCombination(brickWorld, m_lastOpenedMosaicConfig.Width, m_lastOpenedMosaicConfig.Height);

		// Small plates in the upper layer are first merged into large rectangles. This must happen
		// before generateBottomOfBase reads the piece sizes.
		mergeFullFilledBrickWorld(brickWorld, 0, 0, brickWorld.GetLength(0), brickWorld.GetLength(2));

		generateBottomOfBase(brickWorld);

		for (int x = 0; x < brickWorld.GetLength(0); x++)
		{
			for (int y = 0; y < brickWorld.GetLength(1); y++)
			{
				for (int z = 0; z < brickWorld.GetLength(2); z++)
				{
					BrickInfo brickInfo = brickWorld[x, y, z];
					// A multi-cell piece fills every cell it covers with the same BrickInfo
					// object. isUsed makes sure it is added only once, at the first cell reached.
					if (brickInfo != null && !brickInfo.isUsed)
					{
						brickInfo.isUsed = true;
						LDrawPart l = new LDrawPart(brickInfo.partName);
						l.ColorCode = 71;
						// Layer y = 0 is the lower plate (-8) and y = 1 is one plate below it
						// (-16). posX and posZ are piece centres, so half-stud values such as 0.5
						// give centres between cells.
						Vector3 pos = new Vector3(brickInfo.posX * 20, (y * -8) - 8, -brickInfo.posZ * 20) +
						              new Vector3(10, 0, 10);
						l.TransformMatrix = Matrix4x4.TRS(
							pos,
							Quaternion.Euler(0, brickInfo.Rotation, 0),
							Vector3.one);

						// Every base part waits for flattening before it is added. One new part
						// name can therefore hold the coroutine for several frames.
						while (!_flatteningService.RequestAndCheckModelFlattening(l.PartName))
						{
							yield return null;
						}

						_belleMexWrapper.addBrick(l, false);
					}
				}
			}
		}
	}

	/// <summary>
	/// This builds layer 0 under the finished layer 1. Layer 1 must have no null cells, because
	/// each cell's piece size is read here. For each piece, 1 x 2 plates are laid across its far z
	/// seam and its far x seam, so the layer below ties neighbouring pieces together. A bridge is
	/// placed only where both cells under the seam are still empty. Pieces are visited once, at
	/// their lowest x and z cell, because the scan runs in ascending order.
	/// </summary>
	void generateBottomOfBase(BrickInfo[,,] brickWorld)
	{
		HashSet<BrickInfo> usedBrickInfos = new HashSet<BrickInfo>();
		for (int _x = 0; _x < brickWorld.GetLength(0); _x++)
		{
			for (int _z = 0; _z < brickWorld.GetLength(2); _z++)
			{
				BrickInfo brickInfo = brickWorld[_x, 1, _z];
				if (!usedBrickInfos.Contains(brickInfo))
				{
					usedBrickInfos.Add(brickInfo);

					int szX = brickInfo.IsRotated ? brickInfo.SizeY : brickInfo.SizeX;
					int szZ = brickInfo.IsRotated ? brickInfo.SizeX : brickInfo.SizeY;

					// A piece touching the far edge has no seam to bridge, and the index z + szZ
					// would also be out of range there.
					if (_z + szZ != brickWorld.GetLength(2))
					{
						for (int __x = 0; __x < szX; __x++)
						{
							if (brickWorld[_x + __x, 0, _z + szZ] == null &&
							    brickWorld[_x + __x, 0, _z + szZ - 1] == null)
							{
								BrickInfo bn = new BrickInfo("3023.dat", 2, 1, false);
								bn.posX = _x + __x;
								// This bridge spans cells z + szZ - 1 and z + szZ, so its centre
								// lies halfway between them. For example, a 2 x 2 piece at z 0
								// gets a bridge centred at z 1.5.
								bn.posZ = _z + szZ - 0.5f;
								bn.Rotation = 90;
								brickWorld[_x + __x, 0, _z + szZ - 1] = bn;
								brickWorld[_x + __x, 0, _z + szZ] = bn;
							}
						}
					}

					if (_x + szX != brickWorld.GetLength(0))
					{
						for (int __z = 0; __z < szZ; __z++)
						{
							if (brickWorld[(_x + szX), 0, _z + __z] == null &&
							    brickWorld[(_x + szX) - 1, 0, _z + __z] == null)
							{
								BrickInfo bn = new BrickInfo("3023.dat", 2, 1, false);
								bn.posX = _x + szX - 0.5f;
								bn.posZ = _z + __z;
								brickWorld[(_x + szX) - 1, 0, _z + __z] = bn;
								brickWorld[_x + szX, 0, _z + __z] = bn;
							}
						}
					}
				}
			}
		}

		// Fill the outer rim of the bottom layer
		int margin = 2;
		for (int _x = 0; _x < brickWorld.GetLength(0); _x++)
		{
			for (int _z = 0; _z < brickWorld.GetLength(2); _z++)
			{
				if (_x < margin || _x >= brickWorld.GetLength(0) - margin || _z < margin ||
				    _z >= brickWorld.GetLength(2) - margin)
				{
					if (brickWorld[_x, 0, _z] == null)
					{
						BrickInfo bn = new BrickInfo("3024.dat", 1, 1, false);
						bn.posX = _x;
						bn.posZ = _z;
						brickWorld[_x, 0, _z] = bn;
					}
				}
			}
		}

		// mergeBricks only combines fully occupied rectangles. Interior gaps between bridges
		// therefore stay empty rather than being filled.
		mergeBricks(brickWorld, 0, 0, brickWorld.GetLength(0), brickWorld.GetLength(2), 0);
	}

	/// <summary>
	/// This copies a region of layer y into another place turned by 180 degrees. The source cell
	/// (x, z) goes to (toX + sizeX - x - 1, toZ + sizeZ - z - 1). The map keeps one copy per source
	/// piece, so a copied multi-cell piece is still a single object. The source is merged first, so
	/// the copy inherits the larger plates.
	/// </summary>
	void mirrorBrickWorld(BrickInfo[,,] brickWorld, int fromX, int fromZ, int toX, int toZ, int sizeX, int sizeZ,
		int y = 1)
	{
		mergeFullFilledBrickWorld(brickWorld, fromX, fromZ, sizeX, sizeZ, y);

		Dictionary<BrickInfo, BrickInfo> map = new Dictionary<BrickInfo, BrickInfo>();

		BrickInfo brickInfo, replacingBrickInfo;
		for (int x = 0; x < sizeX; x++)
		{
			for (int z = 0; z < sizeZ; z++)
			{
				brickInfo = brickWorld[fromX + x, y, fromZ + z];
				if (!map.TryGetValue(brickInfo, out replacingBrickInfo))
				{
					replacingBrickInfo = new BrickInfo(brickInfo.partName, brickInfo.SizeX, brickInfo.SizeY, false);
					replacingBrickInfo.Rotation = brickInfo.Rotation;
					// The centre is mirrored the same way as the cells. For example, with fromX 0,
					// toX 10 and sizeX 4, a piece centred at 0.5 moves to 0 + 10 + 4 - 0.5 - 1 =
					// 12.5, covering cells 13 and 12.
					replacingBrickInfo.posX = fromX + toX + sizeX - brickInfo.posX - 1;
					replacingBrickInfo.posZ = fromZ + toZ + sizeZ - brickInfo.posZ - 1;
					map[brickInfo] = replacingBrickInfo;
				}

				brickWorld[toX + sizeX - x - 1, y, toZ + sizeZ - z - 1] = replacingBrickInfo;
			}
		}
	}

	/// <summary>
	/// This lays out a width x height area in a fresh grid and then copies layer 1 into brickWorld
	/// at (fromX, fromZ). Layer 0 of the local grid is discarded.
	/// </summary>
	public void getPlateCombination(BrickInfo[,,] brickWorld, int width, int height, int fromX, int fromZ)
	{
		BrickInfo[,,] localBrickWorld = new BrickInfo[width, 2, height];
		HashSet<BrickInfo> usedBrickInfos = new HashSet<BrickInfo>();

		getPlateCombination(localBrickWorld, width, height);

		for (int x = 0; x < localBrickWorld.GetLength(0); x++)
		{
			for (int z = 0; z < localBrickWorld.GetLength(2); z++)
			{
				brickWorld[x + fromX, 1, z + fromZ] = localBrickWorld[x, 1, z];
				usedBrickInfos.Add(brickWorld[x + fromX, 1, z + fromZ]);
			}
		}

		// The set holds each piece once, so a multi-cell piece is shifted once and not once per
		// cell.
		foreach (BrickInfo brickInfo in usedBrickInfos)
		{
			brickInfo.posX = brickInfo.posX + fromX;
			brickInfo.posZ = brickInfo.posZ + fromZ;
		}
	}

	/// <summary>
	/// This fills layer 1 of a width x height area from (0, 0) with plates so that every cell is
	/// covered. Even x even areas become 2 x 2 tiles. An odd side is handled by a three-wide middle
	/// strip, which leaves even-sized parts on both sides. Those parts are filled recursively or by
	/// mirrorBrickWorld. Sizes 1 to 6 on either side have their own layouts, because the split
	/// would leave parts too small.
	/// </summary>
	public void getPlateCombination(BrickInfo[,,] brickWorld, int width, int height)
	{
		int halfWidth = width / 2, halfHeight = height / 2;
		int subFromWidth1 = halfWidth - 1, subFromHeight1 = halfHeight - 1;

		if (width % 2 == 1 || height % 2 == 1)
		{
			// A single row or column can only take 1 x 1 plates here.
			if (width == 1 || height == 1)
			// 3024
			{
				if (width == 1)
				{
					for (int h = 0; h < height; h++)
					{
						BrickInfo brickInfo = new BrickInfo("3024.dat", 1, 1, false);
						brickInfo.posX = 0;
						brickInfo.posZ = h;
						brickWorld[0, 1, h] = brickInfo;
					}
				}
				else
				{
					for (int w = 0; w < width; w++)
					{
						BrickInfo brickInfo = new BrickInfo("3024.dat", 1, 1, false);
						brickInfo.posX = w;
						brickInfo.posZ = 0;
						brickWorld[w, 1, 0] = brickInfo;
					}
				}

				return;
			}
			else if (width == 2 || height == 2)
			{
				if (width == 2)
				{
					switch (height)
					{
						case 3:
						{
							BrickInfo brickInfo = new BrickInfo("3021.dat", 3, 2, false);
							brickInfo.posX = 0.5f;
							brickInfo.posZ = 1;
							brickInfo.Rotation = 90;
							for (int w = 0; w < width; w++)
							{
								for (int h = 0; h < height; h++)
								{
									brickWorld[w, 1, h] = brickInfo;
								}
							}

							break;
						}
						case 5:
						{
							getPlateCombination(brickWorld, 2, 2);

							BrickInfo brickInfo = new BrickInfo("3021.dat", 3, 2, false);
							brickInfo.posX = 0.5f;
							brickInfo.posZ = 3;
							brickInfo.Rotation = 90;
							for (int w = 0; w < width; w++)
							{
								for (int h = 2; h < height; h++)
								{
									brickWorld[w, 1, h] = brickInfo;
								}
							}

							break;
						}
						default:
						{
							// For a 2-wide strip of odd height, the middle 3 x 2 plate goes where
							// both remaining lengths come out even. For height 9: half 4, sub 3 is
							// odd, so rows 0 to 3 are filled, rows 4 to 6 take the middle plate,
							// and rows 7 and 8 take a 2 x 2 plate.
							if (subFromHeight1 % 2 == 1)
							{
								getPlateCombination(brickWorld, width, subFromHeight1 + 1);
								getPlateCombination(brickWorld, width, subFromHeight1 - 1, 0, subFromHeight1 + 4);

								BrickInfo brickInfo = new BrickInfo("3021.dat", 3, 2, false);
								brickInfo.posX = 0.5f;
								brickInfo.posZ = halfHeight + 1;
								brickInfo.Rotation = 90;
								for (int w = 0; w < width; w++)
								{
									for (int h = subFromHeight1 + 1; h <= halfHeight + 2; h++)
									{
										brickWorld[w, 1, h] = brickInfo;
									}
								}
							}
							else
							{
								// With sub even, the first part has length sub. The part beyond
								// the middle plate is the same length, so it is mirrored rather
								// than computed again. For height 11: rows 0 to 3, middle rows 4
								// to 6, and a mirror from row 7.
								getPlateCombination(brickWorld, width, subFromHeight1);
								mirrorBrickWorld(brickWorld, 0, 0, 0, halfHeight + 2, width, subFromHeight1);
								BrickInfo brickInfo = new BrickInfo("3021.dat", 3, 2, false);
								brickInfo.posX = 0.5f;
								brickInfo.posZ = halfHeight;
								brickInfo.Rotation = 90;
								for (int w = 0; w < width; w++)
								{
									for (int h = subFromHeight1; h <= halfHeight + 1; h++)
									{
										brickWorld[w, 1, h] = brickInfo;
									}
								}
							}

							break;
						}
					}
				}
				else
				{
					switch (width)
					{
						case 3:
						{
							BrickInfo brickInfo = new BrickInfo("3021.dat", 3, 2, false);
							brickInfo.posX = 1;
							brickInfo.posZ = 0.5f;
							for (int w = 0; w < width; w++)
							{
								for (int h = 0; h < height; h++)
								{
									brickWorld[w, 1, h] = brickInfo;
								}
							}

							break;
						}
						case 5:
						{
							getPlateCombination(brickWorld, 2, 2);

							BrickInfo brickInfo = new BrickInfo("3021.dat", 3, 2, false);
							brickInfo.posX = 3;
							brickInfo.posZ = 0.5f;
							for (int w = 2; w < width; w++)
							{
								for (int h = 0; h < height; h++)
								{
									brickWorld[w, 1, h] = brickInfo;
								}
							}

							break;
						}
						default:
						{
							if (subFromWidth1 % 2 == 1)
							{
								getPlateCombination(brickWorld, subFromWidth1 + 1, height);
								getPlateCombination(brickWorld, subFromWidth1 - 1, height, subFromWidth1 + 4, 0);

								BrickInfo brickInfo = new BrickInfo("3021.dat", 3, 2, false);
								brickInfo.posX = halfWidth + 1;
								brickInfo.posZ = 0.5f;
								for (int w = subFromWidth1 + 1; w <= halfWidth + 2; w++)
								{
									for (int h = 0; h < height; h++)
									{
										brickWorld[w, 1, h] = brickInfo;
									}
								}
							}
							else
							{
								getPlateCombination(brickWorld, subFromWidth1, height);
								mirrorBrickWorld(brickWorld, 0, 0, halfWidth + 2, 0, subFromWidth1, height);
								BrickInfo brickInfo = new BrickInfo("3021.dat", 3, 2, false);
								brickInfo.posX = halfWidth;
								brickInfo.posZ = 0.5f;
								for (int w = subFromWidth1; w <= halfWidth + 1; w++)
								{
									for (int h = 0; h < height; h++)
									{
										brickWorld[w, 1, h] = brickInfo;
									}
								}
							}

							break;
						}
					}
				}

				return;
			}
			else if (width == 3 || height == 3)
			{
				if (width == 3)
				{
					switch (height)
					{
						case 2:
						{
							BrickInfo brickInfo = new BrickInfo("3021.dat", 3, 2, false);
							brickInfo.posX = 1;
							brickInfo.posZ = 0.5f;
							for (int w = 0; w < width; w++)
							{
								for (int h = 0; h < height; h++)
								{
									brickWorld[w, 1, h] = brickInfo;
								}
							}

							break;
						}
						case 3:
						{
							BrickInfo brickInfo = new BrickInfo("11212.dat", 3, 3, false);
							brickInfo.posX = 1;
							brickInfo.posZ = 1;
							for (int w = 0; w < width; w++)
							{
								for (int h = 0; h < height; h++)
								{
									brickWorld[w, 1, h] = brickInfo;
								}
							}

							break;
						}
						case 4:
						{
							BrickInfo brickInfo = new BrickInfo("3021.dat", 3, 2, false);
							brickInfo.posX = 1;
							brickInfo.posZ = 0.5f;
							for (int w = 0; w < width; w++)
							{
								for (int h = 0; h < 2; h++)
								{
									brickWorld[w, 1, h] = brickInfo;
								}
							}

							brickInfo = new BrickInfo("3021.dat", 3, 2, false);
							brickInfo.posX = 1;
							brickInfo.posZ = 2.5f;
							for (int w = 0; w < width; w++)
							{
								for (int h = 2; h < 4; h++)
								{
									brickWorld[w, 1, h] = brickInfo;
								}
							}

							break;
						}
						case 5:
						{
							BrickInfo brickInfo = new BrickInfo("11212.dat", 3, 3, false);
							brickInfo.posX = 1;
							brickInfo.posZ = 1;
							for (int w = 0; w < width; w++)
							{
								for (int h = 0; h < 3; h++)
								{
									brickWorld[w, 1, h] = brickInfo;
								}
							}

							brickInfo = new BrickInfo("3021.dat", 3, 2, false);
							brickInfo.posX = 1;
							brickInfo.posZ = 3.5f;
							for (int w = 0; w < width; w++)
							{
								for (int h = 3; h < 5; h++)
								{
									brickWorld[w, 1, h] = brickInfo;
								}
							}

							break;
						}
						case 6:
						{
							BrickInfo brickInfo = new BrickInfo("11212.dat", 3, 3, false);
							brickInfo.posX = 1;
							brickInfo.posZ = 1;
							for (int w = 0; w < width; w++)
							{
								for (int h = 0; h < 3; h++)
								{
									brickWorld[w, 1, h] = brickInfo;
								}
							}

							brickInfo = new BrickInfo("11212.dat", 3, 3, false);
							brickInfo.posX = 1;
							brickInfo.posZ = 4;
							for (int w = 0; w < width; w++)
							{
								for (int h = 3; h < 6; h++)
								{
									brickWorld[w, 1, h] = brickInfo;
								}
							}

							break;
						}
						default:
						{
							if (height % 2 == 1)
							{
								if (subFromHeight1 % 2 == 1)
								{
									getPlateCombination(brickWorld, width, subFromHeight1 + 1);
									getPlateCombination(brickWorld, width, subFromHeight1 - 1, 0, subFromHeight1 + 4);

									BrickInfo brickInfo = new BrickInfo("11212.dat", 3, 3, false);
									brickInfo.posX = halfWidth;
									brickInfo.posZ = halfHeight + 1;
									for (int w = 0; w < width; w++)
									{
										for (int h = subFromHeight1 + 1; h <= halfHeight + 2; h++)
										{
											brickWorld[w, 1, h] = brickInfo;
										}
									}
								}
								else
								{
									getPlateCombination(brickWorld, width, subFromHeight1);
									mirrorBrickWorld(brickWorld, 0, 0, 0, halfHeight + 2, width, subFromHeight1);
									BrickInfo brickInfo = new BrickInfo("11212.dat", 3, 3, false);
									brickInfo.posX = halfWidth;
									brickInfo.posZ = halfHeight;
									for (int w = 0; w < width; w++)
									{
										for (int h = subFromHeight1; h <= halfHeight + 1; h++)
										{
											brickWorld[w, 1, h] = brickInfo;
										}
									}
								}
							}
							else
							{
								// An even height is split into two equal halves, and the second
								// half is the mirror of the first.
								getPlateCombination(brickWorld, width, halfHeight);
								mirrorBrickWorld(brickWorld, 0, 0, 0, halfHeight, width, halfHeight);
							}

							break;
						}
					}
				}
				else
				{
					switch (width)
					{
						case 2:
						{
							BrickInfo brickInfo = new BrickInfo("3021.dat", 3, 2, false);
							brickInfo.posX = 1;
							brickInfo.posZ = 0.5f;
							brickInfo.Rotation = 90;
							for (int w = 0; w < width; w++)
							{
								for (int h = 0; h < height; h++)
								{
									brickWorld[w, 1, h] = brickInfo;
								}
							}

							break;
						}
						case 3:
						{
							BrickInfo brickInfo = new BrickInfo("11212.dat", 3, 3, false);
							brickInfo.posX = 1;
							brickInfo.posZ = 1;
							for (int w = 0; w < width; w++)
							{
								for (int h = 0; h < height; h++)
								{
									brickWorld[w, 1, h] = brickInfo;
								}
							}

							break;
						}
						case 4:
						{
							BrickInfo brickInfo = new BrickInfo("3021.dat", 3, 2, false);
							brickInfo.posX = 0.5f;
							brickInfo.posZ = 1;
							brickInfo.Rotation = 90;
							for (int w = 0; w < 2; w++)
							{
								for (int h = 0; h < height; h++)
								{
									brickWorld[w, 1, h] = brickInfo;
								}
							}

							brickInfo = new BrickInfo("3021.dat", 3, 2, false);
							brickInfo.Rotation = 90;
							brickInfo.posX = 2.5f;
							brickInfo.posZ = 1;
							for (int w = 2; w < 4; w++)
							{
								for (int h = 0; h < height; h++)
								{
									brickWorld[w, 1, h] = brickInfo;
								}
							}

							break;
						}
						case 5:
						{
							BrickInfo brickInfo = new BrickInfo("11212.dat", 3, 3, false);
							brickInfo.posX = 1;
							brickInfo.posZ = 1;
							for (int w = 0; w < 3; w++)
							{
								for (int h = 0; h < height; h++)
								{
									brickWorld[w, 1, h] = brickInfo;
								}
							}

							brickInfo = new BrickInfo("3021.dat", 3, 2, false);
							brickInfo.posX = 3.5f;
							brickInfo.posZ = 1;
							brickInfo.Rotation = 90;
							for (int w = 3; w < 5; w++)
							{
								for (int h = 0; h < height; h++)
								{
									brickWorld[w, 1, h] = brickInfo;
								}
							}

							break;
						}
						case 6:
						{
							BrickInfo brickInfo = new BrickInfo("11212.dat", 3, 3, false);
							brickInfo.posX = 1;
							brickInfo.posZ = 1;
							for (int w = 0; w < 3; w++)
							{
								for (int h = 0; h < height; h++)
								{
									brickWorld[w, 1, h] = brickInfo;
								}
							}

							brickInfo = new BrickInfo("11212.dat", 3, 3, false);
							brickInfo.posX = 4;
							brickInfo.posZ = 1;
							for (int w = 3; w < width; w++)
							{
								for (int h = 0; h < height; h++)
								{
									brickWorld[w, 1, h] = brickInfo;
								}
							}

							break;
						}
						default:
						{
							if (width % 2 == 1)
							{
								if (subFromWidth1 % 2 == 1)
								{
									getPlateCombination(brickWorld, subFromWidth1 + 1, height);
									getPlateCombination(brickWorld, subFromWidth1 - 1, height, subFromWidth1 + 4, 0);

									BrickInfo brickInfo = new BrickInfo("11212.dat", 3, 3, false);
									brickInfo.posX = halfWidth + 1;
									brickInfo.posZ = halfHeight;
									for (int w = subFromWidth1 + 1; w <= halfWidth + 2; w++)
									{
										for (int h = 0; h < height; h++)
										{
											brickWorld[w, 1, h] = brickInfo;
										}
									}
								}
								else
								{
									getPlateCombination(brickWorld, subFromWidth1, height);
									mirrorBrickWorld(brickWorld, 0, 0, halfWidth + 2, 0, subFromWidth1, height);
									BrickInfo brickInfo = new BrickInfo("11212.dat", 3, 3, false);
									brickInfo.posX = halfWidth;
									brickInfo.posZ = halfHeight;
									for (int w = subFromWidth1; w <= halfWidth + 1; w++)
									{
										for (int h = 0; h < height; h++)
										{
											brickWorld[w, 1, h] = brickInfo;
										}
									}
								}
							}
							else
							{
								getPlateCombination(brickWorld, halfWidth, height);
								mirrorBrickWorld(brickWorld, 0, 0, halfWidth, 0, halfWidth, height);
							}

							break;
						}
					}
				}

				return;
			}
			else if (width == 4 || height == 4)
			{
				if (width == 4)
				{
					// Four wide and five tall splits into two 2 x 5 columns, the second mirrored
					// from the first.
					if (height == 5)
					{
						getPlateCombination(brickWorld, 2, height);
						mirrorBrickWorld(brickWorld, 0, 0, 2, 0, 2, height);
					}
					else
					{
						if (subFromHeight1 % 2 == 1)
						{
							getPlateCombination(brickWorld, width, subFromHeight1 + 1);
							getPlateCombination(brickWorld, width, subFromHeight1 - 1, 0, subFromHeight1 + 4);
							for (int i = 0; i < 2; i++)
							{
								BrickInfo brickInfo = new BrickInfo("3021.dat", 3, 2, false);
								brickInfo.posX = 0.5f + i * 2;
								brickInfo.posZ = halfHeight + 1;
								brickInfo.Rotation = 90;
								for (int w = i * 2; w <= i * 2 + 1; w++)
								{
									for (int h = subFromHeight1 + 1; h <= halfHeight + 2; h++)
									{
										brickWorld[w, 1, h] = brickInfo;
									}
								}
							}
						}
						else
						{
							getPlateCombination(brickWorld, width, subFromHeight1);
							mirrorBrickWorld(brickWorld, 0, 0, 0, halfHeight + 2, width, subFromHeight1);
							for (int i = 0; i < 2; i++)
							{
								BrickInfo brickInfo = new BrickInfo("3021.dat", 3, 2, false);
								brickInfo.posX = 0.5f + i * 2;
								brickInfo.posZ = halfHeight;
								brickInfo.Rotation = 90;
								for (int w = i * 2; w <= i * 2 + 1; w++)
								{
									for (int h = subFromHeight1; h <= halfHeight + 1; h++)
									{
										brickWorld[w, 1, h] = brickInfo;
									}
								}
							}
						}
					}
				} // width == 4
				else
				{
					if (width == 5)
					{
						getPlateCombination(brickWorld, width, 2);
						mirrorBrickWorld(brickWorld, 0, 0, 0, 2, width, 2);
					}
					else
					{
						if (subFromWidth1 % 2 == 1)
						{
							getPlateCombination(brickWorld, subFromWidth1 + 1, height);
							getPlateCombination(brickWorld, subFromWidth1 - 1, height, subFromWidth1 + 4, 0);
							for (int i = 0; i < 2; i++)
							{
								BrickInfo brickInfo = new BrickInfo("3021.dat", 3, 2, false);
								brickInfo.posX = halfWidth + 1;
								brickInfo.posZ = 0.5f + i * 2;
								for (int w = subFromWidth1 + 1; w <= halfWidth + 2; w++)
								{
									for (int h = i * 2; h <= i * 2 + 1; h++)
									{
										brickWorld[w, 1, h] = brickInfo;
									}
								}
							}
						}
						else
						{
							getPlateCombination(brickWorld, subFromWidth1, height);
							mirrorBrickWorld(brickWorld, 0, 0, halfWidth + 2, 0, subFromWidth1, height);
							for (int i = 0; i < 2; i++)
							{
								BrickInfo brickInfo = new BrickInfo("3021.dat", 3, 2, false);
								brickInfo.posX = halfWidth;
								brickInfo.posZ = 0.5f + i * 2;
								for (int w = subFromWidth1; w <= halfWidth + 1; w++)
								{
									for (int h = i * 2; h <= i * 2 + 1; h++)
									{
										brickWorld[w, 1, h] = brickInfo;
									}
								}
							}
						}
					}
				} // width != 4

				return;
			}
			else if (width == 5 || height == 5)
			{
				// A 5 side is split into 2 + 3, both of which have their own layouts.
				if (width == 5)
				{
					getPlateCombination(brickWorld, 2, height);
					getPlateCombination(brickWorld, 3, height, 2, 0);
				}
				else
				{
					getPlateCombination(brickWorld, width, 2);
					getPlateCombination(brickWorld, width, 3, 0, 2);
				}

				return;
			}
			else if (width == 6 || height == 6)
			{
				// A 6 side is split into 4 + 2, so the odd other side is handled by the 4- and
				// 2-wide cases.
				if (width == 6)
				{
					getPlateCombination(brickWorld, 4, height);
					getPlateCombination(brickWorld, 2, height, 4, 0);
				}
				else
				{
					getPlateCombination(brickWorld, width, 4);
					getPlateCombination(brickWorld, width, 2, 0, 4);
				}

				return;
			}
		}

		// Both sides are odd. A 3 x 3 plate sits at the centre cross, and four corner blocks fill
		// the rest. addW and addH shift the cross by one so that every corner block has even
		// sides. For width 11: half 5, sub 4, addW 0, so the corner block is 4 wide, the cross
		// covers columns 4 to 6, and the far block starts at 7. For width 13: sub 5, addW 1, so
		// the corner block is 6 wide, the cross covers 6 to 8, and the far block starts at 9 with
		// width 4.
		if (height % 2 == 1 && width % 2 == 1)
		{
			int addW = 0, addH = 0;
			if (subFromWidth1 % 2 == 1)
			{
				addW = 1;
			}

			if (subFromHeight1 % 2 == 1)
			{
				addH = 1;
			}

			getPlateCombination(brickWorld, subFromWidth1 + addW, subFromHeight1 + addH);
			// When both shifts are zero, all four corner blocks are the same size, so three are
			// mirrors of the first. In the other cases the blocks differ in size, and the
			// mismatched ones are computed on their own.
			if (addW == 0 && addH == 0)
			{
				mirrorBrickWorld(brickWorld, 0, 0, subFromWidth1 + 3, 0, subFromWidth1 - addW, subFromHeight1 - addH);
				mirrorBrickWorld(brickWorld, 0, 0, 0, subFromHeight1 + 3, subFromWidth1 - addW,
					subFromHeight1 - addH);
				mirrorBrickWorld(brickWorld, 0, 0, subFromWidth1 + 3, subFromHeight1 + 3, subFromWidth1 - addW,
					subFromHeight1 - addH);
			}
			else if (addW == 1 && addH == 0)
			{
				mirrorBrickWorld(brickWorld, 0, 0, 0, subFromHeight1 + 3, subFromWidth1 + addW, subFromHeight1 - addH);
				getPlateCombination(brickWorld, subFromWidth1 - addW, subFromHeight1 - addH,
					subFromWidth1 + addW + 3, 0);
				mirrorBrickWorld(brickWorld, subFromWidth1 + addW + 3, 0, subFromWidth1 + 3 + addW,
					subFromHeight1 + 3, subFromWidth1 - addW, subFromHeight1 - addH);
			}
			else if (addW == 0 && addH == 1)
			{
				mirrorBrickWorld(brickWorld, 0, 0, subFromWidth1 + 3, 0, subFromWidth1 - addW, subFromHeight1 + addH);
				getPlateCombination(brickWorld, subFromWidth1, subFromHeight1 - addH, 0, subFromHeight1 + addH + 3);
				mirrorBrickWorld(brickWorld, 0, subFromHeight1 + addH + 3, subFromWidth1 + 3,
					subFromHeight1 + addH + 3, subFromWidth1 - addW, subFromHeight1 - addH);
			}
			else if (addW == 1 && addH == 1)
			{
				getPlateCombination(brickWorld, subFromWidth1 - addW, subFromHeight1 + addH,
					subFromWidth1 + addW + 3, 0);
				getPlateCombination(brickWorld, subFromWidth1 + addW, subFromHeight1 - addH, 0,
					subFromHeight1 + addH + 3);
				getPlateCombination(brickWorld, subFromWidth1 - addW, subFromHeight1 - addH,
					subFromWidth1 + addW + 3,
					subFromHeight1 + addH + 3);
			}
			
			// Create middle brick
			BrickInfo brickInfo = new BrickInfo("11212.dat", 3, 3, false);
			brickInfo.posX = halfWidth + addW;
			brickInfo.posZ = halfHeight + addH;
			for (int x = subFromWidth1 + addW; x <= halfWidth + 1 + addW; x++)
			{
				for (int z = subFromHeight1 + addH; z <= halfHeight + 1 + addH; z++)
				{
					brickWorld[x, 1, z] = brickInfo;
				}
			}

			// Fence for middle brick
			for (int index1 = 0; index1 < (subFromWidth1 + addW) / 2; index1++)
			{
				brickInfo = new BrickInfo("3021.dat", 3, 2, false);
				brickInfo.Rotation = 90;
				brickInfo.posX = 0.5f + index1 * 2;
				brickInfo.posZ = halfHeight + addH;
				for (int x = index1 * 2; x <= index1 * 2 + 1; x++)
				{
					for (int z = subFromHeight1 + addH; z <= halfHeight + 1 + addH; z++)
					{
						brickWorld[x, 1, z] = brickInfo;
					}
				}
			}

			for (int index1 = 0; index1 < (subFromWidth1 - addW) / 2; index1++)
			{
				brickInfo = new BrickInfo("3021.dat", 3, 2, false);
				brickInfo.Rotation = 90;
				brickInfo.posX = 0.5f + index1 * 2 + subFromWidth1 + addW + 3;
				brickInfo.posZ = halfHeight + addH;
				for (int x = index1 * 2; x <= index1 * 2 + 1; x++)
				{
					for (int z = subFromHeight1 + addH; z <= halfHeight + 1 + addH; z++)
					{
						brickWorld[x + subFromWidth1 + addW + 3, 1, z] = brickInfo;
					}
				}
			}

			for (int index1 = 0; index1 < (subFromHeight1 + addH) / 2; index1++)
			{
				brickInfo = new BrickInfo("3021.dat", 3, 2, false);
				brickInfo.posX = halfWidth + addW;
				brickInfo.posZ = 0.5f + index1 * 2;
				for (int x = subFromWidth1 + addW; x <= halfWidth + 1 + addW; x++)
				{
					for (int z = index1 * 2; z <= index1 * 2 + 1; z++)
					{
						brickWorld[x, 1, z] = brickInfo;
					}
				}
			}

			for (int index1 = 0; index1 < (subFromHeight1 - addH) / 2; index1++)
			{
				brickInfo = new BrickInfo("3021.dat", 3, 2, false);
				brickInfo.posX = halfWidth + addW;
				brickInfo.posZ = 0.5f + index1 * 2 + subFromHeight1 + addH + 3;
				for (int x = subFromWidth1 + addW; x <= halfWidth + 1 + addW; x++)
				{
					for (int z = index1 * 2; z <= index1 * 2 + 1; z++)
					{
						brickWorld[x, 1, z + subFromHeight1 + addH + 3] = brickInfo;
					}
				}
			}
		}
		else if (height % 2 == 1)
		{
			int addW = 0, addH = 0;
			if (subFromWidth1 % 2 == 1)
			{
				addW = 1;
			}

			if (subFromHeight1 % 2 == 1)
			{
				addH = 1;
			}

			getPlateCombination(brickWorld, halfWidth + addW, subFromHeight1 + addH);
			if (addW == 0 && addH == 0)
			{
				mirrorBrickWorld(brickWorld, 0, 0, halfWidth, 0, halfWidth, subFromHeight1);
				mirrorBrickWorld(brickWorld, 0, 0, 0, subFromHeight1 + 3, halfWidth, subFromHeight1);
				mirrorBrickWorld(brickWorld, 0, 0, halfWidth, subFromHeight1 + 3, halfWidth, subFromHeight1);
			}
			else if (addW == 1 && addH == 0)
			{
				mirrorBrickWorld(brickWorld, 0, 0, 0, subFromHeight1 + 3, halfWidth + addW, subFromHeight1);
				getPlateCombination(brickWorld, halfWidth - addW, subFromHeight1, halfWidth + addW, 0);
				mirrorBrickWorld(brickWorld, halfWidth + addW, 0, halfWidth + addW, subFromHeight1 + 3,
					halfWidth - addW, subFromHeight1);
			}
			else if (addW == 0 && addH == 1)
			{
				mirrorBrickWorld(brickWorld, 0, 0, halfWidth, 0, halfWidth, subFromHeight1 + addH);
				getPlateCombination(brickWorld, halfWidth, subFromHeight1 - addH, 0, subFromHeight1 + addH + 3);
				mirrorBrickWorld(brickWorld, 0, subFromHeight1 + addH + 3, halfWidth, subFromHeight1 + addH + 3,
					halfWidth, subFromHeight1 - addH);
			}
			else if (addW == 1 && addH == 1)
			{
				getPlateCombination(brickWorld, halfWidth - addW, subFromHeight1 + addH, halfWidth + addW, 0);
				getPlateCombination(brickWorld, halfWidth + addW, subFromHeight1 - addH, 0, subFromHeight1 + addH + 3);
				getPlateCombination(brickWorld, halfWidth - addW, subFromHeight1 - addH, halfWidth + addW,
					subFromHeight1 + addH + 3);
			}
			
			// Create middle brick
			BrickInfo brickInfo = new BrickInfo("3021.dat", 3, 2, false);
			brickInfo.posX = halfWidth + addW - 0.5f;
			brickInfo.posZ = halfHeight + addH;
			brickInfo.Rotation = 90;
			for (int x = subFromWidth1 + addW; x <= halfWidth + addW; x++)
			{
				for (int z = subFromHeight1 + addH; z <= halfHeight + 1 + addH; z++)
				{
					brickWorld[x, 1, z] = brickInfo;
				}
			}

			// Fence for middle brick
			for (int index1 = 0; index1 < (subFromWidth1 + addW) / 2; index1++)
			{
				brickInfo = new BrickInfo("3021.dat", 3, 2, false);
				brickInfo.Rotation = 90;
				brickInfo.posX = 0.5f + index1 * 2;
				brickInfo.posZ = halfHeight + addH;
				for (int x = index1 * 2; x <= index1 * 2 + 1; x++)
				{
					for (int z = subFromHeight1 + addH; z <= halfHeight + 1 + addH; z++)
					{
						brickWorld[x, 1, z] = brickInfo;
					}
				}
			}

			for (int index1 = 0; index1 < (subFromWidth1 - addW) / 2; index1++)
			{
				brickInfo = new BrickInfo("3021.dat", 3, 2, false);
				brickInfo.Rotation = 90;
				brickInfo.posX = 0.5f + index1 * 2 + subFromWidth1 + addW + 2f;
				brickInfo.posZ = halfHeight + addH;
				for (int x = index1 * 2; x <= index1 * 2 + 1; x++)
				{
					for (int z = subFromHeight1 + addH; z <= halfHeight + 1 + addH; z++)
					{
						brickWorld[x + subFromWidth1 + addW + 2, 1, z] = brickInfo;
					}
				}
			}
		}
		else if (width % 2 == 1)
		{
			int addW = 0, addH = 0;
			if (subFromWidth1 % 2 == 1)
			{
				addW = 1;
			}

			if (subFromHeight1 % 2 == 1)
			{
				addH = 1;
			}

			getPlateCombination(brickWorld, subFromWidth1 + addW, halfHeight + addH);
			if (addW == 0 && addH == 0)
			{
				mirrorBrickWorld(brickWorld, 0, 0, subFromWidth1 + 3, 0, subFromWidth1, halfHeight);
				mirrorBrickWorld(brickWorld, 0, 0, 0, halfHeight, subFromWidth1, halfHeight);
				mirrorBrickWorld(brickWorld, 0, 0, subFromWidth1 + 3, halfHeight, subFromWidth1, halfHeight);
			}
			else if (addW == 1 && addH == 0)
			{
				getPlateCombination(brickWorld, subFromWidth1 - addW, halfHeight, subFromWidth1 + 3 + addW, 0);
				mirrorBrickWorld(brickWorld, 0, 0, 0, halfHeight, subFromWidth1 + addW, halfHeight);
				mirrorBrickWorld(brickWorld, subFromWidth1 + 3 + addW, 0, subFromWidth1 + 3 + addW, halfHeight,
					subFromWidth1 - addW, halfHeight);
			}
			else if (addW == 0 && addH == 1)
			{
				mirrorBrickWorld(brickWorld, 0, 0, subFromWidth1 + 3, 0, subFromWidth1, halfHeight + addH);
				getPlateCombination(brickWorld, subFromWidth1, halfHeight - addH, 0, halfHeight + addH);
				mirrorBrickWorld(brickWorld, 0, halfHeight + addH, subFromWidth1 + 3, halfHeight + addH,
					subFromWidth1, halfHeight - addH);
			}
			else if (addW == 1 && addH == 1)
			{
				getPlateCombination(brickWorld, subFromWidth1 - addH, halfHeight + addH, subFromWidth1 + 3 + addW, 0);
				getPlateCombination(brickWorld, subFromWidth1 + addW, halfHeight - addH, 0, halfHeight + addH);
				getPlateCombination(brickWorld, subFromWidth1 - addW, halfHeight - addH, subFromWidth1 + 3 + addW,
					halfHeight + addH);
			}

			// Create middle brick
			BrickInfo brickInfo = new BrickInfo("3021.dat", 3, 2, false);
			brickInfo.posX = halfWidth + addW;
			brickInfo.posZ = halfHeight + addH - 0.5f;
			for (int x = subFromWidth1 + addW; x <= halfWidth + 1 + addW; x++)
			{
				for (int z = subFromHeight1 + addH; z <= halfHeight + addH; z++)
				{
					brickWorld[x, 1, z] = brickInfo;
				}
			}

			// Fence for middle brick
			for (int index1 = 0; index1 < (subFromHeight1 + addH) / 2; index1++)
			{
				brickInfo = new BrickInfo("3021.dat", 3, 2, false);
				brickInfo.posX = halfWidth + addW;
				brickInfo.posZ = 0.5f + index1 * 2;
				for (int x = subFromWidth1 + addW; x <= halfWidth + 1 + addW; x++)
				{
					for (int z = index1 * 2; z <= index1 * 2 + 1; z++)
					{
						brickWorld[x, 1, z] = brickInfo;
					}
				}
			}

			for (int index1 = 0; index1 < (subFromHeight1 - addH) / 2; index1++)
			{
				brickInfo = new BrickInfo("3021.dat", 3, 2, false);
				brickInfo.posX = halfWidth + addW;
				brickInfo.posZ = 0.5f + index1 * 2 + (subFromHeight1 + addH) + 2f;
				for (int x = subFromWidth1 + addW; x <= halfWidth + 1 + addW; x++)
				{
					for (int z = index1 * 2; z <= index1 * 2 + 1; z++)
					{
						brickWorld[x, 1, z + (subFromHeight1 + addH) + 2] = brickInfo;
					}
				}
			}
		}
		else
		{
			// Even x even is tiled with 2 x 2 plates. Larger plates come later from
			// mergeFullFilledBrickWorld.
			for (int x = 0; x < halfWidth; x++)
			{
				for (int z = 0; z < halfHeight; z++)
				{
					BrickInfo brickInfo = new BrickInfo("3022.dat", 2, 2, false);
					brickInfo.posX = 0.5f + x * 2;
					brickInfo.posZ = 0.5f + z * 2;
					for (int w = x * 2; w <= x * 2 + 1; w++)
					{
						for (int h = z * 2; h <= z * 2 + 1; h++)
						{
							brickWorld[w, 1, h] = brickInfo;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// This greedily replaces groups of small plates in a region with larger ones, trying the
	/// biggest size first and then its turned form. A rectangle qualifies only if no piece crosses
	/// its border, meaning no cell just outside any edge holds the same piece as the cell just
	/// inside. Merging whole pieces this way never splits one.
	/// </summary>
	void mergeFullFilledBrickWorld(BrickInfo[,,] brickWorld, int fromX, int fromZ, int sizeX, int sizeZ, int y = 1)
	{
		HashSet<BrickInfo> usedBrickInfos = new HashSet<BrickInfo>();
		int toX = fromX + sizeX, toZ = fromZ + sizeZ;
		var sizesList = new List<KeyValuePair<int, int>>();
		sizesList.Add(new KeyValuePair<int, int>(8, 8));
		sizesList.Add(new KeyValuePair<int, int>(6, 6));
		sizesList.Add(new KeyValuePair<int, int>(12, 4));
		sizesList.Add(new KeyValuePair<int, int>(10, 4));
		sizesList.Add(new KeyValuePair<int, int>(8, 4));
		sizesList.Add(new KeyValuePair<int, int>(6, 4));
		sizesList.Add(new KeyValuePair<int, int>(10, 2));
		sizesList.Add(new KeyValuePair<int, int>(8, 2));
		sizesList.Add(new KeyValuePair<int, int>(6, 2));
		sizesList.Add(new KeyValuePair<int, int>(4, 2));

		for (int x = fromX; x < toX; x++)
		{
			for (int z = fromZ; z < toZ; z++)
			{
				BrickInfo brickInfo = brickWorld[x, y, z];
				// Once a cell's piece has been seen, its other cells are skipped. After a merge,
				// the new piece is added, so the rest of the rectangle is skipped too.
				if (usedBrickInfos.Contains(brickInfo))
				{
					continue;
				}

				usedBrickInfos.Add(brickInfo);
				foreach (KeyValuePair<int, int> size in sizesList)
				{
					bool isMergeable = true;
					int xSize = size.Key, ySize = size.Value;
					isMergeable = false;
					if (x + xSize <= toX && z + ySize <= toZ)
					{
						isMergeable = true;
						if (x != 0)
						{
							for (int _y = 0; _y < ySize; _y++)
							{
								if (brickWorld[x - 1, 1, z + _y] == brickWorld[x, 1, z + _y])
								{
									isMergeable = false;
									break;
								}
							}
						}

						// The border test is skipped at the region edge, where no outside cell
						// exists to compare.
						if (isMergeable && x + xSize + 1 <= toX)
						{
							for (int _y = 0; _y < ySize; _y++)
							{
								if (brickWorld[x + xSize - 1, 1, z + _y] == brickWorld[x + xSize, 1, z + _y])
								{
									isMergeable = false;
									break;
								}
							}
						}

						if (isMergeable && z + ySize + 1 <= toZ)
						{
							for (int _x = 0; _x < xSize; _x++)
							{
								if (brickWorld[x + _x, 1, z + ySize - 1] == brickWorld[x + _x, 1, z + ySize])
								{
									isMergeable = false;
									break;
								}
							}
						}

						if (isMergeable && z != 0)
						{
							for (int _x = 0; _x < xSize; _x++)
							{
								if (brickWorld[x + _x, 1, z - 1] == brickWorld[x + _x, 1, z])
								{
									isMergeable = false;
									break;
								}
							}
						}
					}

					if (isMergeable)
					{
						mergeBricksInto(brickWorld, x, z, xSize, ySize, false, y);
						usedBrickInfos.Add(brickWorld[x, y, z]);
						break;
					}

					if (size.Key != size.Value)
					{
						xSize = size.Value;
						ySize = size.Key;
						isMergeable = false;
						if (x + xSize <= toX && z + ySize <= toZ)
						{
							isMergeable = true;
							if (x != 0)
							{
								for (int _y = 0; _y < ySize; _y++)
								{
									if (brickWorld[x - 1, 1, z + _y] == brickWorld[x, 1, z + _y])
									{
										isMergeable = false;
										break;
									}
								}
							}

							if (isMergeable && x + xSize + 1 <= toX)
							{
								for (int _y = 0; _y < ySize; _y++)
								{
									if (brickWorld[x + xSize - 1, 1, z + _y] == brickWorld[x + xSize, 1, z + _y])
									{
										isMergeable = false;
										break;
									}
								}
							}

							if (isMergeable && z != 0)
							{
								for (int _x = 0; _x < xSize; _x++)
								{
									if (brickWorld[x + _x, 1, z - 1] == brickWorld[x + _x, 1, z])
									{
										isMergeable = false;
										break;
									}
								}
							}

							if (isMergeable && z + ySize + 1 <= toZ)
							{
								for (int _x = 0; _x < xSize; _x++)
								{
									if (brickWorld[x + _x, 1, z + ySize - 1] == brickWorld[x + _x, 1, z + ySize])
									{
										isMergeable = false;
										break;
									}
								}
							}
						}

						if (isMergeable)
						{
							mergeBricksInto(brickWorld, x, z, xSize, ySize, true, y);
							usedBrickInfos.Add(brickWorld[x, y, z]);
							break;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// This is the merge pass for the bottom layer. Besides the border rule, every cell in the
	/// rectangle must be occupied, so empty gaps are never covered. It also allows smaller and
	/// one-wide sizes, and it scans z in the outer loop.
	/// </summary>
	void mergeBricks(BrickInfo[,,] brickWorld, int fromX, int fromZ, int sizeX, int sizeZ, int y = 1)
	{
		HashSet<BrickInfo> usedBrickInfos = new HashSet<BrickInfo>();
		int toX = fromX + sizeX, toZ = fromZ + sizeZ;
		var sizesList = new List<KeyValuePair<int, int>>();

		sizesList.Add(new KeyValuePair<int, int>(8, 8));
		sizesList.Add(new KeyValuePair<int, int>(6, 6));
		sizesList.Add(new KeyValuePair<int, int>(12, 4));
		sizesList.Add(new KeyValuePair<int, int>(10, 4));
		sizesList.Add(new KeyValuePair<int, int>(8, 4));
		sizesList.Add(new KeyValuePair<int, int>(6, 4));
		sizesList.Add(new KeyValuePair<int, int>(10, 2));
		sizesList.Add(new KeyValuePair<int, int>(3, 3));
		sizesList.Add(new KeyValuePair<int, int>(8, 2));
		sizesList.Add(new KeyValuePair<int, int>(6, 2));
		sizesList.Add(new KeyValuePair<int, int>(4, 2));
		sizesList.Add(new KeyValuePair<int, int>(2, 2));
		sizesList.Add(new KeyValuePair<int, int>(3, 2));
		sizesList.Add(new KeyValuePair<int, int>(12, 1));
		sizesList.Add(new KeyValuePair<int, int>(10, 1));
		sizesList.Add(new KeyValuePair<int, int>(8, 1));
		sizesList.Add(new KeyValuePair<int, int>(6, 1));
		sizesList.Add(new KeyValuePair<int, int>(4, 1));
		sizesList.Add(new KeyValuePair<int, int>(3, 1));
		sizesList.Add(new KeyValuePair<int, int>(2, 1));

		for (int z = fromZ; z < toZ; z++)
		{
			for (int x = fromX; x < toX; x++)
			{
				BrickInfo brickInfo = brickWorld[x, y, z];
				if (usedBrickInfos.Contains(brickInfo))
				{
					continue;
				}

				usedBrickInfos.Add(brickInfo);
				foreach (KeyValuePair<int, int> size in sizesList)
				{
					bool isMergeable = true;
					int xSize = size.Key, ySize = size.Value;
					isMergeable = false;
					if (x + xSize <= toX && z + ySize <= toZ)
					{
						isMergeable = true;
						if (x != 0)
						{
							for (int _y = 0; _y < ySize; _y++)
							{
								if (brickWorld[x - 1, y, z + _y] == brickWorld[x, y, z + _y])
								{
									isMergeable = false;
									break;
								}
							}
						}

						if (isMergeable && x + xSize + 1 <= toX)
						{
							for (int _y = 0; _y < ySize; _y++)
							{
								if (brickWorld[x + xSize - 1, y, z + _y] == brickWorld[x + xSize, y, z + _y])
								{
									isMergeable = false;
									break;
								}
							}
						}

						if (isMergeable && z + ySize + 1 <= toZ)
						{
							for (int _x = 0; _x < xSize; _x++)
							{
								if (brickWorld[x + _x, y, z + ySize - 1] == brickWorld[x + _x, y, z + ySize])
								{
									isMergeable = false;
									break;
								}
							}
						}

						if (isMergeable && z != 0)
						{
							for (int _x = 0; _x < xSize; _x++)
							{
								if (brickWorld[x + _x, y, z - 1] == brickWorld[x + _x, y, z])
								{
									isMergeable = false;
									break;
								}
							}
						}

						if (isMergeable)
						{
							for (int _x = x; _x < x + xSize; _x++)
							{
								for (int _y = z; _y < z + ySize; _y++)
								{
									if (brickWorld[_x, y, _y] == null)
									{
										isMergeable = false;
										break;
									}
								}

								if (!isMergeable)
								{
									break;
								}
							}
						}
					}

					if (isMergeable)
					{
						mergeBricksInto(brickWorld, x, z, xSize, ySize, false, y);
						usedBrickInfos.Add(brickWorld[x, y, z]);
						break;
					}

					if (size.Key != size.Value)
					{
						xSize = size.Value;
						ySize = size.Key;
						isMergeable = false;
						if (x + xSize <= toX && z + ySize <= toZ)
						{
							isMergeable = true;
							if (x != 0)
							{
								for (int _y = 0; _y < ySize; _y++)
								{
									if (brickWorld[x - 1, y, z + _y] == brickWorld[x, y, z + _y])
									{
										isMergeable = false;
										break;
									}
								}
							}

							if (isMergeable && x + xSize + 1 <= toX)
							{
								for (int _y = 0; _y < ySize; _y++)
								{
									if (brickWorld[x + xSize - 1, y, z + _y] == brickWorld[x + xSize, y, z + _y])
									{
										isMergeable = false;
										break;
									}
								}
							}

							if (isMergeable && z != 0)
							{
								for (int _x = 0; _x < xSize; _x++)
								{
									if (brickWorld[x + _x, y, z - 1] == brickWorld[x + _x, y, z])
									{
										isMergeable = false;
										break;
									}
								}
							}

							if (isMergeable && z + ySize + 1 <= toZ)
							{
								for (int _x = 0; _x < xSize; _x++)
								{
									if (brickWorld[x + _x, y, z + ySize - 1] == brickWorld[x + _x, y, z + ySize])
									{
										isMergeable = false;
										break;
									}
								}
							}

							// Check if all remaining space is filled
							if (isMergeable)
							{
								for (int _x = x; _x < x + xSize; _x++)
								{
									for (int _y = z; _y < z + ySize; _y++)
									{
										if (brickWorld[_x, y, _y] == null)
										{
											isMergeable = false;
											break;
										}
									}

									if (!isMergeable)
									{
										break;
									}
								}
							}
						}

						if (isMergeable)
						{
							mergeBricksInto(brickWorld, x, z, xSize, ySize, true, y);
							usedBrickInfos.Add(brickWorld[x, y, z]);
							break;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// sizeX and sizeZ are the rectangle's extent in the grid. When the rectangle is turned, the
	/// part's own length and width are swapped back so the catalogue lookup matches. Any size not
	/// listed leaves the cells unchanged.
	/// </summary>
	void mergeBricksInto(BrickInfo[,,] brickWorld, int startX, int startZ, int sizeX, int sizeZ, bool isRotated,
		int y = 1)
	{
		int xSize = isRotated ? sizeZ : sizeX;
		int ySize = isRotated ? sizeX : sizeZ;
		BrickInfo newBrickInfo = null;

		if (xSize == 8 && ySize == 8)
		{
			newBrickInfo = new BrickInfo("41539.dat", 8, 8, false);
		}
		else if (xSize == 6 && ySize == 6)
		{
			newBrickInfo = new BrickInfo("3958.dat", 6, 6, false);
		}
		else if (xSize == 12 && ySize == 4)
		{
			newBrickInfo = new BrickInfo("3029.dat", 12, 4, false);
		}
		else if (xSize == 10 && ySize == 4)
		{
			newBrickInfo = new BrickInfo("3030.dat", 10, 4, false);
		}
		else if (xSize == 8 && ySize == 4)
		{
			newBrickInfo = new BrickInfo("3035.dat", 8, 4, false);
		}
		else if (xSize == 6 && ySize == 4)
		{
			newBrickInfo = new BrickInfo("3032.dat", 6, 4, false);
		}
		else if (xSize == 3 && ySize == 3)
		{
			newBrickInfo = new BrickInfo("11212.dat", 3, 3, false);
		}
		else if (xSize == 10 && ySize == 2)
		{
			newBrickInfo = new BrickInfo("3832.dat", 10, 2, false);
		}
		else if (xSize == 8 && ySize == 2)
		{
			newBrickInfo = new BrickInfo("3034.dat", 8, 2, false);
		}
		else if (xSize == 6 && ySize == 2)
		{
			newBrickInfo = new BrickInfo("3795.dat", 6, 2, false);
		}
		else if (xSize == 4 && ySize == 2)
		{
			newBrickInfo = new BrickInfo("3020.dat", 4, 2, false);
		}
		else if (xSize == 3 && ySize == 2)
		{
			newBrickInfo = new BrickInfo("3021.dat", 3, 2, false);
		}
		else if (xSize == 2 && ySize == 2)
		{
			newBrickInfo = new BrickInfo("3022.dat", 2, 2, false);
		}
		else if (xSize == 12 && ySize == 1)
		{
			newBrickInfo = new BrickInfo("60479.dat", 12, 1, false);
		}
		else if (xSize == 10 && ySize == 1)
		{
			newBrickInfo = new BrickInfo("4477.dat", 10, 1, false);
		}
		else if (xSize == 8 && ySize == 1)
		{
			newBrickInfo = new BrickInfo("3460.dat", 8, 1, false);
		}
		else if (xSize == 6 && ySize == 1)
		{
			newBrickInfo = new BrickInfo("3666.dat", 6, 1, false);
		}
		else if (xSize == 4 && ySize == 1)
		{
			newBrickInfo = new BrickInfo("3710.dat", 4, 1, false);
		}
		else if (xSize == 3 && ySize == 1)
		{
			newBrickInfo = new BrickInfo("3623.dat", 3, 1, false);
		}
		else if (xSize == 2 && ySize == 1)
		{
			newBrickInfo = new BrickInfo("3023.dat", 3, 1, false);
		}
		else
		{
			Debug.Log("MergeBricksInto_Missing: " + xSize + ", " + ySize);
			return;
		}

		// posX and posZ give the centre of the rectangle in cell units. A 4 x 2 rectangle at (2,
		// 6) is centred at (3.5, 6.5).
		newBrickInfo.posX = startX + (sizeX - 1) / 2.0f;
		newBrickInfo.posZ = startZ + (sizeZ - 1) / 2.0f;
		newBrickInfo.Rotation = isRotated ? 90 : 0;
		for (int x = startX; x < startX + sizeX; x++)
		{
			for (int z = startZ; z < startZ + sizeZ; z++)
			{
				brickWorld[x, y, z] = newBrickInfo;
			}
		}
	}

	public void ImportMosaicFromViewport()
	{
		var min = Vector3.zero;
		var max = Vector3.zero;
		bool isFirst = true;
		Vector3[] points;

		foreach (var part in _loadedFileService.LoadedFile.ActiveModel.SubLDrawPartsList)
		{
			if (!part.IsHided)
			{
				points = part.GetBoundsVertices();
				if (points != null)
				{
					// On the first point, min and max both start at points[0]. The other seven
					// corners of that part then widen the box.
					for (int i = 0; i < 8; i++)
					{
						if (isFirst)
						{
							min = points[0];
							max = points[0];
							isFirst = false;
						}
						else
						{
							if (points[i].x < min.x)
							{
								min.x = points[i].x;
							}

							if (points[i].y < min.y)
							{
								min.y = points[i].y;
							}

							if (points[i].z < min.z)
							{
								min.z = points[i].z;
							}

							if (points[i].x > max.x)
							{
								max.x = points[i].x;
							}

							if (points[i].y > max.y)
							{
								max.y = points[i].y;
							}

							if (points[i].z > max.z)
							{
								max.z = points[i].z;
							}
						}
					}
				}
			}
		}

		Bounds bnds = new Bounds((min + max) / 2f, (max - min));
		// The viewport model is sampled at one cell per 20 units, with the size rounded down. A
		// footprint smaller than 2 x 2 cells is not turned into an image.
		int width = (int)(bnds.size.x / 20);
		int height = (int)(bnds.size.z / 20);

		if (width < 2 || height < 2)
		{
			return;
		}

		Color[] cols = new Color[width * height];

		for (int x = 0; x < width; x++)
		{
			for (int y = 0; y < height; y++)
			{
				// Each ray starts 10 units below the model's lowest point and points up, through
				// the centre of one cell. Row y counts down from max z, so the pixel at y * width
				// + x takes the colour of the first part seen from below.
				var ray = new Ray(
					new Vector3(bnds.min.x + x * 20 + 10, bnds.min.y - 10,
						bnds.max.z - y * 20 - 10),
					Vector3.up);
				if (Physics.Raycast(ray, out var hit, Mathf.Infinity,
					    1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("Ignore Raycast")))
				{
					LDrawPart submodel;

					LDrawPart topParent;
					var localPosition =
						UI_Script.Viewport.Viewport_BrickControl.FindPartTransform(hit.collider.transform, AssemblyManager.Instance,
							SubModelEditingManager.Instance, out submodel, out topParent);
					LDrawPart part = localPosition.GetComponent<DrawableElement>().LDrawPart;

					// A hit inside a submodel takes the submodel's colour. Otherwise the hit
					// part's own colour is used.
					if (submodel == null)
					{
						submodel = part;
					}

					cols[y * width + x] = submodel.Color;
				}
				else
				{
					// Cells with no hit become fully transparent pixels.
					cols[y * width + x] = new Color(0, 0, 0, 0);
				}
			}
		}

		Texture2D mosaicTex = new Texture2D(width, height, TextureFormat.ARGB32, false);
		mosaicTex.SetPixels(cols);
		mosaicTex.Apply();

		string fileName = Path.Combine(_cachedApplicationDataDirectory, k_MosaicImageFile);
		// A picture left over from an earlier session is removed first, so only this capture is
		// written.
		if (File.Exists(fileName))
		{
			File.Delete(fileName);
		}

		File.WriteAllBytes(fileName, mosaicTex.EncodeToPNG());
		DestroyImmediate(mosaicTex, true);
		MosaicConfig c = new MosaicConfig();
		c.Width = width;
		c.Height = height;
		// The captured picture keeps its colours unchanged, with both values at 1.
		c.V = c.Contrast = 1;
		Preferences.Instance.RecentlyOpenedMosaics.addMosaic(fileName, c, false);
		// The file name never changes between captures, so any cached textures for it are dropped
		// before it is opened again.
		Mosaic_LeftPanel.Current.ClearCachedData(fileName);
		Mosaic_LeftPanel.Current.NotifyOpenImage(true, fileName);
	}

	public void ClearMosaicFromViewport()
	{
		string fileName = Path.Combine(_cachedApplicationDataDirectory, k_MosaicImageFile);

		if (File.Exists(fileName))
		{
			File.Delete(fileName);
		}
	}

	public void Hide()
	{
		GetComponent<UIWidget>().alpha = 0.01f;
	}

	public void Show()
	{
		GetComponent<UIWidget>().alpha = 1f;
	}

	/// <summary>
	/// The window stays nearly invisible until brick info is ready. It is checked about once a
	/// second, and after more than 10 tries the window closes. If the service reports it is
	/// unavailable, an error is shown and the window closes once the user confirms it.
	/// </summary>
	private async UniTask PrepareBrickInfoAsync()
	{
		GetComponent<UIWidget>().alpha = 0.01f;
		ProgressCircular.Show("Preparing...");
		await UniTask.DelayFrame(2, PlayerLoopTiming.Update);

		int cnt = 0;
		while (!MosaicCreator.IsBrickInfoReady(_priceGuidePreferences))
		{
			ProgressCircular.Show("Preparing...");
			await UniTask.Delay(1000, ignoreTimeScale: false, PlayerLoopTiming.Update);
			cnt++;

			if (!await _thirdPartyServicesStatusService.Value.IsPriviNexServiceAvailableAsync())
			{
				ProgressCircular.Hide();

				OkayWindow.Instantiate("Privinex API is temporary unavailable. Please try it later.", "Error", true)
					.OnSubmit += delegate { HandleClose(); };
				return;
			}

			if (cnt > 10)
			{
				break;
			}
		}

		ProgressCircular.Hide();
		if (cnt > 10)
		{
			HandleClose();
			return;
		}

		await UniTask.DelayFrame(1, PlayerLoopTiming.Update);
		// The window only becomes visible and wires up its handlers after brick info is ready.
		GetComponent<UIWidget>().alpha = 1;
		_Start();
	}

	void Update()
	{
		if (isNeedUpdatePreview)
		{
			isNeedUpdatePreview = false;
			UpdatePreview();
		}
	}

	void Start()
	{
		// Start cannot await, so the preparation runs on its own.
		PrepareBrickInfoAsync().Forget();
	}

	void _Start()
	{
		m_GameObject_WelcomeText.SetActive(true);

		m_leftPanlel.onOpenImage += HandleOpenImage;
		m_preview.m_tabControl.onActived += HandleActiveTabChanged;

		EventDelegate.Add(m_Button_Close.onClick, HandleClose);
		EventDelegate.Add(m_Button_Import.onClick, HandleImport);
		EventDelegate.Add(m_Button_CreateMosaic.onClick, () => { m_preview.m_tabControl.SetActiveTab(1, true); });
		EventDelegate.Add(m_Button_WelcomeTextOpen.onClick, HandleOnOpen);

		// If the current model holds any parts, it is captured as the starting picture.
		if (_loadedFileService.LoadedFile != null)
		{
			if (_loadedFileService.LoadedFile?.ActiveModel.SubLDrawPartsList.Count != 0)
			{
				ImportMosaicFromViewport();
			}
		}

		if (!string.IsNullOrEmpty(forceToOpenFile))
		{
			Mosaic_LeftPanel.Current.OpenFile(forceToOpenFile);
			// The forced file is opened once and then cleared.
			forceToOpenFile = null;
		}

		IsStarted = true;

		// Undo history is cleared on opening and again on closing, so actions inside the window
		// are kept apart from the model's history.
		_undoRedoService.Clear();
#if UNITY_STANDALONE_OSX
		if (MenubarForMac.Current != null)
		{
			MenubarForMac.Current.PassUndoRedoForDialog = true;
		}
#endif

		KeyboardShortCutManager.onKey += HandleKey;
	}

	private void HandleKey(KeyCode key)
	{
		// Every key is marked handled while the window is open, so other shortcuts don't fire.
		// Only Ctrl or Cmd+Z, with Shift for redo, acts, and not while a text box has focus.
		KeyboardShortCutManager.IsKeyHandled = true;
		if (KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl)
		{
			if (!KeyboardShortCutManager.IsAlt && !KeyboardShortCutManager.IsFocusInTextBox() && key == KeyCode.Z)
			{
				if (KeyboardShortCutManager.IsShift)
				{
					_undoRedoService.Redo();
				}
				else
				{
					_undoRedoService.Undo();
				}
			}
		}
	}

	void Awake()
	{
		// Current points to the most recently woken window.
		Current = this;
	}

	/// <summary>
	/// Handlers are removed here because the static keyboard event and the config would otherwise
	/// keep calling a destroyed window.
	/// </summary>
	void OnDestroy()
	{
		if (m_lastOpenedMosaicConfig != null)
		{
			m_lastOpenedMosaicConfig.onChanged -= HandleMosaicConfigChanged;
		}

		if (m_mosaicCreator != null)
		{
			m_mosaicCreator.ReleaseResources();
		}

		_undoRedoService.Clear();
		KeyboardShortCutManager.onKey -= HandleKey;
#if UNITY_STANDALONE_OSX
		if (MenubarForMac.Current != null)
		{
			MenubarForMac.Current.PassUndoRedoForDialog = false;
		}
#endif

		// The captured viewport picture is only a temporary file and is deleted when the window
		// goes away.
		ClearMosaicFromViewport();
	}

	[Inject]
	public void Init(
		BelleMex belleMex,
		Script.Services.ILoadedFileService loadedFileService,
		BelleMexWrapper belleMexWrapper,
		IStudioAnalyticsService studioAnalyticsService,
		LazyInject<IThirdPartyServicesStatusService> thirdPartyServicesStatusService,
		StudioPathInfoManager studioPathInfoManager,
		IColorLibrary colorLibrary,
		StudioPath.CachedApplicationDataDirectory cachedApplicationDataDirectory,
		IBrickMetaInfoService brickMetaInfoManager,
		IPriceGuidePreferences priceGuidePreferences,
		ViewportsManager viewportsManager,
		IUndoRedoService undoRedoService,
		Services.LDraw.IAsyncLDrawModelFlatteningService flatteningService)
	{
		_belleMex = belleMex;
		_loadedFileService = loadedFileService;
		_belleMexWrapper = belleMexWrapper;
		_studioAnalyticsService = studioAnalyticsService;
		_thirdPartyServicesStatusService = thirdPartyServicesStatusService;
		_colorLibrary = colorLibrary;
		_cachedApplicationDataDirectory = cachedApplicationDataDirectory.Path;
		_brickMetaInfoManager = brickMetaInfoManager;
		_priceGuidePreferences = priceGuidePreferences;
		_viewportsManager = viewportsManager;
		_undoRedoService = undoRedoService;
		_flatteningService = flatteningService;
	}
}
