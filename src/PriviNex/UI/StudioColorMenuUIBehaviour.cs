/*
 * Builds the colour-family strip of a colour menu from a search result keyed by family. Child
 * layouts are found by fixed hierarchy paths the first time they are needed. Each family tile is
 * made once from a Resources prefab and cached. On every redraw, all current tiles are parked
 * under a hidden holder, and only the families in the result are moved back before the flow
 * repositions.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Studio.DataModel.Info;
using Studio.Application.Services;
using Script.Supports;

namespace PriviNex.UI
{
	public class StudioColorMenuUIBehaviour : MonoBehaviour
	{
		private Dictionary<int, GameObject> colorCodeToColorTileGODic = new Dictionary<int, GameObject>();
		private Dictionary<string, GameObject> colorCategoryNameToCotainerGODic = new Dictionary<string, GameObject>();
		/// <summary>
		/// Cache of family tiles, so each family is instantiated only once and later redraws just
		/// reparent it.
		/// </summary>
		private readonly Dictionary<StudioColorFamily, GameObject> colorFamilyTypeToGODic = new Dictionary<StudioColorFamily, GameObject>();

		UIFlow flowLayout_colorTiles = null;
		UIFlow flowLayout_colorFamilies = null;
		UIScrollView colorTileScrollView;
		UIScrollBar verticalScrollBar;

		private GameObject ColorTilePrefab;
		private GameObject ColorContainerPrefab;
		private GameObject ColorFamilyPrefab;

		private LDrawModel _model;
		public LDrawModel Model { set { _model = value; UpdateUI(); } }

		public Dictionary<StudioColorFamily, List<StudioColor>> lastSearchResult = null;

		private void UpdateUI()
		{

		}

		private void drawColorFamilies(Dictionary<StudioColorFamily, List<StudioColor>> searchResult)
		{
			// A null family layout means the hierarchy lookups have not run yet.
			if (flowLayout_colorFamilies == null)
			{
				this.getChildComponents();
			}
	
			// Moving the children to the hidden holder takes them out of the flow without
			// destroying them, so families missing from this result disappear while their cached
			// tiles survive.
			foreach (Transform child in flowLayout_colorFamilies.GetChildList())
			{
				child.SetParent(ColorFinder.current.TempTrForHide);
			}
	
			if (ColorFamilyPrefab == null)
			{
				// The prefab is loaded on first use and kept for later redraws.
				ColorFamilyPrefab = Resources.Load("ColorFamily") as GameObject;
			}

			foreach (StudioColorFamily colorFamily in searchResult.Keys)
			{
				GameObject goColorFamily;
				ColorPalette_ColorFamily colorFamilyOnUI;

				// A cached tile only needs reparenting; its label and colour were set when it was
				// created.
				if (colorFamilyTypeToGODic.TryGetValue(colorFamily, out goColorFamily))
				{
					goColorFamily.transform.SetParent(flowLayout_colorFamilies.transform);
					continue;
				}

				goColorFamily = UnityEngine.Object.Instantiate(ColorFamilyPrefab);
				goColorFamily.transform.SetParent(flowLayout_colorFamilies.transform);
				// SetParent keeps the world transform by default, so the local scale is reset to 1
				// to undo any scaling from the parent.
				goColorFamily.transform.localScale = Vector3.one;
				goColorFamily.tag = this.tag;

				colorFamilyOnUI = goColorFamily.GetComponent<ColorPalette_ColorFamily>();
				colorFamilyOnUI.Text = "";
				colorFamilyOnUI.LDrawColorFamily = colorFamily;
				// ALL gets the text "All" and a clear colour, BW gets a white tint with its own
				// sprite, and every other family takes its colour from the colour library.
				if (colorFamilyOnUI.LDrawColorFamily == StudioColorFamily.ALL)
				{
					colorFamilyOnUI.Text = "All";
					colorFamilyOnUI.Color = Color.clear;
				}
				else if(colorFamilyOnUI.LDrawColorFamily == StudioColorFamily.BW)
				{
					colorFamilyOnUI.Color = UnityEngine.Color.white;
					colorFamilyOnUI.SpriteName = "color-palette-bw";
				}
				else
				{
					colorFamilyOnUI.Color = IColorLibrary.Instance.GetColorForFamily(colorFamily);
				}
				this.colorFamilyTypeToGODic.Add(colorFamily, goColorFamily);
			}
	
			flowLayout_colorFamilies.repositionNow = true;
		}

		private int OnCustomSortForColorCategory(Transform a, Transform b)
		{
			int x = ColorUtils.IndexOfCategoryNameForSort(a.name);
			int y = ColorUtils.IndexOfCategoryNameForSort(b.name);

			// A negative result sorts a first. For example, indices 2 and 5 give -3.
			int index = x - y;

			return index;
		}

		private void getChildComponents()
		{
			// Each Find returns null when a named child is missing, and the next call in the chain
			// then throws.
			this.colorTileScrollView = this.transform.Find("ColorTilesScrollViewParent").Find("ColorTilesScrollView").GetComponent<UIScrollView>();
			this.flowLayout_colorTiles = this.colorTileScrollView.transform.Find("flowLayout").GetComponent<UIFlow>();
			this.flowLayout_colorFamilies = this.transform.Find("ColorFamiliesScrollViewParent").Find("ColorFamiliesScrollView").Find("flowLayout").GetComponent<UIFlow>();
			this.verticalScrollBar = this.transform.Find("ColorTilesScrollViewParent").Find("OverlayPanelForScrollBar").Find("Scrollbar").GetComponent<UIScrollBar>();
		}
	}
}
