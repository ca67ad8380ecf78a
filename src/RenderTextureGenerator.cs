/*
 * Renders LDraw parts, models and build steps into Unity textures for thumbnails and previews. For
 * a single part, makeTexture renders through RenderTextureWorld into a fresh Texture2D and can
 * trim away transparent borders with TrimTexture. When asked to, it keeps the result in static
 * caches keyed by the part key and an even-rounded resolution. GetNonEmptyRightTopPosition builds
 * on that texture and keeps its own static cache of the pixel it finds. For a step,
 * ShowOnlyBricksUpToStep first sets which bricks are visible, and then the model overload renders
 * the whole scene.
 */
using System.Collections.Generic;
using Studio.DataModel.Camera;
using System.Linq;
using System.Threading;
using UnityEngine;

public class RenderTextureGenerator
{
    /// <summary>
    /// Holds uncropped part textures: the outer key is part.generateKey() and the inner key comes
    /// from GenerateKeyForResolution, so one part can have one texture per size.
    /// </summary>
    private static Dictionary<string, Dictionary<long, Texture>> ldrawPartToTextureDic = new Dictionary<string, Dictionary<long, Texture>>();
    /// <summary>
    /// Holds the trimmed textures that makeTexture produces with crop set, kept apart so a cropped
    /// and an uncropped request of the same size never return each other's texture.
    /// </summary>
    private static Dictionary<string, Dictionary<long, Texture>> ldrawPartToTextureDicForLeftAlign = new Dictionary<string, Dictionary<long, Texture>>();
    // cache non-empty point for LeftAlignPart position query
    private static Dictionary<string, Dictionary<long, Vector2>> ldrawPartToNonEmptyPointDicForLeftAlign = new Dictionary<string, Dictionary<long, Vector2>>();
    /// <summary>
    /// Only drops the dictionary entries, including the cached points; the textures that were
    /// cached are not destroyed here.
    /// </summary>
    public static void ClearCache()
    {
        ldrawPartToTextureDic.Clear();
        ldrawPartToTextureDicForLeftAlign.Clear();
        ldrawPartToNonEmptyPointDicForLeftAlign.Clear();
    }
    /// <summary>
    /// A width or height of zero or less becomes 1, so the RenderTexture is always at least 1x1;
    /// Create() allocates it at once instead of on first use.
    /// </summary>
    public static RenderTexture generateRenderTexture(int width, int height, int antialiseLevel = 8, int depthBufferSize = 24, FilterMode filterMode = FilterMode.Trilinear)
    {
        if (width <= 0)
        {
            width = 1;
        }
        if (height <= 0)
        {
            height = 1;
        }

        RenderTexture res = new RenderTexture(width, height, depthBufferSize);
        res.antiAliasing = antialiseLevel;
        res.filterMode = filterMode;
        res.anisoLevel = 1;
        res.wrapMode = TextureWrapMode.Clamp;
        res.Create();
        return res;
    }
    /// <summary>
    /// Packs a size into a single long, e.g. 96x96 becomes 96*10000+96 = 960096. Sizes stay
    /// distinct only while height is below 10000, and the long literal keeps the multiplication out
    /// of int range.
    /// </summary>
    static long GenerateKeyForResolution(int width, int height)
    {
        return width * 10000L + height;
    }
    /// <summary>
    /// Removes every cached resolution of this part from both texture caches, which forces the next
    /// cached request to render again.
    /// </summary>
    public static void ClearTextureCache(LDrawPart part)
    {
        string key = part.generateKey();
        ldrawPartToTextureDicForLeftAlign.Remove(key);
        ldrawPartToTextureDic.Remove(key);
    }

    public static Texture makeTexture(LDrawPart part, int width = 96, int height = 96, bool useCache = false, bool useSameScale = false, float partScale = 1.5f, CameraControlInfo cameraControlInfo = null,bool crop=false)
    {
        // Rounds odd sizes up to even (95 becomes 96, 96 stays 96), so cache keys and texture
        // sizes always use even dimensions.
        width = width + width % 2;
        height = height + height % 2;

        Texture2D res;
        // Lookup only: a miss falls through to rendering, and the key is the requested even size
        // even when the stored texture was later trimmed smaller.
        if (useCache)
        {
            string key = part.generateKey();
            if (crop)
            {
                Dictionary<long, Texture> dic;
                if (ldrawPartToTextureDicForLeftAlign.TryGetValue(key, out dic))
                {
                    long Key = GenerateKeyForResolution(width, height);
                    Texture texture;
                    if (dic.TryGetValue(Key, out texture))
                    {
                        return texture;
                    }
                }
            }
            else
            {
                Dictionary<long, Texture> dic;
                if (ldrawPartToTextureDic.TryGetValue(key, out dic))
                {
                    long Key = GenerateKeyForResolution(width, height);
                    Texture texture;
                    if (dic.TryGetValue(Key, out texture))
                    {
                        return texture;
                    }
                }
            }
        }
        if (useCache)
        {
            res = new Texture2D(width, height, TextureFormat.ARGB32, false);
        }
        else
        {
            res = new Texture2D(width, height,TextureFormat.ARGB32,false);
        }
        res.name = part.Model.FileName;
        
        // Renders the part into res; useSameScale, partScale and the optional camera info are
        // passed through unchanged.
        RenderTextureWorld.Current.RenderPartToTextureInWorld(part,cameraControlInfo,res, true, useSameScale, partScale);

        // Trimming replaces res with a new texture that is usually smaller, so the full-size
        // render is destroyed here to free it; the centre offset is not used.
        if (crop)
        {
            Vector2 centerOffset;
            Texture2D newtexture = TrimTexture(res, out centerOffset);
            Object.DestroyImmediate(res,true);
            res = newtexture;
        }
        
        // Stores the final texture, trimmed or not, under the requested size, which creates the
        // inner dictionary for a part seen for the first time; a later request of the same size
        // returns this exact instance.
        if (useCache)
        {
            string key = part.generateKey();
            long Key = GenerateKeyForResolution(width, height);
            if (crop)
            {
                Dictionary<long, Texture> dic;
                if (!ldrawPartToTextureDicForLeftAlign.TryGetValue(key, out dic))
                {
                    dic = new Dictionary<long, Texture>();
                    ldrawPartToTextureDicForLeftAlign[key] = dic;
                }
                dic[Key] = res;
            }
            else
            {
                Dictionary<long, Texture> dic;
                if (!ldrawPartToTextureDic.TryGetValue(key, out dic))
                {
                    dic = new Dictionary<long, Texture>();
                    ldrawPartToTextureDic[key] = dic;
                }
                dic[Key] = res;
            }
            
        }
        return res;
    }

    /// <summary>
    /// Returns the first non-transparent pixel found when searching outward from the top-right
    /// corner of the part's texture, as (column from left, negative row offset from top). The point
    /// is cached per part and size whatever useCache says, so the texture is only scanned on a
    /// cache miss.
    /// </summary>
    public static Vector2 GetNonEmptyRightTopPosition(LDrawPart part, int width = 96, int height = 96, bool useCache=false, bool useSameScale = false, float partScale = 1.5f,CameraControlInfo cameraControlInfo = null,bool crop=false)
    {
        Texture2D image = makeTexture(part, width, height,useCache,useSameScale,partScale,cameraControlInfo,crop) as Texture2D;

        // Recomputes the same even size that makeTexture used, so key1 matches the texture cache's
        // resolution key.
        width = width + width % 2;
        height = height + height % 2;
        Vector2 res;
        long key1 = GenerateKeyForResolution(width, height);
        Dictionary<long, Vector2> pointByResolution;
        string key = part.generateKey();
        if (!ldrawPartToNonEmptyPointDicForLeftAlign.TryGetValue(key,out pointByResolution))
        {
            pointByResolution = new Dictionary<long, Vector2>();
            ldrawPartToNonEmptyPointDicForLeftAlign.Add(key,pointByResolution);
        }
        // On a miss TryGetValue leaves res at (0,0), which is what gets cached and returned if no
        // opaque pixel is found.
        if (!pointByResolution.TryGetValue(key1,out res))
        {
            // Uses the real texture size from here on, because with crop the trimmed texture can
            // be smaller than the requested size.
            width = image.width;
            height = image.height;
            Color[] colorArray = image.GetPixels();

            bool get = false;
            // s is a radius around the top-right corner. For each row i down from the top, x =
            // floor(sqrt(s²−i²)) is that ring's distance in from the right edge, clamped to the
            // width, so rings grow outward until the first hit. Only pixels within a radius of
            // max(width, height)−1 are examined.
            for (int s = 0; s < Mathf.Max(width, height); s++)
            {
                for (int i = 0; i < height && i <= s; i++)
                {
                    int x = Mathf.Min(Mathf.FloorToInt(Mathf.Sqrt(s * s - i * i)), width - 1);

                    //判断点x y是否有图像
                    if (colorArray[(height - i - 1) * width + (width - x - 1)].a > .0f)
                    {
                        // GetPixels rows start at the bottom, so row height−i−1 is i rows below
                        // the top. For a 96x96 image with the top-right pixel opaque, s=0 and i=0
                        // give (95, −1).
                        res = new Vector2(width - x - 1, -i - 1);
                        get = true;
                        break;
                    }
                }
                if (get)
                    break;
            }

            pointByResolution[key1] = res;
        }

        return res;
    }

    /// <summary>
    /// Finds the bounding box of pixels whose alpha is above zero and copies that box into a new
    /// texture. It also reports half the difference between the right and left (and upper and
    /// lower) margins as centerOffset.
    /// </summary>
    public static Texture2D TrimTexture(Texture2D brickImg, out Vector2 centerOffset)
    {
        int width = brickImg.width;
        int height = brickImg.height;
        // −10 marks "not found yet"; the later checks use either != UndefinedValue or >= 0, which
        // mean the same thing here.
        int UndefinedValue = -10;
        int leftPosition, rightPosition, topPosition, bottomPostion;
        int top = UndefinedValue;
        bottomPostion = UndefinedValue;
        rightPosition = UndefinedValue;
        leftPosition = UndefinedValue;
        var colorArray = brickImg.GetPixels();
        //calculate leftPosition
        for (int i = 0; i < width; i++)
        {
            for (int j = 0; j < height; j++)
            {
                if (colorArray[j * width + i].a > .0f)
                {
                    leftPosition = i;
                    break;
                }
            }

            if (leftPosition != UndefinedValue)
                break;
        }

        for (int i = width - 1; i >= 0; i--)
        {
            for (int j = 0; j < height; j++)
            {
                if (colorArray[j * width + i].a > .0f)
                {
                    rightPosition = i;
                    break;
                }
            }

            if (rightPosition >= 0)
                break;
        }

        // top ends up as the smallest row index that has content; because GetPixels starts at the
        // bottom row, that is the lowest visible row of the image.
        for (int i = 0; i < height; i++)
        {
            for (int j = 0; j < width; j++)
            {
                if (colorArray[i * width + j].a > .0f)
                {
                    top = i;
                    break;
                }
            }

            if (top != UndefinedValue)
                break;
        }
        for (int i = height - 1; i >= 0; i--)
        {
            for (int j = 0; j < width; j++)
            {
                if (colorArray[i * width + j].a > .0f)
                {
                    bottomPostion = i;
                    break;
                }
            }

            if (bottomPostion >= 0)
                break;
        }

        // If no pixel has alpha, the bounds fall back to the whole image, so an empty texture
        // comes back as a full-size copy.
        if (leftPosition < 0)
            leftPosition = 0;
        if (rightPosition < 0)
            rightPosition = width - 1;
        if (top < 0)
            top = 0;
        if (bottomPostion < 0)
            bottomPostion = height - 1;
        //crop image to get the part image
        int newWidth = rightPosition - leftPosition + 1;
        int newHeight = bottomPostion - top + 1;
        // Rounds up to even sizes, so the box can grow by one column or row; that extra column
        // still reads from the source unless it falls past the source edge, where transparent
        // white is written.
        newWidth += newWidth % 2;
        newHeight += newHeight % 2;
        // Keeps the source format and has no mipmaps, so SetPixel followed by Apply is enough to
        // fill the texture and upload it.
        Texture2D newBrickImg = new Texture2D(newWidth, newHeight, brickImg.format, false);
        newBrickImg.wrapMode = TextureWrapMode.Clamp;
        for (int i = 0; i < newBrickImg.width; i++)
        {
            for (int j = 0; j < newBrickImg.height; j++)
            {
                if (i + leftPosition >= brickImg.width || j + top >= brickImg.height)
                    newBrickImg.SetPixel(i, j, new Color(1, 1, 1, 0));
                else
                    newBrickImg.SetPixel(i, j, colorArray[i + leftPosition + (j + top) * brickImg.width]);
            }
        }

        newBrickImg.Apply();
        // center距离原图的左边leftOffset像素 右边rightOffset
        centerOffset = new Vector2(Mathf.CeilToInt((float)(width - rightPosition - 1 - leftPosition)) / 2, Mathf.CeilToInt((float)(height - bottomPostion - 1 - top)) / 2);
        return newBrickImg;
    }
    /// <summary>
    /// Centre-crops, or pads, the image to the even-rounded size. With a source width of 100 and a
    /// new width of 61→62, startX = floor(19) = 19, so columns 19..80 are copied. With a source
    /// width of 50 and a new width of 60, startX = −5, so the first 5 columns are transparent
    /// white.
    /// </summary>
    public static Texture2D CropTexture(Texture2D brickImg,int newWidth,int newHeight)
    {
        newWidth = newWidth + newWidth % 2;
        newHeight = newHeight + newHeight % 2;
        Texture2D newBrickImg = new Texture2D(newWidth, newHeight);
        newBrickImg.wrapMode = TextureWrapMode.Clamp;
        float leftLength = (brickImg.width - newWidth) / 2.0f;
        float top = (brickImg.height - newHeight) / 2.0f;
        int startX = Mathf.FloorToInt(leftLength);
        int startY = Mathf.FloorToInt(top);
        var colorArray = brickImg.GetPixels();
        for (int i = 0; i < newBrickImg.width; i++)
        {
            for (int j = 0; j < newBrickImg.height; j++)
            {
                if (i + startX < 0 || i + startX >= brickImg.width || j + startY < 0 || j + startY >= brickImg.height)
                    newBrickImg.SetPixel(i, j, new Color(1, 1, 1, 0));
                else
                    newBrickImg.SetPixel(i, j, colorArray[i + startX + (j + startY) * brickImg.width]);
            }
        }
        newBrickImg.Apply();
        return newBrickImg;
    }


	/// <summary>
	/// 模型预览使用.
	/// </summary>
	public static Texture2D makeTextureForSubModelPreview(LDrawModel model, int width, int height, CameraControlInfo cameraControlInfo, out CameraControlInfo newCameraControlInfo)
    {

        // Renders centred on the model's bounds and returns the camera state the renderer produced
        // in newCameraControlInfo. The untrimmed render is then destroyed, so the caller gets only
        // the trimmed texture, whose size depends on the content.
        Texture2D image = new Texture2D(width,height);
        newCameraControlInfo = Ins_RenderTextureWorldExtension.Current.RenderGameWorldToRenderTexture(model, cameraControlInfo, image, model.Bounds.center, null, false, 1, false);

        Vector2 centerOffset;
        Texture2D resImage = TrimTexture(image, out centerOffset);

        Object.DestroyImmediate(image, true);
        image = resImage;

        return image;
    }
	/// <summary>
	/// 产生图片
	/// </summary>
    public static Texture2D makeTexture(LDrawModel model, int maxWidth, int maxHeight, CameraControlInfo cameraControlInfo, out CameraControlInfo newCameraControlInfo,
                                        bool highlightBricksInStep = false, LDrawStep currentStep = null, bool fitCameraToStep = true, bool useCrop = true, int componentScale = 1, bool highlightSelectingBrick = false, bool adjustCameraToShowAllNewBricks = true)
    {
        // The renderer creates the texture, chooses its size within maxWidth/maxHeight and applies
        // cropping; only the filter and wrap modes are set here.
        Texture2D resImage = Ins_RenderTextureWorldExtension.Current.RenderGameWorldToRenderTexture(model, maxWidth, maxHeight, cameraControlInfo,
                                                                                                    out newCameraControlInfo,
                                                                                                    highlightBricksInStep, currentStep,
                                                                                                    fitCameraToStep, useCrop, componentScale, highlightSelectingBrick,adjustCameraToShowAllNewBricks);
        resImage.filterMode = FilterMode.Trilinear;
        resImage.wrapMode = TextureWrapMode.Clamp;
        return resImage;
    }

    public static Texture makeTexture(LDrawStep step, int width, int height, CameraControlInfo cameraControlInfo,
                                    out CameraControlInfo newCameraControlInfo,
                                    bool highlightBricksInStep = false, bool fitCameraToStep = true, bool useCrop = true, int componentScale = 1, bool highlightSelectingBrick = false, bool adjustCameraToShowAllNewBricks = true)
    {
        // The out value has to be set before the early return, so a null step yields a null
        // texture and null camera info.
        newCameraControlInfo = null;
        if (step == null)
            return null;
        // Visibility must be set before rendering, because the model render draws whatever bricks
        // are currently shown.
        ShowOnlyBricksUpToStep(step);
        LDrawModel model = step.ParentModel;
        Thread.Sleep(10);

        return makeTexture(model, width, height, cameraControlInfo, out newCameraControlInfo, highlightBricksInStep, step, fitCameraToStep, useCrop, componentScale,highlightSelectingBrick,adjustCameraToShowAllNewBricks);
    }

    /// <summary>
    /// Collects every part in the parent model's steps, up to and including the given step, and
    /// sets that model as the active one. For parts whose model is a user-level submodel, it also
    /// adds that submodel's nested parts marked hidden. It then shows only the collected parts and
    /// tells the open step editor and preview world that the step changed.
    /// </summary>
    private static void ShowOnlyBricksUpToStep(LDrawStep step)
    {
        List<LDrawPart> all = new List<LDrawPart>();
        LDrawModel model = step.ParentModel;
        Script.Services.LoadedFileService.Instance.LoadedFile.ActiveModel = model;
        foreach (var s in model.Steps)
        {
            foreach (var primitive in s.SubPrimitives)
            {
                var part = primitive as LDrawPart;
                all.Add(part);
                if (part.Model.IsUserLevelSubModel)
                {
                    foreach (var subPart in part.Model.RecursiveSubLDrawPartsInUserLevelSubModelSet)
                    {
                        if (subPart.IsHided)
                        {
                            all.Add(subPart);
                        }
                    }
                }
            }
            // The break comes after the step's own parts have been added, so the given step is
            // included in what is shown.
            if (s == step)
                break;
        }
        
        BelleMexWrapper.Instance.showOnlySelectedBricks(all,false);//由于隐藏的单件没有renderer 没法渲染 所以显示并置位透明
        // Both listeners are optional and are skipped when absent, so this also works when no
        // editor or preview world is open.
        if (Ins_StepEditor.Current != null)
        {
            Ins_StepEditor.Current.NotifyCurrentStepChanged();
        }
        if (Ins_GameWorldForRenderStepPreview.Current!=null)
        {
            Ins_GameWorldForRenderStepPreview.Current.HandleCurrentStepChanged(step);
        }
    }
}
