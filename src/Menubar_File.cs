/*
 * Once, at Start, disables the Save item if a file is loaded and unmodified; otherwise Save keeps
 * its initial state.
 */
using Script.Services;
using UnityEngine;

public class Menubar_File : MonoBehaviour 
{
	SBMenuItem_Style6 saveMenu;
	void Start () 
	{
		var flowItems = transform.Find("FlowLayout");
		saveMenu = flowItems.Find("Save").GetComponent<SBMenuItem_Style6>();
		
		if (LoadedFileService.Instance.LoadedFile != null)
		{
			if (LoadedFileService.Instance.LoadedFile.IsModified == false)
			{
				saveMenu.IsDisable = true;
			}
		}
	}
}
