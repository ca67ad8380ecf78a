// Stand-in for the NGUI asset's UISprite, written from the program's calls: a widget naming a sprite of an atlas.
using UnityEngine;

public class UISprite : UIBasicSprite
{
    [SerializeField] private string mSpriteName;
    [SerializeField] private Object mAtlas;

    public string spriteName
    {
        get => mSpriteName;
        set
        {
            if (mSpriteName == value) return;
            mSpriteName = value;
            MarkAsChanged();
        }
    }

    public Object atlas
    {
        get => mAtlas;
        set => mAtlas = value;
    }
}
