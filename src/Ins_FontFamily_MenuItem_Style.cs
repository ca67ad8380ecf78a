/*
 * A pop-up menu entry that shows or hides its child "icon" object, greys out and blocks clicks
 * when disabled, and sets up its "name" label in init.
 */
using UnityEngine;

public class Ins_FontFamily_MenuItem_Style : SBMenuItem {

	public void showIcon(bool flag)
	{
		if (flag) 
		{
			transform.Find("icon").gameObject.SetActive(true);
		}
		else 
		{
			transform.Find("icon").gameObject.SetActive(false);
		}
	}
	public void showShortCutKey(bool flag)
	{
	}

	public override void enable()
	{
		UILabel[] names = this.GetComponentsInChildren<UILabel>();
		foreach (UILabel item in names) 
		{
			item.color = Color.white;
		}
		this.GetComponent<BoxCollider>().enabled = true;
	}
	/// <summary>
	/// Graying every child label and turning off the BoxCollider together makes the item look and
	/// act inert; enable undoes both.
	/// </summary>
	public override void disable()
	{
		UILabel[] names = this.GetComponentsInChildren<UILabel>();
		foreach (UILabel item in names) 
		{
			item.color = Color.gray;
		}
		this.GetComponent<BoxCollider>().enabled = false;
	}
	public void setShortCutkey(string key)
	{
	}
	public override void init()
	{
		UILabel nameLabel = transform.Find("name").GetComponent<UILabel>();
		// originalText is taken from the label only while still null, so a repeated init keeps the
		// first text and the "..." suffix below is not stacked.
		if (this.originalText == null) 
		{
			this.originalText = nameLabel.text;
		}

		if (this.subPopUpListPreFabName != "" || this.subItems.Count !=0) 
		{
			this.hasChild = true;
		} 
		else if (isOpenDialog)
		{
			nameLabel = transform.Find("name").GetComponent<UILabel>();
			nameLabel.text = originalText + "...";
		}
		if (isDisable) 
		{
			this.disable();
		}
	}
}
