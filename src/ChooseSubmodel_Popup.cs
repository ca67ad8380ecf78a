/*
 * Builds the submodel drop-down list. Start finds the list widget and its flow layout, then adds
 * one menu item for each user-level submodel of the loaded file. Each model is stored under its
 * file name, so a chosen item can be mapped back to its model. With no loaded file, the components
 * are fetched but no items are added.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChooseSubmodel_Popup : MonoBehaviour
{
    Dictionary<string, LDrawModel> dictModelsInPopup = new Dictionary<string, LDrawModel>();
    SBPopUpList popUpList;
    UIFlow flowLayout;
    public Dictionary<string, LDrawModel> DictModelsInPopup
    {
        get { return dictModelsInPopup; }
    }
    
    void Start()
    {
        init();
    }

    void getComponents()
    {
        popUpList = transform.GetComponent<SBPopUpList>();
        flowLayout = transform.Find("Scroll View").Find("FlowLayout").GetComponent<UIFlow>();
    }

    public void init()
    {
        getComponents();

        if( Script.Services.LoadedFileService.Instance.LoadedFile == null)
        {
            return;
        }
        createMenuItemBylistModels(Script.Services.LoadedFileService.Instance.LoadedFile.SubModels, popUpList.mWidth);
    }
    
    void createMenuItemBylistModels(List<LDrawModel> listModels, int width)
    {
        GameObject menuItem = null;

        List<string> listForContext = new List<string>();

        foreach ( LDrawModel model in listModels )
        {
            if( model.IsUserLevelSubModel )
            {
                // Each item is a fresh instance of the style-3 menu item prefab, labelled with the
                // submodel's file name on its text, original text and object name.
                menuItem = (GameObject)Instantiate(Resources.Load(@"UI Elements/PopUpList/MenuItem_Style3"));
                SBMenuItem_Style3 item = menuItem.GetComponent<SBMenuItem_Style3>();


                item.OriginalText = model.FileName;
                item.MainText = model.FileName; 
                menuItem.name = model.FileName;
                

                // Items take the popup's width so rows line up, and get a fixed depth of 250 in
                // widget draw order.
                menuItem.GetComponent<UIWidget>().width = width;
                menuItem.GetComponent<UIWidget>().depth = 250;


                popUpList.addMenuItem(menuItem);
                flowLayout.Reposition();
                // File names must be unique and init must run only once per instance, because
                // Dictionary.Add throws on a repeated key.
                dictModelsInPopup.Add( model.FileName, model );
                listForContext.Add(model.FileName);
            }
        }
        // The popup is initialised once, after every item has been added.
        popUpList.init();
    }
}
