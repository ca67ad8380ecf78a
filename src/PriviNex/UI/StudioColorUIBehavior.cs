/*
 * Displays the selected StudioColor as a tint, a swatch, a material badge and a name label, and
 * opens or closes a colour finder panel. Setting Color refreshes all of these and forwards the
 * colour to the swatch. Text typed into the finder's search label is passed on to the colour
 * picker as its search string.
 */
using Studio.DataModel.Info;
using UnityEngine;

namespace PriviNex.UI
{
	public class StudioColorUIBehavior : MonoBehaviour
	{
		[SerializeField] private GameObject colorFinder;
		[SerializeField] private UILabel nameUILabel;
		[SerializeField] private UISprite colorUISprite;
		[SerializeField] private GameObject materialGameObject;
		[SerializeField] private StudioColorSwatchUIBehaviour colorSwatch;
		[SerializeField] private ColorPickerUIBehaviour colorPickerUIBehaviour;
		/// <summary>
		/// Tracks whether the finder is shown, so repeated open or close calls do nothing.
		/// </summary>
		private bool _colorFinderOpen = false;

		/// <summary>
		/// Returns the label text, which is the name of the last colour displayed.
		/// </summary>
		public string ColorStr { get { return this.nameUILabel.text; } }

		private StudioColor _color;
		public StudioColor Color { get { return _color; } set { _color = value; UpdateUI(); } }

		private void Start()
		{
			// Without a finder, Start leaves the open flag at false and does nothing.
			if (colorFinder == null)
				return;

			_colorFinderOpen = false;
			colorFinder.SetActive(false);
		}

		public void OnChangeSearchText(GameObject labelGO)
		{
			// The passed object must carry a UILabel whose text becomes the picker's search
			// string.
			string labelText = labelGO.GetComponent<UILabel>().text;
			colorPickerUIBehaviour.SearchString = labelText;
		}

		public void HandleClick()
		{
			if (_colorFinderOpen)
				return;
			_colorFinderOpen = true;
			colorFinder.SetActive(true);
		}

		public void CloseColorFinder()
		{
			if (!_colorFinderOpen)
				return;
			_colorFinderOpen = false;
			colorFinder.SetActive(false);
		}
		
		private void UpdateUI()
		{
			if (Color == null)
				return;
			if (colorUISprite != null)
			{
				colorUISprite.color = new Color(_color.RGBValue[0], _color.RGBValue[1], _color.RGBValue[2], _color.Alpha);
			}
			// Unity's implicit bool is false both for a missing swatch and for a destroyed one.
			if (colorSwatch)
			{
				// Setting the swatch's Color runs the swatch's own refresh.
				colorSwatch.Color = Color;
			}
			UpdateMaterial();
			if (nameUILabel != null)
			{
				// The name is written last, so ColorStr matches the colour just applied.
				nameUILabel.text = Color.ColorName;
			}
		}

		private void UpdateMaterial()
		{
			if (materialGameObject == null)
				return;

			// A negative code hides the badge before any category is checked.
			if (Color.ColorCode < 0)
			{
				materialGameObject.SetActive(false);
				return;
			}

			if (Color.CategoryName.Equals("Transparent Colors"))
			{
				materialGameObject.GetComponent<UISprite>().spriteName = "Material_Trans";
			}
			else if (Color.CategoryName.Equals("Glitter Colors"))
			{
				materialGameObject.GetComponent<UISprite>().spriteName = "Material_Glitter";
			}
			else if (Color.CategoryName.Equals("Chrome Colors"))
			{
				materialGameObject.GetComponent<UISprite>().spriteName = "Material_Chrome";
			}
			else if (Color.CategoryName.Equals("Metallic Colors"))
			{
				materialGameObject.GetComponent<UISprite>().spriteName = "Material_Metallic";
			}
			else if (Color.CategoryName.Equals("Pearl Colors"))
			{
				materialGameObject.GetComponent<UISprite>().spriteName = "Material_Pearl";
			}
			else if (Color.CategoryName.Equals("Rubber Colors"))
			{
				materialGameObject.GetComponent<UISprite>().spriteName = "Material_Rubber";
			}
			else if (Color.CategoryName.Equals("Speckle Colors"))
			{
				// Codes 133 and 75 get dedicated speckle sprites; other speckle codes get the
				// generic one.
				if (Color.ColorCode == 133)
				{
					materialGameObject.GetComponent<UISprite>().spriteName = "Material_Speckle_Gold";
				}
				else if (Color.ColorCode == 75)
				{
					materialGameObject.GetComponent<UISprite>().spriteName = "Material_Speckle_Copper";
				}
				else
				{
					materialGameObject.GetComponent<UISprite>().spriteName = "Material_Speckle";
				}
			}
			else
			{
				materialGameObject.SetActive(false);
				return;
			}
			materialGameObject.SetActive(true);
		}
	}
}
