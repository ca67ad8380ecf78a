/*
 * Switches the collaboration dialog between its host and join panels. Each handler hides the other
 * panel and its selection sprite and shows its own. It also swaps the buttons' default colours, so
 * the active tab shows its pressed colour and the other its disabled colour. Start wires both
 * buttons and opens on the host tab.
 */
using UnityEngine;

public class BuildTogetherTabBar : MonoBehaviour
{
    void OnClickHost()
    {
        // Only the content object is null-checked; its selection sprite is used whenever the
        // content is set.
        if (this.JoinContent != null)
        {
            this.JoinContent.SetActive(false);
            this.JoinContent_SelectionSprite.SetActive(false);
        }

        if (this.HostContent != null)
        {
            this.HostContent.SetActive(true);
            this.HostContent_SelectionSprite.SetActive(true);
        }

        // Using the pressed colour as the default makes the active tab look held down while the
        // other looks disabled.
        hostBtn.defaultColor = hostBtn.pressed;
        joinBtn.defaultColor = joinBtn.disabledColor;
    }

    void OnClickJoin()
    {
        if (this.HostContent != null)
        {
            this.HostContent.SetActive(false);
            this.HostContent_SelectionSprite.SetActive(false);
        }

        if (this.JoinContent != null)
        {
            this.JoinContent.SetActive(true);
            this.JoinContent_SelectionSprite.SetActive(true);
        }
        hostBtn.defaultColor = hostBtn.disabledColor;
        joinBtn.defaultColor = joinBtn.pressed;
    }

    void Start()
    {
        hostBtn = transform.Find("Host").GetComponent<SBButton>();
        joinBtn = transform.Find("Join").GetComponent<SBButton>();

        EventDelegate.Add(hostBtn.onClick, OnClickHost);
        EventDelegate.Add(joinBtn.onClick, OnClickJoin);

        // Runs after the buttons are found, because the handler reads hostBtn and joinBtn.
        this.OnClickHost();
    }

    #region Public Properties and Fields

    public GameObject HostContent;
    public GameObject JoinContent;
    public GameObject HostContent_SelectionSprite;
    public GameObject JoinContent_SelectionSprite;

    #endregion

    #region Port to Stud.io

    SBButton hostBtn;
    SBButton joinBtn;

    #endregion
}
