/*
 * Confirms leaving a collaboration session. If the shared model has unsaved changes, it first
 * offers to save: an existing ".io" file is saved in place, and any other model goes through the
 * file browser. Only after the save finishes does it close the collaboration manager and mark the
 * model's tab as no longer collaborative. Like the other pop-ups, it adds the "PopUpDialog" event
 * filter and the overlay shadow in Start and removes both in OnDestroy.
 */
using PriviNex;
using PriviNex.Studio;
using System;
using System.IO;
using UnityEngine;

public class BuildTogetherDisconnectConfirmDialog : MonoBehaviour
{
    public static BuildTogetherDisconnectConfirmDialog Instantiate()
    {
        GameObject paniceObject = (GameObject)Instantiate(Resources.Load("UI Elements/BuildTogetherDisconnectConfirmDialog"));
        paniceObject.transform.SetParent(GameObject.Find("PanelForOverlay").transform);

        paniceObject.transform.localScale = Vector3.one;
        paniceObject.transform.localPosition = Vector3.zero;

        UIDragObject dragObject = paniceObject.transform.GetComponent<UIDragObject>();
        dragObject.restrictWithinPanel = true;
        dragObject.contentRect = paniceObject.GetComponent<UIWidget>();
        dragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

        return paniceObject.GetComponent<BuildTogetherDisconnectConfirmDialog>();
    }

    void initEventListener()
    {
        // The variable names are reversed relative to the objects: submitButton is the "Cancel"
        // button and runs OnCancel, and cancelButton is the "Disconnect" button and runs
        // OnDisconnect.
        UIButton submitButton = this.transform.Find("Cancel").GetComponent<UIButton>();
        UIButton cancelButton = this.transform.Find("Disconnect").GetComponent<UIButton>();
        EventDelegate.Add(submitButton.onClick, OnCancel);
        EventDelegate.Add(cancelButton.onClick, OnDisconnect);
        this.transform.Find("Title").Find("Close").GetComponent<UIEventListener>().onClick += (GameObject obj) => { OnCancel(); };
    }

    void Start()
    {
        this.initEventListener();

        UICamera.filterEventNotifyByTag.Add("PopUpDialog");
        PanelForOverlay.ShowShadow();
    }

    void OnDestroy()
    {
        UICamera.filterEventNotifyByTag.Remove("PopUpDialog");
        PanelForOverlay.HideShadow();
    }

    public void OnCancel()
    {
        Destroy(this.gameObject);
    }

    /// <summary>
    /// The session is closed before the tab is updated. A null targetFile only skips the tab
    /// update.
    /// </summary>
    public void Disconnect(LDrawFile targetFile)
    {
        if (CollaborationManager.current != null)
        {
            CollaborationManager.current.Close();
        }

        if (targetFile != null)
        {
            Tabbar.Current.UpdateTabbarItemForCollaboration(targetFile, false);
        }
    }

    public void OnDisconnect()
    {
        LDrawFile targetFile = CollaborationManager.current.TargetFile;

        // A modified file opens a save prompt. A true flag from onSubmit saves first, and false
        // disconnects without saving. The cancel handler is empty, so cancelling leaves the
        // session open.
        if (targetFile != null && targetFile.IsModified)
        {
            SaveNoCancelMessageDialog dialog = SaveNoCancelMessageDialog.Instantiate();
            dialog.Text = "Save changes of this model before closing?";
            dialog.onSubmit += (bool flag) =>
            {
                if (flag)
                {
                    // Example: an existing file at "D:\\Models\\Car.IO" passes the lower-cased
                    // ".io" test and is saved in place. A model with a null path, or with a path
                    // to any other extension, goes to the save-as browser.
                    if (targetFile.FilePath != null && targetFile.FilePath.ToLower().EndsWith(".io") && File.Exists(targetFile.FilePath))
                    {
                        BelleMex.Instance.SaveModelToLocalFileSystem(null, null);
                        Disconnect(targetFile);
                    }
                    else
                    {
                        // The browser callback stores the chosen path and clears IsModified before
                        // disconnecting, so the disconnect happens only once a path is actually
                        // chosen.
                        FileBrowserHelper.Current.SaveModel((string filePath) =>
                        {
                            targetFile.FilePath = filePath;
                            targetFile.IsModified = false;
                            Disconnect(targetFile);
                        }, null);
                    }

                    
                }
                else
                {
                    Disconnect(targetFile);
                }
            };

            dialog.onCancel += (bool flag) =>
            {
                
            };
        }
        else
        {
            Disconnect(targetFile);
        }

        // This dialog is destroyed right away in every branch, even while the save prompt is still
        // open. Any pending callbacks reach the file through the captured targetFile.
        Destroy(this.gameObject);
    }

    
}
