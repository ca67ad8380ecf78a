/*
 * Keeps the PopUpDialog tag in UICamera's event filter while this component exists.
 */
using System.Collections.Generic;
using UnityEngine;

public class PopUpDialog : MonoBehaviour {

	// Use this for initialization
	void Start () 
	{
		UICamera.filterEventNotifyByTag.Add("PopUpDialog");
	}
	void OnDestroy(){
		UICamera.filterEventNotifyByTag.Remove ("PopUpDialog");
	}


}
