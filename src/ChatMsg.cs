/*
 * Builds one chat entry from the ChatMsg prefab and fills its Header and Msg labels. It then sizes
 * the root widget to fit both labels. Callers create it with Instantiate, parent it, set Header
 * and Msg, and only then call updateSize, because the size is measured from the text already set.
 */
using UnityEngine;

public class ChatMsg : MonoBehaviour
{

    #region Functions

    public static ChatMsg Instantiate()
    {
        GameObject messageObject = Instantiate(Resources.Load("UI Elements/ChatMsg")) as GameObject;
        ChatMsg script = messageObject.GetComponent<ChatMsg>();

        messageObject.transform.localScale = Vector3.one;
        messageObject.transform.localPosition = Vector3.zero;

        return script;
    }
    #endregion


    #region Logic

    public string Header
    {
        set
        {
            transform.Find("Header").GetComponent<UILabel>().text = value;
        }
    }

    public string Msg
    {
        set
        {
            transform.Find("Msg").GetComponent<UILabel>().text = value;
        }
    }

    public void updateSize(int width)
    {
        UILabel headerLabel = transform.Find("Header").GetComponent<UILabel>();
        UILabel msgLabel = transform.Find("Msg").GetComponent<UILabel>();

        headerLabel.overflowMethod = UILabel.Overflow.ResizeHeight;


        int MAX_COUNT = 100;
        // Runs at most 100 times. While the message label's final font size is below its default
        // (its text was shrunk to fit), each pass moves the bottom anchor offset down by 10 and
        // re-lays out the text with height resizing. This stops once the text renders at full
        // size.
        for (int i = 0; i < MAX_COUNT; ++i)
        {
            if (msgLabel.finalFontSize == msgLabel.defaultFontSize)
            {
                break;
            }
            msgLabel.bottomAnchor.absolute -= 10;
            msgLabel.overflowMethod = UILabel.Overflow.ResizeHeight;
            msgLabel.ProcessText();
        }

        UIWidget widget = GetComponent<UIWidget>();
        widget.height = headerLabel.height + msgLabel.height;
        widget.width = width;

        // The root height is taken first, then the label goes back to a zero offset and clamped
        // overflow.
        msgLabel.bottomAnchor.absolute = 0;
        msgLabel.overflowMethod = UILabel.Overflow.ClampContent;
        msgLabel.ProcessText();

    }
    #endregion
}
