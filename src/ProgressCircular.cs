/*
 * Shows a spinning activity indicator under PanelForOverlayDepth1 through the static Show and
 * Hide, and reuses the one instance stored in current by deactivating it rather than destroying
 * it. Show adds the "ProgressBox" filter tag only when the spinner is absent or inactive, and Hide
 * removes it, so repeated Show calls add the tag once.
 */
using UnityEngine;
public class ProgressCircular : MonoBehaviour {
    public static ProgressCircular current;
    private UISprite m_circular;
    private UILabel m_text;

    public static ProgressCircular Instance() {

        // Create new object
        GameObject ins = (GameObject)Instantiate(Resources.Load("ProgressCircular"));
        ins.transform.SetParent(GameObject.Find("PanelForOverlayDepth1").transform);
        ins.transform.localScale = Vector3.one;
        ins.transform.localPosition = Vector3.zero;

        ProgressCircular circular = ins.GetComponent<ProgressCircular>();
        circular.Init();
        return circular;
    }

    public static void Show(string str=null) {

        if(current == null || current.gameObject.activeSelf == false) {
            UICamera.filterEventNotifyByTag.Add("ProgressBox");
        }
 
        if (current == null) {
            current = Instance();
        }

        current.gameObject.SetActive(true);
        current.Reset();
        if(str != null) {
            current.m_text.text = str;
        }
    }

    public static void Hide() {
        if(current == null) {
            return;
        }
        current.gameObject.SetActive(false);
        UICamera.filterEventNotifyByTag.Remove("ProgressBox");
    }

    public void Init() {
        m_circular = transform.Find("circular").GetComponent<UISprite>();
        m_text = transform.Find("text").GetComponent<UILabel>();
    }

    public void Reset() {
        m_circular.transform.Rotate(0f, 0f, 0f);
        // When UI Root has a Viewports child, the spinner moves to that widget's centre, converted
        // from world space into its parent's local space.
        if (GameObject.Find("UI Root").transform.Find("Viewports") != null) {
            UIWidget widget = GameObject.Find("UI Root").transform.Find("Viewports").GetComponent<UIWidget>();
            transform.localPosition = transform.parent.InverseTransformPoint(widget.transform.TransformPoint(widget.localCenter));
        }
    }
   
    void Update() {

        float a = 360f / 60f; // 360度を60分割
        float speed = 40f;

        // Turns at 6 degrees times 40, which is 240 degrees per second, scaled by frame time.
        m_circular.transform.Rotate(0f, 0f, (float)(-1.0 * a * speed * Time.deltaTime));
    }
}
