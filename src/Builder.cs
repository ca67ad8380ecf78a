/*
 * A participant tag made of a coloured sprite and a name label, whose width can be fitted to the
 * name. Instantiate does not parent the object, so the caller places it.
 */
using UnityEngine;

public class Builder : MonoBehaviour {

    public static Builder Instantiate()
    {
        GameObject builderObject = (GameObject)GameObject.Instantiate(Resources.Load( "UI Elements/Builder"));
        
        Builder builder = builderObject.GetComponent<Builder>();
        builderObject.transform.localScale = Vector3.one;
        builderObject.transform.localPosition = Vector3.zero;

        return builder;
    }

    public Color BuilderColor
    {
        set {

            transform.Find("ColorSprite").GetComponent<UISprite>().color = value;
        }
    }

    public string BuilderName
    {
        set {
            transform.Find("NameLabel").GetComponent<UILabel>().text = value;
        }
    }

    /// <summary>
    /// Widens the label's right anchor by 10 and reprocesses it with ResizeFreely, for up to 100
    /// rounds, stopping once finalFontSize equals defaultFontSize. The widget is then sized to 16 +
    /// label width + 10 (for example, a label 80 wide gives 106), and the anchor is reset to -10.
    /// </summary>
    public void updateSize() {

        UILabel label = transform.Find("NameLabel").GetComponent<UILabel>();

        for(int  i = 0; i < 100; ++i)
        {
            if(label.finalFontSize == label.defaultFontSize){
                break;
            }

            label.rightAnchor.absolute = label.rightAnchor.absolute +10;
            label.overflowMethod =  UILabel.Overflow.ResizeFreely;
            label.ProcessText(false, true);

        }   

        this.GetComponent<UIWidget>().width = 16 + label.width + 10;
        label.rightAnchor.absolute = -10;
        label.ProcessText(false, true);
    }

    
}
