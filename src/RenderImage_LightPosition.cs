/*
 * Start subscribes to the SBPopupListRoot on this object; each menu selection is then passed to
 * onChange first, and afterwards the preview's light position guide is hidden.
 */
using UnityEngine;

public class RenderImage_LightPosition : MonoBehaviour {
	public delegate void VoidDelegate(SBMenuItem menuItem);
	public VoidDelegate onChange;

	public Transform m_preview;

	void OnSelectMenuItem(SBMenuItem menuItem){
		//一時的に値を表示優先する為Changeを同時に実行
		if(onChange != null){
			onChange(menuItem);
		}
		m_preview.GetComponent<RenderImage_Preview>().HideLightPositionGuide();
	}

	// Use this for initialization
	void Start () {
		this.transform.GetComponent<SBPopupListRoot> ().onSelectMenuItem += OnSelectMenuItem;
	}
}
