/*
 * At Start only, finds the account items and sets them once from the login state. Logged in as is
 * always disabled. When logged in, the Log in item shows the username, opens no dialog and is
 * disabled. When logged out, Log Out, Build Together and Upload to My Models are disabled.
 */
using Studio.Application.Services.Backend;
using UnityEngine;

public class Menubar_Privinex : MonoBehaviour 
{
	SBMenuItem_Style6 loggedInasMenu , logInMenu , uploadToMyModelsMenu , buildTogetherMenu , logOutMenu;
	void getComponents()
	{
		var flowItems = this.transform.Find ("FlowLayout");
		loggedInasMenu = flowItems.Find("Logged in as").GetComponent<SBMenuItem_Style6>();
		logInMenu = flowItems.Find("Log in").GetComponent<SBMenuItem_Style6>();
		uploadToMyModelsMenu = flowItems.Find("Upload to My Models").GetComponent<SBMenuItem_Style6>();
		buildTogetherMenu = flowItems.Find("Build Together").GetComponent<SBMenuItem_Style6>();
		logOutMenu = flowItems.Find("Log Out").GetComponent<SBMenuItem_Style6>();
		
		loggedInasMenu.IsDisable = true;
		if (BffAccessTokenService.Instance.IsLoggedIn == true)				// Logged in
		{
			logInMenu.isOpenDialog = false;
			// With no user object, the ?. operator makes the label null.
			logInMenu.OriginalText = BffAccessTokenService.Instance.LoggedInUser?.Username;
			logInMenu.IsDisable = true;
		}
		else 
		{
			logOutMenu.IsDisable = true;
			buildTogetherMenu.IsDisable = true;
			uploadToMyModelsMenu.IsDisable = true;
		}
	}
	
	// Use this for initialization
	void Start () 
	{
		getComponents ();
	}
}
