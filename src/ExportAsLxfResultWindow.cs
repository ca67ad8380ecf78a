/*
 * Reports parts that failed an LXF export in a draggable window, one row per part, with a quantity
 * and an error category, and can save the same report as a tab-separated file. Instantiate loads
 * the prefab and parents it under one of two overlay panels chosen by depth. initContents removes
 * duplicates across the five input lists, then counts each list into its own dictionary keyed by
 * one representative PartInfo per LDraw number. The on-screen table and the TSV export both read
 * those five dictionaries. Start wires the close and okay buttons to destroy the window and the
 * TSV button to a save dialog.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Studio.DataModel.Info;
using System.Text;
using System.IO;

public class ExportAsLxfResultWindow : MonoBehaviour
{
    public UIButton m_CloseButton;
    public UIButton m_OkayButton;
    public UIButton m_ExportAsTSV;

    public ExportAsLxfResult_ResultError m_resultTable;
    public UILabel m_resultError;
    
    // Keyed by the object: PartInfo equals by its studio item number, which the parts left out
    // have none of (0), so by value every row would count under the first part.
    private Dictionary<PartInfo, int> nonexistingPartInfoDic = new Dictionary<PartInfo, int>(ReferenceEqualityComparer.Instance);
    /// <summary>
    /// Each count dictionary holds the rows for one error category, and its value is how many times
    /// that part occurred.
    /// </summary>
    private Dictionary<PartInfo, int> missingPartInfoDic = new Dictionary<PartInfo, int>(ReferenceEqualityComparer.Instance);
    private Dictionary<PartInfo, int> missingAssemblyInfoDic = new Dictionary<PartInfo, int>(ReferenceEqualityComparer.Instance);
    private Dictionary<PartInfo, int> missingDecorationsInfoDic = new Dictionary<PartInfo, int>(ReferenceEqualityComparer.Instance);
    private Dictionary<PartInfo, int> missingStickersInfoDic = new Dictionary<PartInfo, int>(ReferenceEqualityComparer.Instance);

    
    public static ExportAsLxfResultWindow Instantiate(int depth = 0)
    {
        // Resources.Load returns an object, so the copy is cast back to a GameObject before its
        // transform is used.
        var resultWindowObj = Instantiate(Resources.Load("ExportAsLxfResultWindow")) as GameObject;


        Transform transform = null;

        // Depth 0 parents the window under PanelForOverlay, and any other value under
        // PanelForOverlayDepth1.
        if (depth == 0)
        {
            var overlayObj = GameObject.Find("PanelForOverlay");
            transform = overlayObj.transform;
        }
        else
        {
            var overlayObj = GameObject.Find("PanelForOverlayDepth1");
            transform = overlayObj.transform;
        }
        
        // SetParent keeps the world position, so local scale and position are reset to sit the
        // window at the panel's origin at normal size.
        resultWindowObj.transform.SetParent(transform);
        resultWindowObj.transform.localScale = Vector3.one;
        resultWindowObj.transform.localPosition = Vector3.zero;
        
        // The drag handle is the Title child, but the bounds use the window's root widget, so the
        // whole window stays inside the panel.
        UIDragObject dragObj = resultWindowObj.transform.Find("Title").GetComponent<UIDragObject>();
        dragObj.restrictWithinPanel = true;
        dragObj.contentRect = resultWindowObj.GetComponent<UIWidget>();
        dragObj.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

        return resultWindowObj.GetComponent<ExportAsLxfResultWindow>();
    }


    void Start()
    {
        // Each button is optional, and any that is not assigned is skipped.
        if (m_CloseButton != null)
        {
            EventDelegate.Add(m_CloseButton.onClick, () =>
            {
                Destroy(gameObject);
            });
        }

        if (m_OkayButton != null)
        {
            EventDelegate.Add(m_OkayButton.onClick, () =>
            {
                Destroy(gameObject);
            });
        }

        if (m_ExportAsTSV != null)
        {
            EventDelegate.Add(m_ExportAsTSV.onClick, () =>
            {
                FileBrowserHelper.Current.ExportAsTSV((path) =>
                {
                    StringBuilder builder = new StringBuilder();
                    // Columns and error labels match the on-screen table. Rows end in CRLF, and
                    // the file at the chosen path is written in one call, replacing its contents.
                    builder.AppendFormat("LDrawID\tLEGO ID\tDescription\tQty.\tErrorType\r\n");
                    foreach (var item in nonexistingPartInfoDic)
                    {
                        builder.AppendFormat("{0}\t{1}\t{2}\t{3}\t{4}\r\n", item.Key.LDrawItemNo, item.Key.LDDItemNo, item.Key.Description, item.Value, "No LEGO Mesh");
                    }
                    foreach (var item in missingPartInfoDic)
                    {
                        builder.AppendFormat("{0}\t{1}\t{2}\t{3}\t{4}\r\n", item.Key.LDrawItemNo, item.Key.LDDItemNo, item.Key.Description, item.Value, "ID Unknown");
                    }
                    foreach (var item in missingAssemblyInfoDic)
                    {
                        builder.AppendFormat("{0}\t{1}\t{2}\t{3}\t{4}\r\n", item.Key.LDrawItemNo, item.Key.LDDItemNo, item.Key.Description, item.Value, "ID Unknown");
                    }
                    foreach (var item in missingDecorationsInfoDic)
                    {
                        builder.AppendFormat("{0}\t{1}\t{2}\t{3}\t{4}\r\n", item.Key.LDrawItemNo, item.Key.LDDItemNo, item.Key.Description, item.Value, "Decorations");
                    }
                    foreach (var item in missingStickersInfoDic)
                    {
                        builder.AppendFormat("{0}\t{1}\t{2}\t{3}\t{4}\r\n", item.Key.LDrawItemNo, item.Key.LDDItemNo, item.Key.Description, item.Value, "Stickers");
                    }

                    File.WriteAllText(path, builder.ToString());
                });
            });
        }

    }

    /// <summary>
    /// Mutates the caller's lists: RemoveAll drops entries from the assembly, decorations, stickers
    /// and nonexisting lists. The counts are still built when no result table is assigned, so a TSV
    /// export still has data.
    /// </summary>
    public void initContents(List<PartInfo> nonexistingPartList, List<PartInfo> missingPartList, List<PartInfo> missingAssemblyList, List<PartInfo> missingDecorationsList, List<PartInfo> missingStickersList)
    {
        Dictionary<string, PartInfo> uniquePartInfoDic = new Dictionary<string, PartInfo>();

        int count = 0;
        PartInfo uniquePartInfo = null;

        HashSet<string> set = new HashSet<string>();
        List<PartInfo> duplicatedPartInfoList = new List<PartInfo>();

        // Duplicate filtering runs in cascade. The set gathers LDraw numbers from the missing-part
        // list, then from each filtered list in turn. Each later list drops items found in the
        // set, so a number is kept in the first list it appears in: missing part, assembly,
        // decorations, stickers, then nonexisting. Example: missingPart A, assembly A, B, B and
        // decorations B become missingPart {A:1}, assembly {B:2}, decorations empty.
        foreach(PartInfo partInfo in missingPartList)
        {
            set.Add(partInfo.LDrawItemNo);
         }
        foreach (PartInfo partInfo in missingAssemblyList)
        {
            if (set.Contains(partInfo.LDrawItemNo))
            {
                duplicatedPartInfoList.Add(partInfo);
            }
        }
        missingAssemblyList.RemoveAll(item => duplicatedPartInfoList.Contains(item));
        // Cleared between stages so each RemoveAll removes only the matches from its own list.
        duplicatedPartInfoList.Clear();

        foreach (PartInfo partInfo in missingAssemblyList)
        {
            set.Add(partInfo.LDrawItemNo);
        }
        foreach (PartInfo partInfo in missingDecorationsList)
        {
            if (set.Contains(partInfo.LDrawItemNo))
            {
                duplicatedPartInfoList.Add(partInfo);
            }
        }
        missingDecorationsList.RemoveAll(item => duplicatedPartInfoList.Contains(item));
        duplicatedPartInfoList.Clear();

        foreach (PartInfo partInfo in missingDecorationsList)
        {
            set.Add(partInfo.LDrawItemNo);
        }
        foreach (PartInfo partInfo in missingStickersList)
        {
            if (set.Contains(partInfo.LDrawItemNo))
            {
                duplicatedPartInfoList.Add(partInfo);
            }
        }
        missingStickersList.RemoveAll(item => duplicatedPartInfoList.Contains(item));
        duplicatedPartInfoList.Clear();

        foreach (PartInfo partInfo in missingStickersList)
        {
            set.Add(partInfo.LDrawItemNo);
        }
        foreach (PartInfo partInfo in nonexistingPartList)
        {
            if (set.Contains(partInfo.LDrawItemNo))
            {
                duplicatedPartInfoList.Add(partInfo);
            }
        }
        nonexistingPartList.RemoveAll(item => duplicatedPartInfoList.Contains(item));

        // Repeats within one list are counted, not removed. uniquePartInfoDic maps each LDraw
        // number to the first PartInfo seen in any list, so every occurrence adds to that same
        // key.
        foreach (PartInfo partInfo in nonexistingPartList)
        {
            if (!uniquePartInfoDic.TryGetValue(partInfo.LDrawItemNo, out uniquePartInfo))
            {
                uniquePartInfoDic[partInfo.LDrawItemNo] = partInfo;
                uniquePartInfo = partInfo;
            }

            // A key not yet present starts at 0, so the first occurrence stores 1.
            if (!nonexistingPartInfoDic.TryGetValue(uniquePartInfo, out count))
            {
                count = 0;
            }
            nonexistingPartInfoDic[uniquePartInfo] = count + 1;
        }
        foreach (PartInfo partInfo in missingPartList)
        {
            if (!uniquePartInfoDic.TryGetValue(partInfo.LDrawItemNo, out uniquePartInfo))
            {
                uniquePartInfoDic[partInfo.LDrawItemNo] = partInfo;
                uniquePartInfo = partInfo;
            }

            if (!missingPartInfoDic.TryGetValue(uniquePartInfo, out count))
            {
                count = 0;
            }
            missingPartInfoDic[uniquePartInfo] = count + 1;
        }
        foreach (PartInfo partInfo in missingAssemblyList)
        {
            if (!uniquePartInfoDic.TryGetValue(partInfo.LDrawItemNo, out uniquePartInfo))
            {
                uniquePartInfoDic[partInfo.LDrawItemNo] = partInfo;
                uniquePartInfo = partInfo;
            }

            if (!missingAssemblyInfoDic.TryGetValue(uniquePartInfo, out count))
            {
                count = 0;
            }
            missingAssemblyInfoDic[uniquePartInfo] = count + 1;
        }

        foreach (PartInfo partInfo in missingDecorationsList)
        {
            if (!uniquePartInfoDic.TryGetValue(partInfo.LDrawItemNo, out uniquePartInfo))
            {
                uniquePartInfoDic[partInfo.LDrawItemNo] = partInfo;
                uniquePartInfo = partInfo;
            }

            if (!missingDecorationsInfoDic.TryGetValue(uniquePartInfo, out count))
            {
                count = 0;
            }
            missingDecorationsInfoDic[uniquePartInfo] = count + 1;
        }

        foreach (PartInfo partInfo in missingStickersList)
        {
            if (!uniquePartInfoDic.TryGetValue(partInfo.LDrawItemNo, out uniquePartInfo))
            {
                uniquePartInfoDic[partInfo.LDrawItemNo] = partInfo;
                uniquePartInfo = partInfo;
            }

            if (!missingStickersInfoDic.TryGetValue(uniquePartInfo, out count))
            {
                count = 0;
            }
            missingStickersInfoDic[uniquePartInfo] = count + 1;
        }

        if(m_resultTable == null)
        {
            return;
        }

        // Counts distinct rows, not quantities: a part occurring 5 times adds 1.
        int totalMissed = nonexistingPartInfoDic.Count + missingPartInfoDic.Count + missingAssemblyInfoDic.Count + missingDecorationsInfoDic.Count + missingStickersInfoDic.Count;
        
        // Rows are 30 high, capped at 10 visible. Example: 3 rows put the table's bottom anchor at
        // -150 and the window height at 250, and 25 rows cap at -360 and 460.
        m_resultTable.GetComponent<UIWidget>().bottomAnchor.absolute = -60 - Mathf.Min(totalMissed, 10) * 30;
        transform.GetComponent<UIWidget>().height = 160 + Mathf.Min(totalMissed, 10) * 30;

        m_resultError.text = "The following parts failed to export.";

        m_resultTable.updateTable(nonexistingPartInfoDic, missingPartInfoDic, missingAssemblyInfoDic, missingDecorationsInfoDic, missingStickersInfoDic);    
    }
}
