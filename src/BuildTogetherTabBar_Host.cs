/*
 * Host tab: reads the port and password, asks CollaborationManager.current to start a server, and
 * reports the result through onSuccessHost or onFailHost before raising onClose. Start fills the
 * fields from the logged-in user's name and the last stored port. The port is written back only
 * after a setup that also yields a host address. Success marks the loaded file as modified and
 * raises its active-model-changed event. Each setup attempt is reported to analytics, whether it
 * succeeds or fails.
 */
using PriviNex;
using Newtonsoft.Json;
using System.Net.Sockets;
using UnityEngine;

public class BuildTogetherTabBar_Host : MonoBehaviour
{
    public delegate void VoidDelegate();

    public delegate void StringDelegate(string hostInfo);

    private UIButton cancelButton;
    private UIButton hostButton;
    private UIInput hostNameTextInput;

    public VoidDelegate onClose;

    public StringDelegate onFailHost;

    public StringDelegate onSuccessHost;

    private UIInput passwordTextInput;
    private UIInput portNumberTextInput;

    private void Start()
    {
        getComponents();
        initEventListener();
    }

    private void OnDestroy()
    {
        
    }

    void getComponents()
    {
        hostNameTextInput = this.transform.Find("HostNameInputField").GetComponent<UIInput>();
        passwordTextInput = this.transform.Find("PasswordInputField").GetComponent<UIInput>();
        portNumberTextInput = this.transform.Find("PortNumberInputField").GetComponent<UIInput>();
        hostButton = this.transform.Find("Host").GetComponent<UIButton>();
        cancelButton = this.transform.Find("Cancel").GetComponent<UIButton>();

        // With no logged-in user, the null-conditional yields null for both the value and the
        // placeholder.
        hostNameTextInput.value = Studio.Application.Services.Backend.BffAccessTokenService.Instance.LoggedInUser?.Username;
        hostNameTextInput.defaultText = Studio.Application.Services.Backend.BffAccessTokenService.Instance.LoggedInUser?.Username;
        passwordTextInput.value = "";
        passwordTextInput.defaultText = "";
        // The stored port is shown as its string form, both as the initial value and as the
        // placeholder.
        portNumberTextInput.value = Preferences.Instance.PriviNexConfig.LastlyUsedPortNumberForBuildTogether.ToString() ?? "";
        portNumberTextInput.defaultText = Preferences.Instance.PriviNexConfig.LastlyUsedPortNumberForBuildTogether.ToString() ?? "";
    }

    void initEventListener()
    {
        EventDelegate.Add(hostButton.onClick, OnHost);
        EventDelegate.Add(cancelButton.onClick, OnCancel);
    }

    void OnHost()
    {
        // A blank or non-numeric port is reported as a failure before any host attempt.
        int portNumber;
        // Example: "abc" fails to parse, raises onFailHost with "Fail to Open Host: abc", then
        // closes without reporting to analytics or trying a server.
        if (!int.TryParse(this.portNumberTextInput.value, out portNumber))
        {
            if (this.onFailHost != null)
            {
                this.onFailHost("Fail to Open Host: " + this.portNumberTextInput.value);
            }
            if (this.onClose != null)
            {
                this.onClose();
            }
            return;
        }
        string password = this.passwordTextInput.value;
      
        // SetupServer returning true is not enough: CachedHostAddress must also be non-null to
        // count as success. Both failure paths send the same analytics label and a message such as
        // "Fail to Open Host: 5000".
        if (CollaborationManager.current.SetupServer(portNumber, password))
        {
            string serverIpAddress = CollaborationManager.current.CachedHostAddress;
            if (serverIpAddress != null)
            {
                // Before the success callback runs, the loaded file is flagged as modified and
                // listeners of the active model are notified.
                Script.Services.LoadedFileService.Instance.LoadedFile.IsModified = true;
                Script.Services.LoadedFileService.Instance.LoadedFile.OnActiveModelChanged?.Invoke();
                // The port is remembered only on this success path, so a failed port never
                // replaces the last good one.
                Preferences.Instance.PriviNexConfig.LastlyUsedPortNumberForBuildTogether = portNumber;

                Script.PriviNex.Analytics.EventTrackingHelper.Instance.ReportBuildTogetherHost("Open a Host");

                if (this.onSuccessHost != null)
                {
                    this.onSuccessHost(serverIpAddress);
                }
            }
            else
            {
                Script.PriviNex.Analytics.EventTrackingHelper.Instance.ReportBuildTogetherHost("Fail to Open Host");
                if (this.onFailHost != null)
                {
                    this.onFailHost("Fail to Open Host: " + portNumber);
                }
            }
        }
        else
        {
            Script.PriviNex.Analytics.EventTrackingHelper.Instance.ReportBuildTogetherHost("Fail to Open Host");
            if (this.onFailHost != null)
            {
                this.onFailHost("Fail to Open Host: " + portNumber);
            }
        }

        // onClose runs whenever a numeric port was given, whatever the outcome, so the parent
        // dialog closes after every setup attempt.
        if (this.onClose != null)
        {
            this.onClose();
        }
    }

    /// <summary>
    /// Cancel only closes; no server is started.
    /// </summary>
    void OnCancel()
    {
        if (this.onClose != null)
        {
            this.onClose();
        }
    }
}
