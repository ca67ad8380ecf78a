/*
 * Shows the instruction export dialog and turns its choices into a single onSubmit call. Start
 * fills the save path from preferences, wires every control and syncs the page range, format and
 * size views; format and size tab changes go straight into the preferences. The page range text is
 * parsed on each change into m_PagesRange, which the export paths turn into zero-based page
 * indices. Export checks the path as a PDF file or a PNG folder, may create the folder, then
 * reports and destroys the dialog. The BOM button instead writes a CSV file itself.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using Studio.Application.Configuration.Path;

public class Ins_ExportDialog : MonoBehaviour {
	public delegate void ReturnDelegate(bool value, string path, HashSet<int> pages);

	public UIWidget m_Widget_Pages_RangeWarning;
	public UILabel m_Label_Pages_RangeWarning;
    public UIWidget m_Widget_SizeInfo;
	public UILabel m_Label_SizeInfo;
	public UILabel m_Label_Save;

	public SBButton m_RadioButton_Pages_All;
	public SBButton m_RadioButton_Pages_Range;
	public SBButton m_Checkbox_Format_TransBg;
	public SBButton m_Button_Save_Folder;
	public SBButton m_Button_ExportBOM;

	public UIInput m_Input_Pages_Range;
	public UIInput m_Input_Save_Path;

	public SBTabControl m_TabControl_Format;
	public SBTabControl m_TabControl_Size;

	public ReturnDelegate onSubmit;

    /// <summary>
    /// Result of parsing the range text. None also covers empty text; any other value blocks export
    /// while a custom range is chosen.
    /// </summary>
    enum PageRangeWarning { None, Invalid, OutOfBounds }
    private PageRangeWarning m_PagesRangeWarning = PageRangeWarning.None;
    private bool m_IsPagesAll = true;
    /// <summary>
    /// Each inner list holds one page number or a start and an end, all one-based and within the
    /// page count; null means no custom range.
    /// </summary>
    private List<List<int>> m_PagesRange;

    /// <summary>
    /// Only one export dialog is open at a time. Unity's overloaded equality treats a destroyed
    /// dialog as null, so after it closes, Instantiate builds a new one.
    /// </summary>
    public static Ins_ExportDialog current;

    public static Ins_ExportDialog Instantiate()
    {
        // A call while the dialog is open returns that dialog and sets nothing up again.
        if(current != null) return current;

        GameObject dialogObject = Instantiate(Resources.Load("InstructionMaker/PageDesign/Ins_ExportDialog")) as GameObject;
        Ins_ExportDialog script = dialogObject.GetComponent<Ins_ExportDialog>();
        GameObject toParent = GameObject.Find("PanelForOverlayDepth1");

        if(toParent != null)
        {
            dialogObject.transform.SetParent(toParent.transform);
        }

        dialogObject.transform.localScale = Vector3.one;
        dialogObject.transform.localPosition = Vector3.zero;

        // Dragging is kept inside the panel of the first UI root.
        UIDragObject dragObject = dialogObject.GetComponent<UIDragObject>();
        dragObject.restrictWithinPanel = true;
        dragObject.contentRect = dialogObject.GetComponent<UIWidget>();
        dragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

        current = script;

        return script;
    }

    void OnDestroy()
	{
        UICamera.filterEventNotifyByTag.Remove("PopUpDialog");
        PanelForOverlay.HideShadow();
    }



    // Use this for initialization
    void Start()
    {
        // Added here and removed in OnDestroy, so the filter lasts exactly as long as the dialog.
        UICamera.filterEventNotifyByTag.Add("PopUpDialog");

        string defaultDir = Preferences.Instance.InstructionMakerPref.ExportDir;
        string lastFileDir = Path.GetDirectoryName(Script.Services.LoadedFileService.Instance.LoadedFile.FilePath);
        bool isPdfFile = Preferences.Instance.InstructionMakerPref.ExportFormat.Equals("pdf");
        string modelName = Script.Services.LoadedFileService.Instance.LoadedFile.SubModels[0].ModelNameWOExt;

        m_Input_Save_Path.Start();
        // Directory precedence is the stored export folder, then the loaded file's folder, then
        // the user home folder. Example: with no stored folder, a file in C:\m and model name car,
        // a PDF path becomes C:\m\car.pdf.
        if (string.IsNullOrEmpty(defaultDir))
        {
            defaultDir = string.IsNullOrEmpty(lastFileDir) ? StudioPathInfoManager.Instance.DefaultUserHomeDirectory : lastFileDir;
        }

        if (isPdfFile)
        {
            m_Input_Save_Path.Set(Path.Combine(defaultDir, modelName + ".pdf"));
        }
        else
        {
            // PNG export targets a folder, so the path ends in a separator and has no file name.
            m_Input_Save_Path.Set(defaultDir + Path.DirectorySeparatorChar);
        }

        initEventListener();

		// These bring the radio buttons, warning, format tab, transparency check box, size tab and
		// path text in line with the current state and preferences.
		UpdatePagesRange();
		UpdateFormat();
		UpdateSizeMultiplier();

        // The BOM export button is shown only when a DeveloperMode.txt file exists in the
        // application folder.
        if(File.Exists(StudioPathBase<StudioPath.AppDirectory>.Instance.Path + "/DeveloperMode.txt"))
        {
            m_Button_ExportBOM.gameObject.SetActive(true);
        }

		PanelForOverlay.ShowShadow();
    }

	private void initEventListener()
	{
		InstructionMakerPref prefs = Preferences.Instance.InstructionMakerPref;

		EventDelegate.Add(m_RadioButton_Pages_All.onClick, () =>
		{
			m_IsPagesAll = true;
            UpdatePagesRange();
        });

		EventDelegate.Add(m_RadioButton_Pages_Range.onClick, () =>
		{
			m_IsPagesAll = false;
			UpdatePagesRange();
		});

		// Selecting the range text also switches to the custom range.
		EventDelegate.Add(m_Input_Pages_Range.onSelected, () =>
		{
			m_IsPagesAll = false;
			UpdatePagesRange();
		});
        
		EventDelegate.Add(m_Input_Pages_Range.onChange, () =>
		{
			UpdatePagesRange();
		});

        // Tab 0 stores pdf and any other tab stores png; UpdateFormat then rewrites the save path
        // for that format.
        m_TabControl_Format.onActived = index =>
        {
            prefs.ExportFormat = (index == 0 ? "pdf" : "png");
            UpdateFormat();
        };

		EventDelegate.Add(m_Checkbox_Format_TransBg.onClick, () =>
		{
			// The transparency choice is flipped in the preferences first, and the check box then
			// shows the stored value.
			bool isChecked = !prefs.ExportFormatIsTransBg;
			prefs.ExportFormatIsTransBg = isChecked;
            m_Checkbox_Format_TransBg.IsChecked = isChecked;
		});

		m_TabControl_Size.onActived = index =>
		{
			// Tabs map to multipliers 1, 2 and 4; any other index leaves the stored size
			// unchanged.
			switch (index)
			{
				case 0:
					prefs.ExportSize = 1;	break;
				case 1:
					prefs.ExportSize = 2;	break;
				case 2:
					prefs.ExportSize = 4;	break;
			}

			UpdateSizeMultiplier();
		};

		EventDelegate.Add(m_Input_Save_Path.onChange, () => { });

		EventDelegate.Add(m_Button_Save_Folder.onClick, OnClickSaveFolder);
        EventDelegate.Add(m_Button_ExportBOM.onClick, OnClickExportBOM);

        // The close button in the title bar acts like Cancel.
        SBButton exportButton = transform.Find("Panel").Find("Export").GetComponent<SBButton>();
        SBButton cancelButton = transform.Find("Panel").Find("Cancel").GetComponent<SBButton>();
        SBButton closeButton = transform.Find("Panel").Find("Title").Find("Close").GetComponent<SBButton>();

        EventDelegate.Add(exportButton.onClick, OnClickExport);
        EventDelegate.Add(cancelButton.onClick, OnClickCancel);
        EventDelegate.Add(closeButton.onClick, OnClickCancel);
    }

    private void OnClickExport()
    {
		string path = m_Input_Save_Path.value;

		// With All pages chosen, a leftover range warning is ignored.
		if (!m_IsPagesAll && m_PagesRangeWarning != PageRangeWarning.None)
		{
			OkayWindow.Instantiate("Invalid page range. Use e.g. 1-5, 8, 11-13", "Invalid page range");
			return;
		}

		if (m_TabControl_Format.ActivedTabIndex == 0)	// Save as PDF
        {
            // Example: C:\out\car becomes C:\out\car.pdf. A name already ending in .pdf, in any
            // letter case, is kept.
            if (!path.EndsWith(".pdf", System.StringComparison.OrdinalIgnoreCase))
            {
                path = path + ".pdf";
            }

            // Write permission and name validity are checked before anything is created, and each
            // failure kind gets its own message while the dialog stays open.
            StudioPathInfoManager.FileWriteError error = StudioPathInfoManager.CheckFileCreation(path);
            
			if (error != StudioPathInfoManager.FileWriteError.None)
			{
				string errorString = "";
				string errorTitleString = "";

				switch(error)
                {
                    case StudioPathInfoManager.FileWriteError.TargetDirNoPermission:
                    case StudioPathInfoManager.FileWriteError.TargetFileNoPermission:
                    {
                        errorString = "You don't have permission to save in this location. (" + path + ")";
						errorTitleString = "Access denied";
                        break;
                    }
                    case StudioPathInfoManager.FileWriteError.TargetFileNameInvalid:
                    {
                        errorString = "Invalid path. Please check again. (" + path + ")";
						errorTitleString = "Invalid path";
                        break;
                    }
                    // Unreachable here because the outer check already excludes None; it only
                    // keeps the switch complete.
                    case StudioPathInfoManager.FileWriteError.None:
                        break;
                    default:
                        errorString = "Unknown write error. Please the path check again. (" + path + ")";
						errorTitleString = "Error";
                        break;
                }

				OkayWindow.Instantiate(errorString, errorTitleString);
				return;
			}

			// An existing file needs confirmation. DoExport runs only on Replace, and this dialog
			// is destroyed as soon as the question is shown.
			if (System.IO.File.Exists(path))
            {
				YesNoWindow window = YesNoWindow.Instantiate(
					string.Format("\"{0}\" already exists. Do you want to replace it?", Path.GetFileName(path)), 
					"File already exists", 
					"Replace", 
					"Cancel");

                window.OnSubmit += ret =>
                {
					if (ret)
					{
						DoExport(path);
					}
                };

                Destroy(gameObject);
			}
			else
			{
				// The folder is created if missing. If creation fails, a message is shown and the
				// dialog stays open.
				string directory = Path.GetDirectoryName(path) + Path.DirectorySeparatorChar;
                if (!Directory.Exists(directory)) {
				    try
                    {
                        Directory.CreateDirectory(directory);
                    }
                    catch
                    {
					    OkayWindow.Instantiate("Directory creation failed for (" + path + ")", "Directory Creation Failure");
                        return;
                    }
                }
            
                DoExport(path);
				Destroy(gameObject);
			}
		}
		else											// Save as PNG
        {
            // PNG export writes into a folder, so the path is forced to end in a separator; C:\out
            // becomes C:\out\.
            if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
                path = path + Path.DirectorySeparatorChar;
			}

            // With no file name to test, a temporary .png path inside the target folder is checked
            // for creation instead.
            StudioPathInfoManager.FileWriteError error = StudioPathInfoManager.CheckFileCreation(StudioPathInfoManager.GetTempFilePath(path, ".png"));
            if(error != StudioPathInfoManager.FileWriteError.None)
            {
                string errorString = "";
                string errorTitleString = "";

                switch(error)
                {
                    case StudioPathInfoManager.FileWriteError.TargetDirNoPermission:
                    case StudioPathInfoManager.FileWriteError.TargetFileNoPermission:
                    {
                        errorString = "You don't have permission to save in this location. (" + path + ")";
						errorTitleString = "Access denied";
                        break;
                    }
                    case StudioPathInfoManager.FileWriteError.TargetFileNameInvalid:
                    {
                        errorString = "Invalid path. Please check again. (" + path + ")";
						errorTitleString = "Invalid path";
                        break;
                    }
                    case StudioPathInfoManager.FileWriteError.None:
                        break;
                    default:
                        errorString = "Unknown write error. Please the path check again. (" + path + ")";
						errorTitleString = "Error";
                        break;
                }

				OkayWindow.Instantiate(errorString, errorTitleString);
				return;
            }

            // GetDirectoryName on a path ending in a separator returns that folder itself, so this
            // is the target folder.
            string directory = Path.GetDirectoryName(path) + Path.DirectorySeparatorChar;
            if (!Directory.Exists(directory)) {
                try
                {
                    Directory.CreateDirectory(directory);
                }
                catch
                {
                    OkayWindow.Instantiate("Directory creation failed for (" + path + ")", "Directory Creation Failure");
                    return;
                }
            }

            DoExport(path);
			Destroy(gameObject);
		}
	}

    void DoExport(string targetPath)
    {
        // The folder is stored so the next dialog starts there.
        Preferences.Instance.InstructionMakerPref.ExportDir = Path.GetDirectoryName(targetPath);

        if (onSubmit != null)
        {
            HashSet<int> pageIndices = null;

            // m_PagesRange holds the last valid parse; an invalid input is refused before export.
            if(!m_IsPagesAll && m_PagesRange != null)
            {
                // One-based ranges become zero-based indices, and the HashSet drops overlaps.
                // Example: 2-4, 7 is stored as [[2,4],[7]] and gives indices {1, 2, 3, 6}.
                pageIndices = new HashSet<int>();
                foreach(var range in m_PagesRange)
                {
                    if(range.Count == 1)
                    {
                        pageIndices.Add(range[0] - 1);
                    }
                    else
                    {
                        for(int t = range[0] - 1; t <= range[1] - 1; t++)
                            pageIndices.Add(t);
                    }
                }
            }

            // pageIndices stays null for All pages or an empty range, which stands for every page.
            onSubmit(true, targetPath, pageIndices);
        }
    }

    #region Close Function
    void OnClickCancel()
    {
        if (onSubmit != null)
        {
            // Cancel reports false with no path and no pages.
            onSubmit(false, null, null);
        }
        Destroy(gameObject);
    }
    #endregion

    #region UpdateFunction

    void UpdatePagesRange()
    {
		m_RadioButton_Pages_All.IsChecked = m_IsPagesAll;
		m_RadioButton_Pages_Range.IsChecked = !m_IsPagesAll;

		if (m_IsPagesAll)
        {
            // Switching to All hides the warning and drops focus from the range text without
            // reparsing, so m_PagesRangeWarning keeps its last value.
            m_Widget_Pages_RangeWarning.gameObject.SetActive(false);
            m_Input_Pages_Range.isSelected = false;
			return;
        }

		// An empty range returns None with no warning and clears m_PagesRange, so all pages are
		// exported.
		string input = m_Input_Pages_Range.value;
		m_PagesRangeWarning = CheckPagesRange(input);

		m_Widget_Pages_RangeWarning.gameObject.SetActive(m_PagesRangeWarning != PageRangeWarning.None);

		switch (m_PagesRangeWarning)
		{
			case PageRangeWarning.Invalid:
				m_Label_Pages_RangeWarning.text = "Invalid page range. Use e.g. 1-5, 8, 11-13";
				break;
			case PageRangeWarning.OutOfBounds:
				m_Label_Pages_RangeWarning.text = "Out of bounds. Valid range is 1-" + Ins_InsData.Current.PageDataList.Count;
				break;
		}

		// The range text keeps focus while a custom range is edited.
		m_Input_Pages_Range.isSelected = true;
    }

	PageRangeWarning CheckPagesRange(string rangeString)
	{
		// Whitespace-only text counts as empty.
		if (rangeString.Trim().Length == 0)
		{
			m_PagesRange = null;
			return PageRangeWarning.None;
		}
		
		int maxBound = Ins_InsData.Current.PageDataList.Count;
		List<List<int>> result = new List<List<int>>();
		
		// Parts are split on commas, and each must be N or N-M with both ends from 1 to the page
		// count and start not above end. int.TryParse allows surrounding spaces, so "1-5, 8"
		// parses. "-3", "1,,2" and a trailing comma each give an empty piece and therefore
		// Invalid.
		string[] pageSplits = rangeString.Split(new char[]{ ',' });

		foreach (var pageSplit in pageSplits)
		{
			string[] splits = pageSplit.Split(new char[] { '-' });
			if (splits.Length > 2)
			{
				return PageRangeWarning.Invalid;
			}

			List<int> range = new List<int>();
			foreach (var split in splits)
			{
				int pageNumber;
				if (!int.TryParse(split, out pageNumber))
				{
					return PageRangeWarning.Invalid;
				}
				
				// The first problem found, left to right, decides the warning. With 10 pages, 12-x
				// reports OutOfBounds, not Invalid.
				if (pageNumber <= 0 || pageNumber > maxBound)
				{
					return PageRangeWarning.OutOfBounds;
				}

				range.Add(pageNumber);
			}

			if (range.Count == 2 && range[0] > range[1])
			{
				return PageRangeWarning.Invalid;
			}

			result.Add(range);
		}

		// m_PagesRange changes only on success or empty text, so a failed parse keeps the previous
		// result.
		m_PagesRange = result;
		return PageRangeWarning.None;
	}

	void UpdateFormat()
	{
		InstructionMakerPref prefs = Preferences.Instance.InstructionMakerPref;

        // PDF hides the transparency option, while PNG shows it with the stored choice.
        if (prefs.ExportFormat.Equals("pdf"))
		{
            m_TabControl_Format.SetActiveTab(0, false);
			m_Checkbox_Format_TransBg.gameObject.SetActive(false);
		}
        else
		{
            m_TabControl_Format.SetActiveTab(1, false);
			m_Checkbox_Format_TransBg.gameObject.SetActive(true);
			m_Checkbox_Format_TransBg.IsChecked = prefs.ExportFormatIsTransBg;
		}

		// Rewrites the save path to fit the format now shown.
		OnChangeTab_Format();
	}

	void UpdateSizeMultiplier()
	{
		InstructionMakerPref pref = Preferences.Instance.InstructionMakerPref;
        int maxSize = pref.MaxExportSizeForCurrentPaperSize;
        // The stored size is clamped to what the paper size allows. With ExportSize 4 and a
        // maximum of 2, the 2x tab is shown.
        int size = Mathf.Min(pref.ExportSize, maxSize);

        // Removing a tab's collider makes it unclickable; tab 2 is 4x and tab 1 is 2x, so tabs
        // above the maximum are disabled.
        if (maxSize < 4)
			Destroy(m_TabControl_Size.m_tabButtonList[2].GetComponent<BoxCollider>());

        if(maxSize < 2)
            Destroy(m_TabControl_Size.m_tabButtonList[1].GetComponent<BoxCollider>());

        if (size == 1)
        {
            m_TabControl_Size.SetActiveTab(0, false);
            m_Widget_SizeInfo.gameObject.SetActive(false);
			return;
        }

        switch (size)
        {
            case 2:
                m_TabControl_Size.SetActiveTab(1, false);
                break;
            case 4:
                m_TabControl_Size.SetActiveTab(2, false);
                break;
        }

        m_Widget_SizeInfo.gameObject.SetActive(true);
        // The time factor is the size squared; size 2 shows "2x images take 4x times".
        m_Label_SizeInfo.text = string.Format("{0}x images take {1}x times", size, size * size);
	}

    void OnChangeTab_Format()
    {
        string directorySeparator = "" + Path.DirectorySeparatorChar;
        
        if (m_TabControl_Format.ActivedTabIndex == 0)
            m_Label_Save.text = "SAVE AS";
        else
            m_Label_Save.text = "SAVE TO";

        bool isPDF = m_TabControl_Format.ActivedTabIndex == 0;

        string directory = "";
        string fileName = "";

        {
            // Keeps the folder and base name of the current path. Example: C:\out\car.pdf switched
            // to PNG becomes C:\out\. Switching back finds no file name and falls back to the
            // first sub-model's name, giving C:\out\car.pdf if that name is car.
            string value = m_Input_Save_Path.value;
            directory = Path.GetDirectoryName(value);
            fileName = Path.GetFileNameWithoutExtension(value);
            if (fileName.Length == 0)
            {
                fileName = Path.GetFileNameWithoutExtension(Script.Services.LoadedFileService.Instance.LoadedFile.SubModels[0].ModelNameWOExt);
            }
        }

        if (isPDF)
        {
            m_Input_Save_Path.Set(Path.Combine(directory, fileName + ".pdf"));
        }
        else
        {
            m_Input_Save_Path.Set(directory + directorySeparator);
        }
    }

	/// <summary>
	/// The file browser starts in the current folder. Its chosen path replaces the text as is;
	/// OnClickExport applies the format checks later.
	/// </summary>
	void OnClickSaveFolder()
	{
		string selectedPath = Path.GetDirectoryName(m_Input_Save_Path.value);

		if (m_TabControl_Format.ActivedTabIndex == 0)	// PDF
		{
			string modalName = Path.GetFileName(m_Input_Save_Path.value);
            FileBrowserHelper.Current.ExportInstructionAsPdf(selectedPath, modalName, 
				delegate(string filePath) 
				{
                    m_Input_Save_Path.Set(filePath);
				});
		}
		else											// PNG
		{
            FileBrowserHelper.Current.ExportInstructionAsPng(selectedPath,
				delegate(string filePath)
				{
                    m_Input_Save_Path.Set(filePath);
				});
		}
	}

	private void OnClickExportBOM()
    {
		// The BOM uses the same page range and refuses it under the same rule as export.
		if (!m_IsPagesAll && m_PagesRangeWarning != PageRangeWarning.None)
		{
			OkayWindow.Instantiate("Invalid page range. Use e.g. 1-5, 8, 11-13", "Invalid page range");
			return;
		}

        // The chosen CSV path is checked for creation. The dialog closes only after DoExportBOM
        // has written the file.
        FileBrowserHelper.Current.ExportAsCSV(
            delegate (string filePath)
            {
                StudioPathInfoManager.FileWriteError error = StudioPathInfoManager.CheckFileCreation(filePath);
                if (error != StudioPathInfoManager.FileWriteError.None)
                {
                    string errorString = "";
                    string errorTitleString = "";

                    switch (error)
                    {
                        case StudioPathInfoManager.FileWriteError.TargetDirNoPermission:
                        case StudioPathInfoManager.FileWriteError.TargetFileNoPermission:
                            {
                                errorString = "You don't have permission to save in this location. (" + filePath + ")";
                                errorTitleString = "Access denied";
                                break;
                            }
                        case StudioPathInfoManager.FileWriteError.TargetFileNameInvalid:
                            {
                                errorString = "Invalid path. Please check again. (" + filePath + ")";
                                errorTitleString = "Invalid path";
                                break;
                            }
                        case StudioPathInfoManager.FileWriteError.None:
                            break;
                        default:
                            errorString = "Unknown write error. Please the path check again. (" + filePath + ")";
                            errorTitleString = "Error";
                            break;
                    }

                    OkayWindow.Instantiate(errorString, errorTitleString);
                    return;
                }
                DoExportBOM(filePath);
                Destroy(gameObject);
            });

    }
    void DoExportBOM(string targetPath)
    {
        if (onSubmit != null)
        {
            HashSet<int> pageIndices = null;

            if (!m_IsPagesAll && m_PagesRange != null)
            {
                pageIndices = new HashSet<int>();
                foreach (var range in m_PagesRange)
                {
                    if (range.Count == 1)
                    {
                        pageIndices.Add(range[0] - 1);
                    }
                    else
                    {
                        for (int t = range[0] - 1; t <= range[1] - 1; t++)
                            pageIndices.Add(t);
                    }
                }
            }
            // All pages keep the card list's own order. A range collects the chosen pages and
            // stamps each with its one-based page number.
            List<Ins_PageDesign_PageItemMeta> tmpPageDataList;

            if (pageIndices == null)
            {
                tmpPageDataList = Ins_PageDesign_PageCardList.Current.PageItemMetaList;

            } else
            {
                List<Ins_PageDesign_PageItemMeta> tmpData = Ins_PageDesign_PageCardList.Current.PageItemMetaList;
                tmpPageDataList = new List<Ins_PageDesign_PageItemMeta>();
                foreach (var pgNum in pageIndices)
                {
                    tmpPageDataList.Add(tmpData[pgNum]);
                    tmpData[pgNum].PageNum = pgNum + 1;
                }
            }

            // Title Row
            File.WriteAllText(targetPath, "PageNum, StepNum, BLItemID, BLColorID, Qty\r\n");

            foreach (Ins_PageDesign_PageItemMeta pgMeta in tmpPageDataList)
            {
                foreach (Ins_PageDesign_SlotItemMeta slotMeta in pgMeta.SlotMetaList)
                {
                    // Slots with no step, and parts with no part info, add no rows.
                    if (slotMeta.Contents.StepMeta == null)
                    {
                        continue;
                    }
                    foreach (var part in slotMeta.Contents.StepMeta.PartList)
                    {
                        if (part.Model.PartInfo != null)
                        {
                            File.AppendAllText(targetPath,
                            string.Format("{0}, {1}, {2}, {3}, {4}\r\n",
                            pgMeta.PageNum == 0 ? tmpPageDataList.IndexOf(pgMeta) + 1 : pgMeta.PageNum,
                            slotMeta.Contents.StepMeta.CachedStepItemData.StepNumber + 1,
                            part.Model.PartInfo.BLItemKey, part.LDrawColor.BLColorID,
                            slotMeta.Contents.StepMeta.GetPartCount(part)));
                        }
                    }
                }
            }
        }
    }



    #endregion
}
