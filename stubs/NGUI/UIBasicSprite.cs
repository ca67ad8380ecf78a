// Stand-in for the NGUI asset's UIBasicSprite, written from the program's calls: the drawing options shared by
// sprites and textures (kept, not drawn).
using UnityEngine;

public abstract class UIBasicSprite : UIWidget
{
    public enum Type
    {
        Simple,
        Sliced,
        Tiled,
        Filled,
        Advanced,
    }

    public enum Flip
    {
        Nothing,
        Horizontally,
        Vertically,
        Both,
    }

    [SerializeField] protected Type mType = Type.Simple;
    [SerializeField] protected Flip mFlip = Flip.Nothing;
    [SerializeField] protected float mFillAmount = 1f;

    public virtual Type type
    {
        get => mType;
        set => mType = value;
    }

    public Flip flip
    {
        get => mFlip;
        set => mFlip = value;
    }

    public float fillAmount
    {
        get => mFillAmount;
        set => mFillAmount = Mathf.Clamp01(value);
    }

    public virtual Vector4 border
    {
        get => Vector4.zero;
        set { }
    }
}
