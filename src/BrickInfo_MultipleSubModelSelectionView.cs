/*
 * For a selection mixing loose parts and user-level submodels, counts every part, including parts
 * nested inside submodels, and lists each selected submodel with its part count as rows built from
 * a prefab. Awake looks up child objects by name. changeInfo then runs in a fixed order: getInfo
 * rebuilds the counts and lists, old rows are destroyed, new rows are created from those lists,
 * and the flow layout is repositioned. The create button only acts when getInfo has recorded at
 * least one part by its step.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class BrickInfo_MultipleSubModelSelectionView : MonoBehaviour 
{

	private UILabel labelBricksInfo;
	private UILabel labelBrickCount;
	private UIButton btnCreateSubmodel;
	/// <summary>
	/// Equals the selection count minus the loose parts. It is the number of rows to create and the
	/// index range used for both lists below.
	/// </summary>
	private int subModelCnt;
	private string strBricksInfo = "";
	private string strBrickCount = "";
	/// <summary>
	/// Parallel lists: index i holds the file name and part count of the i-th submodel in selection
	/// order.
	/// </summary>
	private List<int> listBrickCntInsubModel = new List<int> ();
	private List<string> listSubmodelName = new List<string> ();

	//Model 내부의 Step 정리한 변수
	private Dictionary<LDrawStep,List<LDrawPart>> dictSelectedStep = new Dictionary<LDrawStep, List<LDrawPart>>();

	private GameObject goScrollbar;

	/// <summary>
	/// allCnt counts loose parts plus every part expanded from submodels. singleBrickCnt counts
	/// only the selected loose parts.
	/// </summary>
	private class BrickCount
	{
		public int allCnt;
		public int singleBrickCnt;
	}

	void getComponents(){
		labelBricksInfo = transform.Find ("BricksInfo").GetComponent<UILabel> ();
		labelBrickCount = transform.Find ("BrickCount").GetComponent<UILabel> ();
		btnCreateSubmodel = transform.Find ("CreateIntoSubmodel").GetComponent<UIButton> ();
		goScrollbar = transform.Find ("Scrollbar").gameObject;
	}

	void initEventHandler(){
		EventDelegate.Add (btnCreateSubmodel.onClick, OnClickCreateSubmodel);
	}

	// Use this for initialization
	void Awake () {
		getComponents ();
		initEventHandler ();
	}

	public void changeInfo()
	{
		if (labelBricksInfo != null) {
			getInfo ();
			destroyAllModelInfo ();
			instantiateModelInfoPrefab ();
			labelBricksInfo.text = strBricksInfo + " Bricks Selected";
			// This label shows only the loose parts, while the label above shows the fully
			// expanded total.
			labelBrickCount.text = "+ " + strBrickCount + " bricks.";
			transform.Find ("ScrollView").Find ("flowLayout").GetComponent<UIFlow> ().Reposition ();
		} 

	}

	void getInfo()
	{
		// With one part or none selected, counts and lists keep their previous values, so the old
		// rows are rebuilt.
		if (SelectionManager.Instance.SelectingList.Count > 1) {
			subModelCnt = 0;
			var countBrick = newcountBrick(SelectionManager.Instance.SelectingList);
			strBrickCount = countBrick.singleBrickCnt + "";
			strBricksInfo = countBrick.allCnt + "";
			// For example, 5 selected items including 2 submodels give singleBrickCnt 3 and
			// subModelCnt 2.
			subModelCnt = SelectionManager.Instance.SelectingList.Count - countBrick.singleBrickCnt;
		}
	}

	/// <summary>
	/// Resets the lists and the step dictionary on each call. For example, 3 loose parts, a
	/// submodel of 4 parts, and a submodel holding 2 parts plus a nested submodel of 3 give allCnt
	/// 3 + 4 + 5 = 12.
	/// </summary>
	BrickCount newcountBrick(List<LDrawPart> listParts)
	{
		List<LDrawPart> tempListpart = new List<LDrawPart> ();
		BrickCount tempBrickCnt = new BrickCount ();
		listBrickCntInsubModel = new List<int> ();
		listSubmodelName = new List<string> ();
		dictSelectedStep = new Dictionary<LDrawStep, List<LDrawPart>> ();
		foreach (LDrawPart ldp in listParts) {
			List<LDrawPart> listCntBrick = new List<LDrawPart> ();
			if (ldp.Model.IsUserLevelSubModel) {
				listSubmodelName.Add (ldp.Model.FileName);
				listCntBrick = newcountBrickInSubmodel (ldp);
				listBrickCntInsubModel.Add (listCntBrick.Count);
			} else {
				tempListpart.Add (ldp);
				tempBrickCnt.singleBrickCnt++;
			}
			if (listCntBrick.Count > 0) {
				foreach (LDrawPart ld in listCntBrick) {
					tempListpart.Add (ld);
				}
			}


			// Every top-level selected item, submodels included, is grouped under its parent step.
			createDictSelectedStep (ldp);

		}
		tempBrickCnt.allCnt = tempListpart.Count;
		return tempBrickCnt;
	}

	List<LDrawPart> newcountBrickInSubmodel(LDrawPart part)
	{
		List<LDrawPart> tempListpart = new List<LDrawPart> ();
		List<LDrawStep> ldsList = new List<LDrawStep> ();

		// The same step object is kept only once, so its parts are not counted twice.
		for (int i = 0; i < part.Model.Steps.Count; i++) {
			if (!ldsList.Contains (part.Model.Steps [i])) {
				ldsList.Add (part.Model.Steps [i]);
			}
		}

		foreach (LDrawStep lds in ldsList) {
			// Only LDrawPart primitives are counted. Other primitive types in a step are skipped.
			foreach (LDrawPrimitive temp in lds.SubPrimitives) {
				if (temp is LDrawPart) {
					var brickTemp = temp as LDrawPart;
					List<LDrawPart> listPartCnt = new List<LDrawPart> ();
					// A nested submodel adds its own parts through recursion, but is not counted
					// itself.
					if (brickTemp.Model.IsUserLevelSubModel) {
						//서브모델 안에 서브모델. 재귀
						listPartCnt = newcountBrickInSubmodel (brickTemp);	
					} else {
						tempListpart.Add (brickTemp);

					}
					if (listPartCnt.Count > 0) {
						foreach (LDrawPart ldp in listPartCnt) {
							tempListpart.Add (ldp);
						}
					}
				}
			}
		}
		return tempListpart;
	}

	void createDictSelectedStep(LDrawPart part)
	{
		//Step을 사용하여 Step내에서 선택된 Part를 List로써 Dictionary에 저장한다.
		if (!dictSelectedStep.ContainsKey (part.ParentStep)) {
			List<LDrawPart> tempList = new List<LDrawPart> ();
			tempList.Add (part);
			dictSelectedStep.Add (part.ParentStep, tempList);
		} else {
			List<LDrawPart> tempList = new List<LDrawPart> ();
			tempList = dictSelectedStep [part.ParentStep];
			tempList.Add (part);
			dictSelectedStep [part.ParentStep] = tempList;
		}
	}

	void destroyAllModelInfo()
	{
		//갱신 시, 차일드(앞으로 생성될 오브젝트) 전부 destroy 시켜줌
		if (transform.Find ("ScrollView").Find ("flowLayout").childCount > 0) {
			// The child count is captured before the loop and child 0 is removed each time.
			// DestroyImmediate detaches the child at once, so GetChild(0) returns the next row.
			for (int i = transform.Find ("ScrollView").Find ("flowLayout").childCount, j = 0; j < i; j++) {
				DestroyImmediate (transform.Find ("ScrollView").Find ("flowLayout").GetChild (0).gameObject);
			}
		}
	}

	void instantiateModelInfoPrefab()
	{
		int heightOfItem = 20;
		Transform trsScrollView = transform.Find ("ScrollView");
		for (int i = 0; i < subModelCnt; i++) {
			GameObject goModelInfoItem = (GameObject)Instantiate (Resources.Load ("UI Elements/BrickInfo/ModelInfoItem"));
			// After parenting, scale and local position are reset so each row starts at unit scale
			// at the layout origin.
			goModelInfoItem.transform.SetParent (trsScrollView.Find ("flowLayout"));
			goModelInfoItem.transform.localScale = new Vector3 (1, 1, 1);
			goModelInfoItem.transform.localPosition = new Vector3 (0, 0, 0);
			goModelInfoItem.transform.Find ("LabelForSubmodelName").GetComponent<UILabel> ().text = listSubmodelName [i] + " (" + listBrickCntInsubModel [i] + ")";
			// Anchors the row to the ScrollView, then clears the top and bottom targets. Only left
			// and right follow the view, and the height stays fixed.
			goModelInfoItem.transform.GetComponent<UIWidget> ().SetAnchor (transform.Find ("ScrollView").gameObject, 0, -8, 0, 8);
			goModelInfoItem.transform.GetComponent<UIWidget> ().updateAnchors = UIRect.AnchorUpdate.OnUpdateParentAnchors;
			goModelInfoItem.transform.GetComponent<UIWidget> ().bottomAnchor.target = null;
			goModelInfoItem.transform.GetComponent<UIWidget> ().topAnchor.target = null;
			goModelInfoItem.transform.GetComponent<UIWidget> ().height = heightOfItem;
		}
		setActiveScrollBar (trsScrollView, subModelCnt, heightOfItem);
	}

	/// <summary>
	/// Shows the scrollbar when the rows are taller than the panel. For example, 6 rows of 20 make
	/// 120, which exceeds a panel height of 100. Early returns, including zero rows, leave the
	/// scrollbar as it was.
	/// </summary>
	private void setActiveScrollBar(Transform trsScrollView, int itemCnt, int heightOfItem)
	{
		if (goScrollbar == null) {
			return;
		}
		if (trsScrollView == null) {
			return;
		}
		if (heightOfItem == 0 || itemCnt == 0) {
			return;
		}
		//줄이 생성될 총 Height
		int totalHeight = heightOfItem * itemCnt;

		var panel = trsScrollView.GetComponent<UIPanel> ();
		float viewHeight = panel.height;

		if (totalHeight > viewHeight) {
			goScrollbar.SetActive (true);
		} else {
			goScrollbar.SetActive (false);
		}
	}

	void OnClickCreateSubmodel()
	{
		// dictSelectedStep is only filled by getInfo, so this needs a selection of more than one
		// item since the last refresh.
		if (dictSelectedStep.Count > 0) {
			BelleMexWrapper.Instance.createSubmodel(SelectionManager.Instance.SortedSelectingList);
		} 

	}
}
