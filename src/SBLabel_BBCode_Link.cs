/*
 * On click, takes the URL under the last UI hit point in the label and passes it to the link
 * handler resolved from the project container in Start.
 */
using UnityEngine;
using Zenject;
using Studio.UI.Handler;

public class SBLabel_BBCode_Link : MonoBehaviour {
    private ILinkHandler _linkHandler;

	// Use this for initialization
	void Start () {
        _linkHandler = ProjectContext.Instance.Container.Resolve<ILinkHandler>();
    }

	public void OnClick() {
		UILabel label = GetComponent<UILabel>();
		if (label != null) {
			string url = label.GetUrlAtPosition(UICamera.lastHit.point);
			if (!string.IsNullOrEmpty(url)) {
                _linkHandler.OpenLink(url);
			}
		}
	}


}
