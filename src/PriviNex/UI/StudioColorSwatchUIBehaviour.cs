/*
 * Shows a StudioColor as a tinted sprite plus an optional material badge. Setting Color tints the
 * sprite from the colour's RGB values and alpha, then picks the badge sprite from the colour's
 * category name. The badge is hidden for negative colour codes and for categories without a badge.
 */
using UnityEngine;
using UnityEngine.UI;
using Studio.DataModel.Info;

namespace PriviNex.UI
{
	public class StudioColorSwatchUIBehaviour : MonoBehaviour
	{
		[SerializeField] private UISprite colorUISprite;
		[SerializeField] private GameObject materialGameObject;

		private StudioColor _color;
		public StudioColor Color { get { return _color; } set { _color = value; UpdateUI(); } }
		private void UpdateUI()
		{
			// With a null colour, the sprite and badge keep whatever they showed before.
			if (Color == null)
				return;

			if (colorUISprite != null)
			{
				// The first three RGBValue entries become red, green and blue, and Alpha becomes
				// the alpha.
				colorUISprite.color = new Color(_color.RGBValue[0], _color.RGBValue[1], _color.RGBValue[2], _color.Alpha);
			}
			UpdateMaterial();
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

			// Categories are matched by exact, case-sensitive string equality; a category that
			// matches none of them ends in the final branch and hides the badge.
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
				// Inside the speckle category, codes 133 and 75 get their own sprites and every
				// other code gets the generic speckle sprite.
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
			// Only reached after a branch has assigned a sprite.
			materialGameObject.SetActive(true);
		}
	}
}
