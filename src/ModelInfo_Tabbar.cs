/*
 * Switches a model-info window between a parts-list panel and a physical-info panel. It remembers
 * the last model so a tab change can refill the chosen panel. Close, add-to-wanted-list and okay
 * events all destroy the grandparent of this object. The export button asks for a CSV path and
 * writes the last model's parts list to it.
 */
using Cysharp.Threading.Tasks;
using Script.Services;
using UnityEngine;
using Zenject;

public class ModelInfo_Tabbar : MonoBehaviour
{
    public SBTabControl m_TabControl;

    public ModelInfo_PartsList modelInfo_PartsList;
    public ModelInfo_PhysicalInfo modelInfo_PhysicalInfo;
    public SBButton m_Button_Export;
    /// <summary>
    /// True selects the parts-list panel. It starts true, matching the first tab.
    /// </summary>
    private bool isPartsListView = true;

    private IPartsListWriter _partsListWriter;

    private LDrawModel lastSelectedModel;

    [Inject]
    public void Init(IPartsListWriter partsListWriter)
    {
        _partsListWriter = partsListWriter;
    }

    private void OnClickPartsList()
    {
        modelInfo_PartsList.updateContents(lastSelectedModel);
        this.isPartsListView = true;
    }

    private void OnClickPhysicalInfo()
    {
        modelInfo_PhysicalInfo.updateContents(lastSelectedModel);
        this.isPartsListView = false;
    }

    private void Start()
    {
        modelInfo_PartsList.onClickClose += () =>
        {
            Destroy(transform.parent.parent.gameObject);
        };

        modelInfo_PartsList.onClickAddToWantedList += () =>
        {
            Destroy(transform.parent.parent.gameObject);
        };

        modelInfo_PhysicalInfo.onClickOkay += () =>
        {
            Destroy(transform.parent.parent.gameObject);
        };
        // Fills the parts list while lastSelectedModel is still unset, before any model has been
        // passed in.
        OnClickPartsList();

        m_TabControl.onActived += index =>
        {
            // Tab 0 is the parts list, and any other index shows physical info.
            isPartsListView = index == 0;

            if (lastSelectedModel != null)
            {
                updateContents(lastSelectedModel);
            }
        };

        EventDelegate.Add(m_Button_Export.onClick, () =>
        {
            FileBrowserHelper.Current.ExportAsCSV(filePath =>
            {
                // The write is started without awaiting it, so this handler returns before the
                // file is finished.
                _partsListWriter.WriteAsync(filePath, lastSelectedModel).Forget();
            });
        });
    }

    public void updateContents(LDrawModel model)
    {
        lastSelectedModel = model;

        // If the parts-list panel is missing, the physical-info panel is filled even in parts-list
        // view.
        if (isPartsListView && modelInfo_PartsList != null)
        {
            modelInfo_PartsList.updateContents(model);
        }
        else if (modelInfo_PhysicalInfo != null)
        {
            modelInfo_PhysicalInfo.updateContents(model);
        }
    }
}
