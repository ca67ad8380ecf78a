/*
 * Left-hand list of mosaic source images: a "New" tile plus one thumbnail tile per recently opened
 * path. It keeps static caches, shared by every instance, of full and resized textures and of
 * MosaicConfig per path, filled on demand by the Get methods. Opening goes through OpenFile or a
 * tile click into NotifyOpenImage, which records the path, rebuilds the tiles and raises
 * onOpenImage. ".io" files instead take a detour: the model is loaded, the mosaic is imported once
 * its tab appears, that tab is closed and the window is shown again.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

public class Mosaic_LeftPanel : MonoBehaviour
{
    public delegate void BoolStringDelegate(bool isSuccess, string path);

    public static Mosaic_LeftPanel Current;

    private SignalBus _signalBus;

    private string currentOpendImagePath = null;

    private Dictionary<GameObject, string> m_GameObjToPathDic = new Dictionary<GameObject, string>();

    /// <summary>
    /// The two texture caches are always replaced and cleared together, so one path's full and
    /// resized copies stay paired.
    /// </summary>
    private static Dictionary<string, Texture2D> cachedResizedImageDic = new Dictionary<string, Texture2D>();

    private static Dictionary<string, Texture2D> cachedOriginalImageDic = new Dictionary<string, Texture2D>();

    private static Dictionary<string, MosaicConfig> cachedMosaicConfigDic = new Dictionary<string, MosaicConfig>();

    public UIFlow m_flowLayout;

    public UIScrollView m_scrollView;

    public UIPanel m_uiPanel;

    public BoolStringDelegate onOpenImage;

    public GameObject PreFab_New;

    public GameObject PreFab_Image;

    private void Awake()
    {
        // Resolved from the project-wide Zenject container instead of being injected.
        this._signalBus = ProjectContext.Instance.Container.Resolve<SignalBus>();
        Mosaic_LeftPanel.Current = this;
    }

    public Texture2D GetCachedResizedTexture(string path)
    {
        Texture2D texture2D = null;
        if (path == null)
        {
            return null;
        }
        // On a miss both caches are filled at once, so the lookup right after it finds the entry.
        if (!Mosaic_LeftPanel.cachedResizedImageDic.TryGetValue(path, out texture2D))
        {
            this.LoadImageAndSaveToCache(path);
            texture2D = Mosaic_LeftPanel.cachedResizedImageDic[path];
        }
        return texture2D;
    }

    public Texture2D GetCachedOriginalTexture(string path)
    {
        Texture2D texture2D = null;
        if (path == null)
        {
            return null;
        }
        if (!Mosaic_LeftPanel.cachedOriginalImageDic.TryGetValue(path, out texture2D))
        {
            this.LoadImageAndSaveToCache(path);
            texture2D = Mosaic_LeftPanel.cachedOriginalImageDic[path];
        }
        return texture2D;
    }

    public void LoadImageAndSaveToCache(string path)
    {
        // Loads the full image and passes it with 400 to ResizeImage for the thumbnail copy.
        Texture2D texture2D = MosaicCreator.LoadImage(path);
        Texture2D texture2D2 = MosaicCreator.ResizeImage(texture2D, 400);
        // Textures already cached for this path are destroyed before being overwritten, so they
        // are not left alive in memory with no reference.
        if (Mosaic_LeftPanel.cachedOriginalImageDic.ContainsKey(path))
        {
            UnityEngine.Object.DestroyImmediate(Mosaic_LeftPanel.cachedOriginalImageDic[path], true);
        }
        if (Mosaic_LeftPanel.cachedResizedImageDic.ContainsKey(path))
        {
            UnityEngine.Object.DestroyImmediate(Mosaic_LeftPanel.cachedResizedImageDic[path], true);
        }
        Mosaic_LeftPanel.cachedOriginalImageDic[path] = texture2D;
        Mosaic_LeftPanel.cachedResizedImageDic[path] = texture2D2;
    }

    public MosaicConfig GetCachedMosaicConfig(string path)
    {
        MosaicConfig mosaicConfig = null;
        // On a miss a default config is created, cached, and registered with the recent list
        // through addMosaic, so the path and its config are stored together.
        if (!Mosaic_LeftPanel.cachedMosaicConfigDic.TryGetValue(path, out mosaicConfig))
        {
            mosaicConfig = new MosaicConfig();
            Mosaic_LeftPanel.cachedMosaicConfigDic.Add(path, mosaicConfig);
            Preferences.Instance.RecentlyOpenedMosaics.addMosaic(path, mosaicConfig, false);
        }
        return mosaicConfig;
    }

    /// <summary>
    /// Destroys the textures before removing their entries, and also drops the cached config.
    /// </summary>
    public void ClearCachedData(string path)
    {
        if (Mosaic_LeftPanel.cachedOriginalImageDic.ContainsKey(path))
        {
            UnityEngine.Object.DestroyImmediate(Mosaic_LeftPanel.cachedOriginalImageDic[path], true);
        }
        if (Mosaic_LeftPanel.cachedResizedImageDic.ContainsKey(path))
        {
            UnityEngine.Object.DestroyImmediate(Mosaic_LeftPanel.cachedResizedImageDic[path], true);
        }
        Mosaic_LeftPanel.cachedResizedImageDic.Remove(path);
        Mosaic_LeftPanel.cachedOriginalImageDic.Remove(path);
        Mosaic_LeftPanel.cachedMosaicConfigDic.Remove(path);
    }

    public void OpenFile(string filePath)
    {
        // The extension check ignores case, so ".IO" is treated as a model file. Every other path,
        // even null or empty, is reported as a successful image open.
        if (!string.IsNullOrEmpty(filePath) && filePath.ToLower().EndsWith(".io"))
        {
            MosaicWindow.Current.Hide();
            // The subscription is made before the load starts, so the fully-loaded signal cannot
            // be missed.
            this._signalBus.Subscribe<Studio.Application.Signals.FileState.FileFullyLoadedSignal>(new Action(this.HandleOpenIO));
            BelleMex.Instance.OpenModelByPath(filePath, false, null, true);
            return;
        }
        this.NotifyOpenImage(true, filePath);
    }

    public void OnClickNew(GameObject obj)
    {
        FileBrowserHelper.Current.OpenFile(new FileBrowserHelper.StringDelegator(this.OpenFile), new SFB.ExtensionFilter[]
        {
            new SFB.ExtensionFilter("Image Files", new string[]
            {
                "png",
                "bmp",
                "tga",
                "jpg",
                "jpeg",
                "io"
            })
        });
    }

    private void HandleOpenIO()
    {
        base.StartCoroutine(this.HandleOpenIO_CO());
    }

    private IEnumerator HandleOpenIO_CO()
    {
        // The file can be reported as loaded before its tab is registered, so the coroutine waits
        // one frame at a time until the tab exists.
        while (!Tabbar.Current.OpenedTabMap.ContainsKey(Script.Services.LoadedFileService.Instance.LoadedFile))
        {
            yield return null;
        }
        MosaicWindow.Current.ImportMosaicFromViewport();
        // Unsubscribes once the import is done, so later loads of other files do not trigger
        // another import.
        this._signalBus.TryUnsubscribe<Studio.Application.Signals.FileState.FileFullyLoadedSignal>(new Action(this.HandleOpenIO));
        Tabbar.Current.OpenedTabMap[Script.Services.LoadedFileService.Instance.LoadedFile].close(true);
        MosaicWindow.Current.Show();
        yield break;
    }

    private void OnClickRecentImage(GameObject obj)
    {
        // Only touch ID -1, the left mouse button in NGUI, opens an image. Other buttons and
        // touches return early.
        if (UICamera.currentTouchID != -1)
        {
            return;
        }
        string imagePath = null;
        if (this.m_GameObjToPathDic.TryGetValue(obj, out imagePath))
        {
            this.NotifyOpenImage(true, imagePath);
            return;
        }
        // A tile with no recorded path reports failure with a null path.
        this.NotifyOpenImage(false, imagePath);
    }

    public void NotifyOpenImage(bool success, string path)
    {
        // The path is stored before the rebuild so the matching tile is highlighted.
        this.currentOpendImagePath = path;
        if (success)
        {
            Preferences.Instance.RecentlyOpenedMosaics.addMosaic(path, null, false);
        }
        this.InitComponentsAndEventHandler();
        if (this.onOpenImage != null)
        {
            this.onOpenImage(success, path);
        }
    }

    private void InitComponentsAndEventHandler()
    {
        // Every existing tile is destroyed immediately so the list is rebuilt from scratch.
        foreach (Transform transform in this.m_flowLayout.GetChildList())
        {
            UnityEngine.Object.DestroyImmediate(transform.gameObject);
        }
        GameObject newTile = UnityEngine.Object.Instantiate(this.PreFab_New);
        newTile.transform.SetParent(this.m_flowLayout.transform);
        newTile.transform.localScale = Vector3.one;
        newTile.GetComponent<UIEventListener>().onClick += new UIEventListener.VoidDelegate(this.OnClickNew);
        this.m_GameObjToPathDic.Clear();
        List<string> recentlyOpenedMosaicPathList = Preferences.Instance.RecentlyOpenedMosaics.RecentlyOpenedMosaicPathList;
        // Walks the recent list from last to first, so the last entry sits right after the New
        // tile.
        for (int i = recentlyOpenedMosaicPathList.Count - 1; i >= 0; i--)
        {
            string item = recentlyOpenedMosaicPathList[i];
            GameObject imageTile = UnityEngine.Object.Instantiate(this.PreFab_Image);
            imageTile.transform.SetParent(this.m_flowLayout.transform);
            imageTile.transform.localScale = Vector3.one;
            // A cache miss here loads the image from disk.
            Texture2D cachedResizedTexture = this.GetCachedResizedTexture(item);
            imageTile.GetComponentInChildren<UILabel>().text = Path.GetFileNameWithoutExtension(item);
            UITexture thumbnailWidget = imageTile.GetComponentInChildren<UITexture>();
            thumbnailWidget.mainTexture = cachedResizedTexture;
            // Scales the thumbnail so its longer side fills the widget. For a 400×200 texture in a
            // 100-wide widget, the fit is 100×50. The anchor insets centre the image, and the
            // extra 20 shifts it vertically.
            float longestSide = Mathf.Max(cachedResizedTexture.width, cachedResizedTexture.height);
            int fittedWidth = (int)(cachedResizedTexture.width / longestSide * thumbnailWidget.width);
            int fittedHeight = (int)(cachedResizedTexture.height / longestSide * thumbnailWidget.height);
            thumbnailWidget.leftAnchor.absolute = (thumbnailWidget.width - fittedWidth) / 2;
            thumbnailWidget.rightAnchor.absolute = -(thumbnailWidget.width - fittedWidth) / 2;
            thumbnailWidget.topAnchor.absolute = -(thumbnailWidget.width - fittedHeight) / 2 - 20;
            thumbnailWidget.bottomAnchor.absolute = (thumbnailWidget.width - fittedHeight) / 2 + 20;
            imageTile.GetComponent<UIEventListener>().onClick += new UIEventListener.VoidDelegate(this.OnClickRecentImage);
            // The lambda captures this iteration's own item, so the popup menu removes the right
            // path and then rebuilds the list.
            imageTile.GetComponent<SBPopupListRoot>().onSelectMenuItem += new SBPopupListRoot.SBMenuItemDelegate(delegate (SBMenuItem menuItem)
            {
                Preferences.Instance.RecentlyOpenedMosaics.RemoveModel(item);
                this.InitComponentsAndEventHandler();
            });
            this.m_GameObjToPathDic.Add(imageTile, item);
            if (!Mosaic_LeftPanel.cachedMosaicConfigDic.ContainsKey(item))
            {
                // Seeds the config cache from the preference list using the same index i, so the
                // path list and the config list must stay aligned.
                Mosaic_LeftPanel.cachedMosaicConfigDic.Add(item, Preferences.Instance.RecentlyOpenedMosaics.RecentlyOpenedMosaicConfigList[i]);
            }
            if (this.currentOpendImagePath == item)
            {
                imageTile.GetComponent<Mosaic_LeftPanel_ImageItem>().SetHighlight(true);
            }
        }
        this.m_flowLayout.Reposition();
    }

    private void Start()
    {
        this.InitComponentsAndEventHandler();
        this.m_scrollView.ResetPosition();
    }
}
