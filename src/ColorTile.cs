/*
 * Draws one palette tile for an LDraw color code. Setting LDrawColorCode repaints the tile color,
 * the material badge and the tooltip text. Any item picked from the tile's popup menu raises
 * onClickDelete. Hover reports the tile's code through onHover. The NGUI tooltip shows the label
 * text, plus PriceStr when it is set. UpdateCustomColorIcon shows an icon for custom colors and
 * for colors whose BrickLink mapping does not lead back to the same LDraw code.
 */
using UnityEngine;
using DataTypes=Studio.DataModel.Preferences.DataTypes;
using DataModel=Studio.DataModel;
using StudioConstants=Studio.Connectivity.Constants;
using ServicesBackend=Studio.Application.Services.Backend;
using Studio.Application.Services;
using Script.Services;

public class ColorTile : MonoBehaviour
{
    public delegate void ColorTileDelegate(ColorTile colorTile);
    public delegate void BoolIntDelegate(bool isOver, int colorCode);


    /// <summary>
    /// Used for test automation.
    /// </summary>
    [SerializeField]
    private ToolTipText _tooltip;

    private int colorCode = 0;   // LDraw color code
    public GameObject m_GO_CustomColor;
    public UILabel m_Label_Text;
    public UILabel m_Label_SubText;
    private GameObject material_GO;

    public ColorTileDelegate onClickDelete;
    public BoolIntDelegate onHover;

    /// <summary>
    /// Stays null until UpdatePriceInfoString runs. While it is null, the tooltip shows only the
    /// label.
    /// </summary>
    public string PriceStr;

    public int LDrawColorCode
    {
        set { colorCode = value; updateTile(); }
        get { return colorCode; }
    }

    /// <summary>
    /// Maps a color category to a badge sprite name. It returns null for categories with no badge,
    /// and two specific speckle codes get their own variants.
    /// </summary>
    public static string MaterialSpriteName(DataModel.Info.StudioColor studioColor)
    {
        if (studioColor.CategoryName.Equals("Transparent Colors"))
        {
            return "Material_Trans";
        }
        else if (studioColor.CategoryName.Equals("Glitter Colors"))
        {
            return "Material_Glitter";
        }
        else if (studioColor.CategoryName.Equals("Chrome Colors"))
        {
            return "Material_Chrome";
        }
        else if (studioColor.CategoryName.Equals("Metallic Colors"))
        {
            return "Material_Metallic";
        }
        else if (studioColor.CategoryName.Equals("Pearl Colors"))
        {
            return "Material_Pearl";
        }
        else if (studioColor.CategoryName.Equals("Rubber Colors"))
        {
            return "Material_Rubber";
        }
        else if (studioColor.CategoryName.Equals("Speckle Colors"))
        {
            if (studioColor.LDrawColorCode == 133)
            {
                return "Material_Speckle_Gold";
            }
            else if (studioColor.LDrawColorCode == 75)
            {
                return "Material_Speckle_Copper";
            }
            return "Material_Speckle";
        }
        return null;
    }

    #region MonoBehaviour Methods

    public ColorTile(int colorCode)
    {
        this.colorCode = colorCode;
    }

    /// <summary>
    /// Update tile UI
    /// </summary>
    private void updateTile()
    {
        // Children are looked up on demand, because the setter can run right after Instantiate and
        // before Start.
        if (material_GO == null)
        {
            getChildComponents();
        }
        DataModel.Info.StudioColor sc = IColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode);
        // The tile color is set before the null check, so an unknown code still repaints the tile.
        uiSpriteTile.color = IColorLibrary.Instance.GetColorForLDrawCode(colorCode);

        // For unknown codes, the badge and the tooltip keep their previous state.
        if (sc == null)
        {
            return;
        }

        if (material_GO != null)
        {
            string materialSpriteName = MaterialSpriteName(sc);
            if (materialSpriteName == null)
            {
                material_GO.SetActive(false);
            }
            else
            {
                material_GO.SetActive(true);
                material_GO.GetComponent<UISprite>().spriteName = materialSpriteName;
            }
                
        }
        
        if (_tooltip != null)
        {
            _tooltip.Message = sc.ColorName;
        }
    }
    public void SetColorLabelText(string colorStr)
    {
        if (m_Label_Text != null)
        {
            m_Label_Text.text = colorStr;
        }

    }

    private void OnSelectMenuItem(SBMenuItem item)
    {
        // Every menu item picked from the tile's popup raises onClickDelete.
        if (onClickDelete != null)
        {
            onClickDelete.Invoke(this);
        }
    }

    /// <summary>
    /// Get child components
    /// </summary>
    private UISprite uiSpriteTile;
    private void getChildComponents()
    {
        Transform tileT = transform.Find("Tile");
        if (tileT != null)
        {
            uiSpriteTile = tileT.Find("Color").GetComponent<UISprite>();
            Transform materialT = tileT.Find("Material");
            if (materialT != null)
            {
                material_GO = materialT.gameObject;
            }
        }
    }

    private void Start()
    { 
        // The Tile child must exist. Only the popup component on it is optional.
        SBPopupListRoot popupList = transform.Find("Tile").GetComponent<SBPopupListRoot>();
        if (popupList != null)
            popupList.onSelectMenuItem += OnSelectMenuItem;
    }

    private void OnHover(bool isOver)
    {
        if (onHover != null)
        {
            onHover.Invoke(isOver, colorCode);
        }
    }

    public void UpdatePriceInfoString(double price, DataModel.Info.CurrencyInfo currencyInfo)
    {
        // A negative price means there is no sales data.
        if (price < 0)
        {
            PriceStr = $"Price: Not enough sales data";
        }
        else
        {
            // The price is converted with ExRate and shown with up to three decimals. For example,
            // 2.5 at rate 1.1 gives "Price: 2.75" followed by the currency code.
            PriceStr = $"Price: {price * currencyInfo.ExRate:0.###} {currencyInfo.Code}";
            
        }
    }

    private void OnTooltip(bool isShow)
    {
        if (isShow)
        {
            if (PriceStr != null)
            {
                // Needs m_Label_Text to be assigned.
                Services.TooltipService.Instance.ShowTooltip(m_Label_Text.text + ", " + PriceStr);
            }
            else
            {
                Services.TooltipService.Instance.ShowTooltip(m_Label_Text.text);
            }
   
            
        }
    }

    #endregion

    #region Color Icon
    public void UpdateCustomColorIcon(DataModel.Info.StudioColor color)
    {
        bool showIcon = false;
        string message = null;

        if (color.IsCustomColor) {
            showIcon = true;
            message = "Custom Color";
        } else {
            var colorLibrary = IColorLibrary.Instance;
            // When the BrickLink id is 0 or maps back to a different LDraw code, the tile is
            // flagged. For example, a tile with code 4 whose BLColorID maps to 4 shows no icon,
            // but one that maps to 6 does.
            if (color.BLColorID == 0 || colorLibrary.GetLDrawColorCodeFromBLId(color.BLColorID) != color.LDrawColorCode) {
                showIcon = true;
                message = "LDraw-Specific Color";
            }
        }
        
        m_GO_CustomColor.SetActive(showIcon);
        // The tooltip message is written only when the icon is shown.
        if(showIcon){
            m_GO_CustomColor.GetComponent<ToolTipText>().Message = message;
        }
    }

    #endregion
}
