/*
 * Packs the textures of LDrawTextureInfo entries into one atlas texture and caches the materials
 * that draw with it. AddInfo groups entries under integer-array paths. On its first call,
 * LoadAtlas sorts every entry by height and lays them out in rows no wider than MaxTextureSize,
 * scaling all of them down when the rows would be too tall. GetMaterial clones a source material
 * per colour code with decals enabled and the atlas as its print texture, keeping separate caches
 * for instruction mode and normal mode.
 */
using System;
using System.Collections.Generic;
using Studio.Presentation.Services;
using UnityEngine;
using UnityEngine.Rendering;

public class LDrawTextureAtlas {
    
    /// <summary>
    /// The smaller of 16384 and the device limit.
    /// </summary>
    private static int MaxTextureSize => Mathf.Min(16384, SystemInfo.maxTextureSize);
#pragma warning disable
    /// <summary>
    /// Array keys are compared by reference, so AddInfo finds an existing path by scanning with
    /// EqualPath instead of a dictionary lookup.
    /// </summary>
    public Dictionary<int[], List<LDrawTextureInfo>> PathToInfoMap { get; } = new Dictionary<int[], List<LDrawTextureInfo>>();
    public Texture2D AtlasTexture { get; private set; }
    
    private readonly Dictionary<int, Material> _materialDic = new Dictionary<int, Material>();
    private readonly Dictionary<int, Material> _materialDicForIns = new Dictionary<int, Material>();
    private static readonly int s_PrintTex = Shader.PropertyToID("_PrintTex");
    private static readonly int s_EnableDecal = Shader.PropertyToID("_ENABLE_DECAL");
    
    public void LoadAtlas() {
        if (AtlasTexture == null) {
            RearrangeAtlas();
        }
    }

    public void AddInfo(int[] newPath, LDrawTextureInfo newInfo) {
        if (newPath == null) {
            // A null path is filed under the one-element path {-1}.
            newPath = new [] { -1 };
        }
        
        List<LDrawTextureInfo> infoList = null;
        foreach (var (path, toAddInfoList) in PathToInfoMap) {
            if (EqualPath(newPath, path)) {
                infoList = toAddInfoList;
                break;
            }
        }
        
        if (infoList == null) {
            infoList = new List<LDrawTextureInfo>();
            PathToInfoMap.Add(newPath, infoList);
        }
            
        infoList.Add(newInfo);
    }

    private static bool EqualPath(int[] a, int[] b) {
        if (a.Length != b.Length) {
            return false;
        }
        for (int i = 0; i < a.Length; i++) {
            if (a[i] != b[i]) {
                return false;
            }
        }
        return true;
    }
    
    private void RearrangeAtlas() {
        var stackAllInfoList = new List<LDrawTextureInfo>();
        foreach (var infoList in PathToInfoMap.Values) {
            stackAllInfoList.AddRange(infoList);
        }

        // Ascending height order makes the last entry placed in a row also the tallest one. Each
        // pass relies on this: on wrapping, the row height added is minTexH, the height of that
        // last entry.
        stackAllInfoList.Sort((infoA, infoB) => {
            infoA.CalculateTotalTextureSize(out _, out var totalHeight1);
            infoB.CalculateTotalTextureSize(out _, out var totalHeight2);
            return totalHeight1.CompareTo(totalHeight2);
        });
        
        int texWidth, texHeight, remainW, totalH, minTexH;
        texWidth = texHeight = remainW = totalH = minTexH = 0;
        
        // This first pass only measures: rows wrap when the next width would pass the limit, and
        // remainW tracks the widest row. For example, three 6000-wide entries under 16384 wrap
        // after the second.
        foreach (var info in stackAllInfoList) {
            info.CalculateTotalTextureSize(out var w, out var h);
            if (texWidth + w > MaxTextureSize) {
                texWidth = 0;
                texHeight += minTexH;
            }

            texWidth += w;
            remainW = Mathf.Max(remainW, texWidth);
            minTexH = h;
        }
        texHeight += minTexH;
        
        // For example, a total of 20000 under a limit of 16384 gives s of about 0.82. Every entry
        // is resized by s, which changes the entries themselves, and the layout is measured again.
        if (texHeight > MaxTextureSize) {
            float s = (float)MaxTextureSize / texHeight;

            texHeight = remainW = texWidth = minTexH = 0;

            foreach (var info in stackAllInfoList) {
                info.Resize(
                    Mathf.RoundToInt(info.Texture.width * s),
                    Mathf.RoundToInt(info.Texture.height * s)
                );

                info.CalculateTotalTextureSize(out var w, out var h);
                if (texWidth + w > MaxTextureSize) {
                    texWidth = 0;
                    texHeight += minTexH;
                }

                texWidth += w;
                remainW = Mathf.Max(remainW, texWidth);
                minTexH = h;
            }
            texHeight += minTexH;
        }
        
        // One extra pixel row is added; placement below starts at y = 1, so row 0 stays
        // transparent.
        totalH = texHeight + 1;
        texWidth = remainW;
        AtlasTexture = new Texture2D(texWidth, totalH);
        
        // Every pixel starts transparent, so gaps between entries stay clear; the loop order does
        // not matter because each entry gets the same value.
        Color[] tempPixels = new Color[texWidth * totalH];
        var count = 0;
        for(int i = 0; i < texWidth; i++)
            for (int j = 0; j < totalH; j++) {
                tempPixels[count++] = Color.clear;
            }
        
        texHeight = 1;
        remainW = 0;
        minTexH = 0;
        
        // Repeats the measuring pass's wrapping rule to write each entry at its place; the two
        // must match for entries to fit the texture size.
        foreach (var info in stackAllInfoList) {
            info.CalculateTotalTextureSize(out var w, out var h);
            if (remainW + w > MaxTextureSize) {
                remainW = 0;
                texHeight += minTexH;
            }

            info.ApplyToAtlas(tempPixels, remainW, texHeight, texWidth, totalH);

            remainW += w;

            minTexH = h;
        }
        AtlasTexture.SetPixels(tempPixels);
        // Clamping keeps sampling at the atlas edges from wrapping around to the opposite side.
        AtlasTexture.wrapMode = TextureWrapMode.Clamp;
        AtlasTexture.Apply();
    }

	/// <summary>
	/// The atlas is bound when a material is first created for a colour code, so LoadAtlas must run
	/// before the first call for that code.
	/// </summary>
	public Material GetMaterial(int colorCode, Material srcMaterial)
	    {
	        var dic = IBrickMaterialService.Instance is BrickMaterialServiceInstructionMode
	            ? _materialDicForIns
	            : _materialDic;
	        // Only one material is created per colour code in each mode; later calls reuse it even
	        // if srcMaterial differs.
	        if (dic.TryGetValue(colorCode, out var material))
	        {
	            return material;
	        }

	        var keyword = srcMaterial.shader.keywordSpace.FindKeyword("_ENABLE_DECAL");
	        // A missing keyword is logged, but the material is still cloned and cached.
	        if (!keyword.isValid)
	        {
	            Debug.LogError("LDrawTextureAtlas: Source material does not have _ENABLE_DECAL keyword.", srcMaterial);
	        }

	        material = UnityEngine.Object.Instantiate(srcMaterial);
	        material.SetKeyword(keyword, true);
	        material.SetFloat(s_EnableDecal, 1);
	        material.SetTexture(s_PrintTex, AtlasTexture);
	        dic.Add(colorCode, material);

	        return material;
	    }
    
}
