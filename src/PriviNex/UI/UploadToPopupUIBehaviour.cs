/*
 * Drives a popup shown before uploading to the wanted list or to a studio, reporting how many
 * parts have invalid colours. Create clones a template, sets the mode, fills the labels, parents
 * the clone under an overlay panel and keeps dragging inside the first UI root's panel. DoIgnore
 * runs the menu action for the mode and closes, while the checkbox stores a preference for each
 * mode.
 */
using PriviNex.PartUtils;
using UnityEngine;

namespace PriviNex.UI
{
	public class UploadToPopupUIBehaviour : MonoBehaviour
	{
		[SerializeField] private UILabel titleLabel;
		[SerializeField] private UILabel messageLabel;
		[SerializeField] private CheckBoxUIBehaviour dontShowCheckbox;
		[SerializeField] private PartUtilsBehaviour partUtils;

		const string WantedListTitle = "Upload to Wanted List";
		const string MyStudioTitle = "Upload to My Studio";
		/// <summary>
		/// UpdateUI replaces {x} with the count of parts that have invalid colours.
		/// </summary>
		const string DefaultMessage = "{x} parts have standing issues in their feasibility. Would you want to go over before uploading them?";

		private UploadToMode _mode;
		
		private void Start()
		{
			if (dontShowCheckbox != null)
			{
				dontShowCheckbox.OnClicked += DontShowCheckbox_OnClicked;
			}
		}

		private void DontShowCheckbox_OnClicked(CheckBoxUIBehaviour checkBox)
		{
			switch (_mode)
			{
				case UploadToMode.WantedList:
					// The checkbox state is stored under the preference for the current mode; any
					// other mode stores nothing.
					Preferences.Instance.BelleMexConfig.DontShowAlertOnUploadToWantedList = checkBox.IsChecked;
					break;
				case UploadToMode.MyStudio:
					Preferences.Instance.BelleMexConfig.DontShowAlertOnUploadToMyStudio = checkBox.IsChecked;
					break;
				default: break;
			}
		}

		public void DoIgnore()
		{
			switch (_mode)
			{
				case UploadToMode.WantedList:
					// If there is no menu handler, no action runs, but the popup still closes.
					if ( MenuHandler.Current != null )
						MenuHandler.Current.handleMenuSelection( "Add to Wanted List" );
					break;
				case UploadToMode.MyStudio:
					if ( MenuHandler.Current != null )
						MenuHandler.Current.handleMenuSelection( "Upload to My Baseplate" );
					break;
				default: break;
			}
			this.DoClose();
		}

		public void DoClose()
		{
			var controlGameObject = gameObject;
			// Deactivating first hides the popup at once, because Destroy only takes effect later
			// in the frame.
			controlGameObject.SetActive(false);
			Destroy(controlGameObject);
		}

		public static UploadToPopupUIBehaviour Create(UploadToMode mode, GameObject orig)
		{
			var retObject = Instantiate(orig);

			var ret = retObject.GetComponent<UploadToPopupUIBehaviour>();
			ret._mode = mode;
			// The labels are filled on the clone before its Start runs, using the partUtils
			// reference copied from the template.
			ret.UpdateUI();

			var parentForDialog = GameObject.Find("PanelForOverlay");
			if (parentForDialog != null)
			{
				// After parenting, the local scale and position are reset, so the popup sits
				// unscaled at the parent's origin.
				retObject.transform.SetParent( parentForDialog.transform );
			}
			retObject.transform.localScale = Vector3.one;
			retObject.transform.localPosition = Vector3.zero;

			// The clone must carry a UIDragObject and a UIWidget, or these lines throw.
			UIDragObject control = retObject.GetComponent<UIDragObject>();
			control.restrictWithinPanel = true;
			control.contentRect = retObject.GetComponent<UIWidget>();
			control.panelRegion = UIRoot.list[ 0 ].GetComponent<UIPanel>();
			
			return ret;
		}

		private void UpdateUI()
		{
			var retTitle = "";
			var msg = DefaultMessage;
			var numInvalidColorPartsStr = "{x}";

			// For example, a count of 3 gives "3 parts have standing issues…".
			var retMsg = msg.Replace(numInvalidColorPartsStr, partUtils.NumInvalidColorParts.ToString());
			// A mode not listed here leaves the title empty.
			switch (_mode)
			{
				case UploadToMode.WantedList:
					retTitle = WantedListTitle;
					break;
				case UploadToMode.MyStudio:
					retTitle = MyStudioTitle;
					break;
			}

			if (titleLabel != null)
			{
				titleLabel.text = retTitle;
			}
			if (messageLabel != null)
			{
				messageLabel.text = retMsg;
			}
		}
	}
}
