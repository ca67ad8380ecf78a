/*
 * Shows a short-lived text tip near the last UI pointer position, built from the "ProgressMsg"
 * resource under the "PanelForOverlay" object. Show reuses the one live instance held in current,
 * or creates it, then moves it, fits its width to the text and restarts the countdown. Update
 * destroys it once the elapsed time passes the timer, and OnDestroy clears current so the next
 * Show builds a new one.
 */
using UnityEngine;

public class ProgressMsg : MonoBehaviour
{

    public static ProgressMsg current = null;
    UILabel m_text;

    /// <summary>
    /// The timer and elapsed time are static, so each Show call restarts the countdown of the
    /// single shown instance.
    /// </summary>
    static float _timer = 0.3f;
    static float deltaT = 0;

    public static ProgressMsg Instance()
    {
        //1.make GameObject
        GameObject tempobj = (GameObject)GameObject.Instantiate(Resources.Load("ProgressMsg"));

        //2.set parent
        tempobj.transform.SetParent(GameObject.Find("PanelForOverlay").transform);

        //3.set local scale, position
        tempobj.transform.localScale = Vector3.one;
        tempobj.transform.localPosition = Vector3.zero;

        //4.get ProgressMsg component
        ProgressMsg result = tempobj.GetComponent<ProgressMsg>();
        result.Init();

        return result;
    }

    public static void Show(string str = null, float timer = 0.3f)
    {
        if (current == null)
        {
            current = ProgressMsg.Instance();
            current.gameObject.SetActive(true);
        }

        current.transform.position = UICamera.lastWorldPosition;
        // After placing it at the pointer's world position, the local position is rounded to whole
        // units.
        current.transform.localPosition = new Vector3(Mathf.RoundToInt(current.transform.localPosition.x), Mathf.RoundToInt(current.transform.localPosition.y), Mathf.RoundToInt(current.transform.localPosition.z));
        if (str != null)
        {
            current.m_text.text = str;
            current.m_text.UpdateNGUIText();
            Vector2 size = NGUIText.CalculatePrintedSize(str, false);
            current.GetComponent<UIWidget>().width = (int)(size.x + 4);
        }

        _timer = timer;
        deltaT = 0;
    }

    void OnDestroy()
    {
        current = null;
    }

    public void Init()
    {
        m_text = transform.Find("text").GetComponent<UILabel>();
    }

    // Update is called once per frame
    void Update()
    {
        deltaT += Time.deltaTime;
        if (deltaT > _timer)
        {
            GameObject.Destroy(gameObject);
        }
    }
}
