// Stand-in for the NGUI asset's UITexture, written from the program's calls: a widget showing a texture.
using UnityEngine;

public class UITexture : UIBasicSprite
{
    [SerializeField] private Texture mTexture;
    [SerializeField] private Material mMat;
    [SerializeField] private Vector4 mBorder = Vector4.zero;
    [SerializeField] private Rect mRect = new Rect(0f, 0f, 1f, 1f);

    public override Texture mainTexture
    {
        get => mTexture != null ? mTexture : mMat != null ? mMat.mainTexture : null;
        set
        {
            if (mTexture == value) return;
            mTexture = value;
            MarkAsChanged();
        }
    }

    public Material material
    {
        get => mMat;
        set => mMat = value;
    }

    public override Vector4 border
    {
        get => mBorder;
        set => mBorder = value;
    }

    public Rect uvRect
    {
        get => mRect;
        set => mRect = value;
    }

    /// <summary>Sizes the widget to the texture's pixel size.</summary>
    public void MakePixelPerfect()
    {
        var tex = mainTexture;
        if (tex != null) SetDimensions(tex.width, tex.height);
    }
}
