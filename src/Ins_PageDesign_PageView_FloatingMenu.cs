/*
 * Runs the floating toolbar over the page view: a lock toggle, a change-layout button and an
 * insert menu. It follows the page view's current page and keeps a single OnLockChanged
 * subscription on that page's meta, swapping it whenever the current page changes. When the page
 * is locked, layout and insert are dimmed and disabled. Layout also stays disabled on pages that
 * cannot have steps. Edits go through the injected BelleMexWrapper, so Init must run before any
 * button is clicked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

public class Ins_PageDesign_PageView_FloatingMenu : MonoBehaviour
{
    /// <summary>
    /// Holds the page whose OnLockChanged event this menu is subscribed to;
    /// HandleCurrentPageChanged is the only place that moves the subscription.
    /// </summary>
    private Ins_PageDesign_PageItemMeta _currentPageMeta;
    public SBButton m_Button_ChangeLayout;
    public SBButton m_Button_LockPage;
    public UILabel m_Label_Lock;
    public SBPopupListRoot m_PopUpRoot_Insert;
    public UISprite m_Sprite_Lock;
    private BelleMexWrapper _belleMexWrapper;
    private Preferences _preferences;

    private void Start()
    {
        this._currentPageMeta = Ins_PageDesign_PageView.Current?.CurrentPageMeta;
        // Subscribes to the page taken on the line above and sets the initial button states.
        this.HandleCurrentPageChanged();
        EventDelegate.Add(this.m_Button_LockPage.onClick, delegate ()
        {
            // Toggles as a group: if any selected page is locked, all selected pages get unlocked,
            // and only when none are locked do they all get locked.
            bool isAtLeaseOneLocked = false;
            foreach (Ins_PageItemData itemData in Ins_PageDesign_PageCardList.Current.SelectedPageDataList)
            {
                if (itemData.IsLocked)
                {
                    isAtLeaseOneLocked = true;
                    break;
                }
            }
            this._belleMexWrapper.Ins_PageDesign_PageItem_ChangeLock(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, !isAtLeaseOneLocked, true);
            // Refreshes the lock label and buttons right after the change.
            this.HandleCurrentPageChanged();
        });
        EventDelegate.Add(this.m_Button_ChangeLayout.onClick, delegate ()
        {
            if (this._currentPageMeta == null)
            {
                return;
            }
            Ins_PageItemData pageData = this._currentPageMeta.PageItemData;
            Ins_PageDesign_PageLayoutDialog dialog = Ins_PageDesign_PageLayoutDialog.Instantiate(pageData.Template, pageData.CustomLayoutId);
            // Moves the menu's world origin into the dialog parent's local space, then lowers it
            // by half the dialog height; a 400-high dialog is moved down 200.
            Vector3 dialogPos = this.transform.localToWorldMatrix.MultiplyPoint3x4(Vector3.zero);
            dialogPos = dialog.transform.parent.worldToLocalMatrix.MultiplyPoint3x4(dialogPos);
            dialogPos.y -= dialog.GetComponent<UIWidget>().height / 2f;
            dialog.transform.localPosition = dialogPos;
            dialog.onSubmit += new Ins_PageDesign_PageLayoutDialog.OnSubmitDelegate(delegate (bool ret, KeyValuePair<Ins_PageDesign_TemplateT, string> pair, bool applyToFollowings)
            {
                if (ret)
                {
                    Ins_PageDesign_TemplateT keyTemplate = pair.Key;
                    string valueCustomLayoutId = pair.Value;
                    // Nothing is applied if the same template is picked without "apply to
                    // following", even when the custom layout id differs.
                    if (keyTemplate != pageData.Template || applyToFollowings)
                    {
                        if (applyToFollowings)
                        {
                            // Applies the template from this page onward and keeps this page's
                            // background color.
                            this._belleMexWrapper.Ins_PageDesign_PageItem_ApplyTemplateToFollowing(pageData, keyTemplate, valueCustomLayoutId, pageData.PageBgColor, true);
                        }
                        else
                        {
                            // Without "apply to following", every selected card's page gets the
                            // template, not only the current page.
                            List<Ins_PageItemData> list = new List<Ins_PageItemData>();
                            foreach (Ins_PageDesign_PageCardItemMeta item in Ins_PageDesign_PageCardList.Current.SelectedPageCardMetaList)
                            {
                                list.Add(item.PageItemMeta.PageItemData);
                            }
                            this._belleMexWrapper.Ins_PageDesign_PageItem_ApplyTemplate(list, keyTemplate, valueCustomLayoutId, pageData.PageBgColor, true, true);
                        }
                    }
                }
            });
        });
        this.m_PopUpRoot_Insert.onSelectMenuItem += delegate (SBMenuItem item)
        {
            // Matches on the item's original text; any other label runs no case but still reaches
            // the tool-mode switch below.
            string s = item.OriginalText;
            switch (s)
            {
                case "Image...":
                    // The image is added only once the file browser returns a path, through this
                    // callback.
                    FileBrowserHelper.Current.ImportImage(new FileBrowserHelper.StringDelegator(delegate (string filePath)
                    {
                        Ins_PageDesign_PageView.Current.AddImageToSelectingSlot(filePath, true);
                    }));
                    break;
                case "Text":
                    Ins_PageDesign_PageView.Current.AddTextItem(null);
                    break;
                case "Arrow":
                    Ins_PageDesign_PageView.Current.AddArrow(null);
                    break;
                case "Flip":
                    // The numbers after the image name are passed straight to
                    // AddImageFromLibraryToSelectingSlot.
                    Ins_PageDesign_PageView.Current.AddImageFromLibraryToSelectingSlot("ins-img-flip", 0.25f, true, 0.5f, 0.5f);
                    break;
                case "Size Guide":
                    Ins_PageDesign_PageView.Current.AddSizeGuideToSelectingPage();
                    break;
                case "Color Guide":
                    Ins_PageDesign_PageView.Current.AddColorGuideToSelectingPage();
                    break;
                case "Bill of Materials":
                    Ins_PageDesign_PageView.Current.AddBOMToSelectingPage();
                    break;
            }
            // After any insert, the Hand tool is switched to Select; other tool modes are left as
            // they are.
            if (this._preferences.BelleMexConfig.ToolMode == ToolModeT.Hand)
            {
                this._preferences.BelleMexConfig.ToolMode = ToolModeT.Select;
            }
        };
        Ins_PageDesign_PageView.OnCurrentPageChanged += new Action(this.HandleCurrentPageChanged);
    }

    private void OnDestroy()
    {
        // Removes the static subscription and the per-page lock subscription, so neither event
        // keeps calling this object after it is destroyed.
        Ins_PageDesign_PageView.OnCurrentPageChanged -= new Action(this.HandleCurrentPageChanged);
        if (this._currentPageMeta != null)
        {
            this._currentPageMeta.OnLockChanged -= new Action(this.HandlePageLockStateChanged);
        }
    }

    private void HandleCurrentPageChanged()
    {
        // Detaches from the old page first, so a page never holds more than one handler from this
        // menu.
        if (this._currentPageMeta != null)
        {
            this._currentPageMeta.OnLockChanged -= new Action(this.HandlePageLockStateChanged);
        }
        this._currentPageMeta = Ins_PageDesign_PageView.Current?.CurrentPageMeta;
        if (this._currentPageMeta != null)
        {
            this._currentPageMeta.OnLockChanged += new Action(this.HandlePageLockStateChanged);
        }
        // Runs even when no page is current; that falls into the unlocked branch with the layout
        // button disabled.
        this.HandlePageLockStateChanged();
    }

    private void HandlePageLockStateChanged()
    {
        Ins_PageItemData pageData = this._currentPageMeta?.PageItemData;
        // A missing page or page data counts as unlocked.
        if (pageData?.IsLocked == true)
        {
            this.m_Label_Lock.text = "Unlock Page";
            this.m_Button_ChangeLayout.isEnabled = false;
            // The insert popup is disabled through its collider, and dimmed to 0.6 alpha like the
            // layout button.
            this.m_PopUpRoot_Insert.GetComponent<Collider>().enabled = false;
            this.m_Button_ChangeLayout.GetComponent<UIWidget>().alpha = 0.6f;
            this.m_PopUpRoot_Insert.GetComponent<UIWidget>().alpha = 0.6f;
        }
        else
        {
            this.m_Label_Lock.text = "Lock Page";
            this.m_PopUpRoot_Insert.GetComponent<Collider>().enabled = true;
            this.m_PopUpRoot_Insert.GetComponent<UIWidget>().alpha = 1f;
            // The layout button is enabled only on unlocked pages whose data reports CanHaveStep.
            if (pageData?.CanHaveStep == true)
            {
                this.m_Button_ChangeLayout.isEnabled = true;
                this.m_Button_ChangeLayout.GetComponent<UIWidget>().alpha = 1f;
            }
            else
            {
                this.m_Button_ChangeLayout.isEnabled = false;
                this.m_Button_ChangeLayout.GetComponent<UIWidget>().alpha = 0.6f;
            }
        }
    }

    /// <summary>
    /// Zenject calls this method to inject the wrapper used for page edits and the preferences read
    /// by the insert menu.
    /// </summary>
    [Inject]
    public void Init(BelleMexWrapper belleMexWrapper, Preferences preferences)
    {
        this._belleMexWrapper = belleMexWrapper;
        this._preferences = preferences;
    }
}
