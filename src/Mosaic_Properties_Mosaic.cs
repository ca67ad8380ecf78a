/*
 * Keeps a mosaic settings panel and a shared MosaicConfig in step in both directions.
 * UpdateContents pushes the config into the size inputs, brick type tabs, color adjustment sliders
 * and text fields, palette dropdown, base options and preset tabs, then renders small preview
 * thumbnails through a reused MosaicCreator. The handlers wired in Start work the other way: each
 * reads a control, writes the matching config field, mirrors it into the paired slider or text
 * field, and calls NotifyChanged, most of them passing a WriteToString snapshot taken before the
 * edit. All of them work on m_LastConfig, and most return early until UpdateContents has received
 * a config at least once. Awake publishes the instance through the static Current.
 */
using System.Collections.Generic;
using UnityEngine;

public class Mosaic_Properties_Mosaic : MonoBehaviour 
{
    /// <summary>
    /// Set in Awake to the most recently awakened instance, giving other code a static handle to
    /// this panel.
    /// </summary>
    public static Mosaic_Properties_Mosaic Current;

    public UIInput              m_Input_Width;
    public UIInput              m_Input_Height;

    public SBTabControl         m_TabControl_BrickType;

    public SBPopupListRoot      m_PopUpListRoot_ColorPalette;
	public DropDownList         m_DropDownList_ColorPalette;
	public UILabel              m_Label_ColorPalette;

    //Adjustment 
    public UISlider             m_Slider_H;
    public UISlider             m_Slider_S;
    public UISlider             m_Slider_V;
    public UISlider             m_Slider_Contrast;
    public UISlider             m_Slider_RemoveColor;
    public UISlider             m_Slider_ColorSmoothing;
    public UISlider             m_Slider_CheapestColor;

    public UIInput              m_Input_H;
    public UIInput              m_Input_S;
    public UIInput              m_Input_V;
    public UIInput              m_Input_Contrast;
    public UIInput              m_Input_RemoveColor;
    public UIInput              m_Input_ColorSmoothing;
    public UIInput              m_Input_CheapestColor;

    public SBTabControl         m_TabControl_BrickOptimization;
    public SBTabControl         m_TabControl_GenerateABase;
    public SBTabControl         m_TabControl_UseBasePlateIfPossible;
    public GameObject           m_GaleObject_DisableUseBasePlateIfPossible;
    
    public SBTabControl         m_TabControl_ColorAdjustmentPresets;

    public UITexture            m_Texture_Original;
    public UITexture            m_Texture_Portrait;
    public UITexture            m_Texture_Cartoon;
    public UITexture            m_Texture_Custom;

    /// <summary>
    /// Preview renderer created on the first UpdateContents call and reused afterwards; its config
    /// is swapped with updateMosaic before each preview is produced.
    /// </summary>
    MosaicCreator tempCreator;

    /// <summary>
    /// The config the panel displays and edits; UpdateContents keeps it when called without a
    /// config, and every Start handler writes to this same object.
    /// </summary>
    MosaicConfig m_LastConfig;
    /// <summary>
    /// Source texture of the last refresh, compared by reference to decide whether the preset
    /// previews are stale.
    /// </summary>
    Texture2D m_LastTexture;
    /// <summary>
    /// Starts true so the first refresh builds the Original, Portrait and Cartoon previews; cleared
    /// once they are rebuilt and set again when the config object, the source texture or the
    /// thumbnail size changes.
    /// </summary>
    bool IsNeedToUpdateColorAdjustmentPresetTextures = true;
    /// <summary>
    /// Refreshes every control from the config and regenerates the previews. Passing null reuses
    /// the last config, so a caller can refresh for a new texture alone; if no config was ever
    /// given it returns before touching any control. The texture must be non-null with nonzero
    /// width, since its size is divided by.
    /// </summary>
    public void UpdateContents( Texture2D texture, MosaicConfig config = null )
    {
        if ( config != null )
        {
            // Only a different config object, not edits to the same one, marks the preset previews
            // stale; edits show up through the Custom preview, which is rebuilt on every call.
            if (config != m_LastConfig)
            {
                IsNeedToUpdateColorAdjustmentPresetTextures = true;
            }

            m_LastConfig = config;
        }

        // Reached when called with null before any config has been stored.
        if (m_LastConfig == null)
            return;

        //always keep the aspect ratio
        m_LastConfig.Height = Mathf.RoundToInt(1f * texture.height / texture.width * m_LastConfig.Width);
        m_Input_Width.Set(m_LastConfig.Width.ToString(), false);
        m_Input_Height.Set(m_LastConfig.Height.ToString(), false);

        // Tab indices 0 to 4 must match the mapping in the brick type handler in Start; a value
        // outside these five cases leaves the tab as it was.
        switch (m_LastConfig.BrickType)
        {
            case MosaicConfig.BrickTypeT.Plate                  : m_TabControl_BrickType.SetActiveTab(0, false); break;
            case MosaicConfig.BrickTypeT.Tile                   : m_TabControl_BrickType.SetActiveTab(1, false); break;
            case MosaicConfig.BrickTypeT.Brick                  : m_TabControl_BrickType.SetActiveTab(2, false); break;
            case MosaicConfig.BrickTypeT.RoundPlate             : m_TabControl_BrickType.SetActiveTab(3, false); break;
            case MosaicConfig.BrickTypeT.RoundTile              : m_TabControl_BrickType.SetActiveTab(4, false); break;
        }

        //Color Adjustment
        m_Slider_H                  .Set( m_LastConfig.H / 2, false );
		m_Slider_S                  .Set( m_LastConfig.S / 2, false );
		m_Slider_V                  .Set( m_LastConfig.V / 2, false );
		m_Slider_Contrast           .Set( m_LastConfig.Contrast / 2, false );
		m_Slider_ColorSmoothing     .Set( m_LastConfig.ColorSmoothing_Threshold, false );
		// The RemoveColor slider shows ColorSmoothing_Range times 5, so a range of 0.1 sets the
		// slider to 0.5.
		m_Slider_RemoveColor	    .Set( m_LastConfig.ColorSmoothing_Range * 5, false );
        m_Slider_CheapestColor      .Set( m_LastConfig.CheapestColor, false );

        // H is shown as degrees offset from 1: H = 1 shows 0, H = 2 shows 180 and H = 0 shows
        // -180.
        m_Input_H                   .Set( string.Format("{0}", Mathf.RoundToInt(m_LastConfig.H * 180 - 180)), false );
        // S, V and Contrast are shown as percent change from 1, rounded to one decimal: S = 1.25
        // gives RoundToInt(1250 - 1000) = 250, then 25 and "25%".
        m_Input_S                   .Set( string.Format("{0:0.#}%", Mathf.RoundToInt(m_LastConfig.S * 1000f-1000) / 10f ), false );
        m_Input_V                   .Set( string.Format("{0:0.#}%", Mathf.RoundToInt(m_LastConfig.V * 1000f-1000) / 10f ), false );
        m_Input_Contrast            .Set( string.Format("{0:0.#}%", Mathf.RoundToInt(m_LastConfig.Contrast * 1000f-1000) / 10f ), false );
        // The threshold is shown scaled by 500, so 0.1 displays as "50".
        m_Input_ColorSmoothing      .Set( string.Format("{0:0}", m_LastConfig.ColorSmoothing_Threshold * 500f), false );
        // A range of 0.1 gives RoundToInt(0.1 * 5 * 1000) = 500, then 50 and "50%", matching the
        // slider's 0.5.
        m_Input_RemoveColor         .Set( string.Format("{0:0.#}%", Mathf.RoundToInt(m_LastConfig.ColorSmoothing_Range * 5*1000f) / 10f ) , false);
        // CheapestColor from 0 to 1 is shown as 20% to 100%: 0.5 gives (200 + 400) / 10 = "60%".
        m_Input_CheapestColor       .Set( string.Format("{0:0.#}%", Mathf.RoundToInt(200f + m_LastConfig.CheapestColor * 800f) / 10f), false );

        //Brick Optimization
        m_TabControl_BrickOptimization.SetActiveTab( m_LastConfig.OptimizeParts ? 0 : 1 , true);

        // A custom palette whose name is empty or is no longer found in PaletteDataBase is
        // replaced by All_BL_Color before the label is built, and the change is written into the
        // config itself.
        if (m_LastConfig.ColorPalette == MosaicConfig.ColorPaletteT.Custom)
        {
            if(string.IsNullOrEmpty(m_LastConfig.CustomColorPaletteName) || PaletteDataBase.Instance.GetPalette(m_LastConfig.CustomColorPaletteName, true) == null)
            {
                //if the user has deleted the custom palette being used, use the default palette instead to avoid breaking.
                m_LastConfig.ColorPalette = MosaicConfig.ColorPaletteT.All_BL_Color;
            }
        }
        
        // Reads the DescriptionAttribute on the enum member named by the current palette to get a
        // display name; indexing [0] relies on the palette value having a named member.
        var aAttrs = typeof(MosaicConfig.ColorPaletteT).GetMember(m_LastConfig.ColorPalette.ToString())[0].GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
        string sColorPaletteDescription;

        if (aAttrs.Length > 0)
        {
            sColorPaletteDescription = ((System.ComponentModel.DescriptionAttribute)aAttrs[0]).Description;
        }
        else
        {
            // Used when the member carries no description: the enum name itself is shown.
            sColorPaletteDescription = m_LastConfig.ColorPalette.ToString();
        }

        // For a custom palette the dropdown shows the palette's own name instead of the enum
        // description.
        if (m_LastConfig.ColorPalette == MosaicConfig.ColorPaletteT.Custom)
        {
            m_DropDownList_ColorPalette.targetLabel.text = m_LastConfig.CustomColorPaletteName;
        }
        else
        {
            m_DropDownList_ColorPalette.targetLabel.text = sColorPaletteDescription;
        }

        //Generate A Base
        m_TabControl_GenerateABase.SetActiveTab( m_LastConfig.GenerateABase ? 0 : 1 , true);

        // When no base is generated, the m_GaleObject_DisableUseBasePlateIfPossible object is
        // shown.
        if (m_LastConfig.GenerateABase == false)
        {
            m_GaleObject_DisableUseBasePlateIfPossible.SetActive(true);
        }
        else
        {
            m_GaleObject_DisableUseBasePlateIfPossible.SetActive(false);
            // The UseBaseplate tab is synced only while a base is generated; otherwise the stored
            // value is left as it is.
            m_TabControl_UseBasePlateIfPossible.SetActiveTab(m_LastConfig.UseBaseplate ? 0 : 1 , true);

        }

        //ColorAdjustmentPresets
        if ( m_LastConfig.Compare( MosaicConfig.Original ) )
        {
            m_TabControl_ColorAdjustmentPresets.SetActiveTab(0, false);
        }
        else if ( m_LastConfig.Compare( MosaicConfig.Portrait ) )
        {
            m_TabControl_ColorAdjustmentPresets.SetActiveTab(1, false);
        }
        else if ( m_LastConfig.Compare( MosaicConfig.Grayscale ) )
        {
            m_TabControl_ColorAdjustmentPresets.SetActiveTab(2, false);
        }
        else
        {
            m_TabControl_ColorAdjustmentPresets.SetActiveTab(3, false);
        }

        // The creator starts with the Original preset and the same texture for both source
        // arguments; later calls reset it to Original with the new texture before any preview is
        // rendered.
        if (tempCreator == null)
        {
            tempCreator = new MosaicCreator(texture, texture, MosaicConfig.Original);
        }
        else
        {
             tempCreator.updateMosaic(MosaicConfig.Original, texture, texture);
        }

        // The thumbnail keeps the texture's aspect with its longer side at 64. For 200x100: h = 64
        // * 100 / 200 = 32 by integer division, so the size is 64x32. A square texture takes the
        // else branch and stays 64x64.
        int w = 64;
        int h = 64;
        if (texture.width > texture.height)
        {
            h = Mathf.FloorToInt(64 * texture.height / texture.width);
        }
        else
        {
            w = Mathf.FloorToInt(64 * texture.width / texture.height);
        }

        // A thumbnail size change or a different source texture also forces the preset previews to be rebuilt.
        if (m_Texture_Original.width != w || m_Texture_Original.height != h || texture != m_LastTexture)
        {
            IsNeedToUpdateColorAdjustmentPresetTextures = true;
            m_LastTexture = texture;
        }

        // The Original thumbnail is built first because the Portrait, Cartoon and Custom previews
        // are all processed from it rather than from the full texture.
        if( IsNeedToUpdateColorAdjustmentPresetTextures )
        {
            IsNeedToUpdateColorAdjustmentPresetTextures = false;

            // Each old generated texture is destroyed before its replacement is assigned, so
            // repeated refreshes do not leave earlier textures alive.
            if( m_Texture_Original.mainTexture != null ) { DestroyImmediate(m_Texture_Original.mainTexture, true); }
            m_Texture_Original.mainTexture = MosaicCreator.createScaledImage2(texture, w, h);
            m_Texture_Original.width = w;
            m_Texture_Original.height = h;

            if( m_Texture_Portrait.mainTexture != null ) { DestroyImmediate( m_Texture_Portrait.mainTexture, true); }
            // updateMosaic switches the shared creator to each preset in turn, so each
            // ApplyImageProcess call must follow its own updateMosaic.
            tempCreator.updateMosaic(MosaicConfig.Portrait);
            m_Texture_Portrait.mainTexture = tempCreator.ApplyImageProcess((Texture2D)m_Texture_Original.mainTexture);
            m_Texture_Portrait.width = w;
            m_Texture_Portrait.height = h;

            if( m_Texture_Cartoon.mainTexture != null ) { DestroyImmediate(m_Texture_Cartoon.mainTexture, true); }
            // The Cartoon slot shows the Grayscale preset, matching tab index 2 above.
            tempCreator.updateMosaic(MosaicConfig.Grayscale);
            m_Texture_Cartoon.mainTexture = tempCreator.ApplyImageProcess( (Texture2D)m_Texture_Original.mainTexture );
            m_Texture_Cartoon.width = w;
            m_Texture_Cartoon.height = h;
        }

        // Rebuilt on every call, even when the presets are not, since it reflects the live config;
        // it relies on m_Texture_Original.mainTexture from this or an earlier pass.
        if( m_Texture_Custom.mainTexture != null ) { DestroyImmediate(m_Texture_Custom.mainTexture, true); }
        // Leaves tempCreator holding m_LastConfig after the call returns.
        tempCreator.updateMosaic(m_LastConfig);
        m_Texture_Custom.mainTexture =  tempCreator.ApplyImageProcess((Texture2D)m_Texture_Original.mainTexture) ;
        m_Texture_Custom.width = w;
        m_Texture_Custom.height = h;
    }
        
    /// <summary>
    /// Hooked to every button of the brick optimization tabs, so any click inverts OptimizeParts
    /// whichever tab was pressed.
    /// </summary>
    void OnChangeBrickOptimization()
    {
        if (m_LastConfig == null)
            return;

        // Snapshot of the config before the change, handed to NotifyChanged along with the edit;
        // most handlers below follow the same pattern.
        string originalData = m_LastConfig.WriteToString();

        m_LastConfig.OptimizeParts = m_LastConfig.OptimizeParts == false; // flip current state

        m_LastConfig.NotifyChanged( true , originalData);
    }

    /// <summary>
    /// Applies the preset for tab 0, 1 or 2; each case returns without notifying when the config
    /// already matches that preset. Index 3, the custom tab, has no case and changes nothing.
    /// </summary>
    void OnColorAdjustmentPresetChanged(int index)
    {
        string originalData = null;
        switch ( index )
        {
            case 0:
                {
                    if ( m_LastConfig.Compare( MosaicConfig.Original ) )
                        return;

                    originalData = m_LastConfig.WriteToString();
                    m_LastConfig.ApllyPreset( MosaicConfig.Original );
                    m_LastConfig.NotifyChanged(true, originalData);
                }
                break;

            case 1:
                {
                    if ( m_LastConfig.Compare( MosaicConfig.Portrait ) )
                        return;

                    originalData = m_LastConfig.WriteToString();
                    m_LastConfig.ApllyPreset( MosaicConfig.Portrait  );
                    m_LastConfig.NotifyChanged(true, originalData);
                }
                break;

            case 2:
                {
                    if ( m_LastConfig.Compare( MosaicConfig.Grayscale ) )
                        return;

                    originalData = m_LastConfig.WriteToString();
                    m_LastConfig.ApllyPreset( MosaicConfig.Grayscale );
                    m_LastConfig.NotifyChanged(true, originalData);
                }
                break;
        }
    }

    // Use this for initialization
    void Start ()
    {
        // Submitting an input only drops its focus; the typed value is read in the matching
        // onDeselected handler.
        EventDelegate.Add(m_Input_Width.onSubmit, delegate
        {
            m_Input_Width.RemoveFocus();
        });
        EventDelegate.Add(m_Input_Height.onSubmit, delegate
        {
            m_Input_Height.RemoveFocus();
        });

        // Commits a typed width. prevRatio is taken before Width changes so the height follows the
        // old aspect: with Width 40 and Height 20 the ratio is 2, and typing 50 gives Height 25.
        EventDelegate.Add(m_Input_Width.onDeselected, delegate ()
        {
            if (m_LastConfig == null)
                return;

            string originalData = m_LastConfig.WriteToString();
            float prevRatio = 1f * (m_LastConfig.Width) / (m_LastConfig.Height);

            // A non-numeric entry makes int.Parse throw and is ignored, leaving the old width; the
            // clamp and the aspect update still run and NotifyChanged is still called.
            try
            {
                m_LastConfig.Width = int.Parse( m_Input_Width.value );
            }
            catch
            {

            }

            // 1 is the lower bound, so typing 0 or a negative number yields Width 1.
            if(m_LastConfig.Width <= 1)
            {
                m_LastConfig.Width = 1;
            }

            //always keep the aspect ratio
            m_LastConfig.Height = Mathf.RoundToInt(m_LastConfig.Width/prevRatio);

            m_LastConfig.NotifyChanged( true , originalData);
        });
        
        // Mirror of the width handler: with ratio 2, typing Height 15 gives Width CeilToInt(30) =
        // 30. Width rounds up here while the width handler rounds the height to nearest.
        EventDelegate.Add(m_Input_Height.onDeselected, delegate ()
        {
            if (m_LastConfig == null)
                return;

            string originalData = m_LastConfig.WriteToString();
            // The ratio again uses the values from before the edit, and Height is raised to at
            // least 1 before Width is derived from it.
            float prevRatio = 1f * (m_LastConfig.Width) / (m_LastConfig.Height);
            try
            {
                m_LastConfig.Height = int.Parse(m_Input_Height.value);
            }
            catch
            {

            }

            if(m_LastConfig.Height <= 1)
            {
                m_LastConfig.Height = 1;
            }

            //always keep the aspect ratio
            m_LastConfig.Width = Mathf.CeilToInt(prevRatio * (m_LastConfig.Height ));

            m_LastConfig.NotifyChanged( true , originalData);
        });
        
        // Maps the tab index to a brick type and must stay in step with the switch in
        // UpdateContents. An index outside 0 to 4 leaves the type unchanged but still notifies.
        m_TabControl_BrickType.onActived += delegate ( int index)
        {
            if (m_LastConfig == null)
                return;

            string originalData = m_LastConfig.WriteToString();
            switch (index)
            {
                case 0: m_LastConfig.BrickType = MosaicConfig.BrickTypeT.Plate; break;
                case 1: m_LastConfig.BrickType = MosaicConfig.BrickTypeT.Tile; break;
                case 2: m_LastConfig.BrickType = MosaicConfig.BrickTypeT.Brick;break;
                case 3: m_LastConfig.BrickType = MosaicConfig.BrickTypeT.RoundPlate;break;
                case 4: m_LastConfig.BrickType = MosaicConfig.BrickTypeT.RoundTile;break;
            }

            m_LastConfig.NotifyChanged( true , originalData);
        };

        //Color Adjustments
        m_Slider_H.onDragFinished += delegate
		{
            if (m_LastConfig == null)
                return;

            string originalData = m_LastConfig.WriteToString();
            // A slider at 0.75 gives H = 1.5, shown as 1.5 * 180 - 180 = 90.
            m_LastConfig.H = m_Slider_H.value * 2;
            m_Input_H.Set(string.Format("{0}", Mathf.RoundToInt(m_LastConfig.H * 180 - 180)), false);

			m_LastConfig.NotifyChanged( true , originalData);
		};
        m_Slider_S.onDragFinished += delegate
        {
            if (m_LastConfig == null)
                return;

            string originalData = m_LastConfig.WriteToString();
            m_LastConfig.S = m_Slider_S.value * 2;
            m_Input_S.Set(string.Format("{0:0.#}%", Mathf.RoundToInt(m_LastConfig.S * 1000f-1000)/10f), false);

			m_LastConfig.NotifyChanged( true , originalData);
		};
        m_Slider_V.onDragFinished += delegate
		{
            if (m_LastConfig == null)
                return;

            string originalData = m_LastConfig.WriteToString();
            m_LastConfig.V = m_Slider_V.value * 2;
            m_Input_V.Set(string.Format("{0:0.#}%",Mathf.RoundToInt(m_LastConfig.V * 1000f-1000)/10f), false);

			m_LastConfig.NotifyChanged( true , originalData);
		};
		m_Slider_Contrast.onDragFinished += delegate
		{
            if (m_LastConfig == null)
                return;

            string originalData = m_LastConfig.WriteToString();
            m_LastConfig.Contrast = m_Slider_Contrast.value * 2;
            m_Input_Contrast.Set(string.Format("{0:0.#}%",Mathf.RoundToInt(m_LastConfig.Contrast * 1000f-1000)/10f), false);

			m_LastConfig.NotifyChanged( true , originalData);
		};
		// The threshold takes the slider value unchanged; the text shows it times 500, rounded to
		// a whole number.
		m_Slider_ColorSmoothing.onDragFinished += delegate
		{
            if (m_LastConfig == null)
                return;

            string originalData = m_LastConfig.WriteToString();
            m_LastConfig.ColorSmoothing_Threshold = m_Slider_ColorSmoothing.value;
            m_Input_ColorSmoothing.Set(string.Format("{0:0}",Mathf.RoundToInt(m_LastConfig.ColorSmoothing_Threshold * 500)), false);

			m_LastConfig.NotifyChanged( true , originalData);
		};

        m_Slider_RemoveColor.onDragFinished += delegate
        {
            if (m_LastConfig == null)
                return;

            string originalData = m_LastConfig.WriteToString();
            // The slider value is divided by 5 into the range, so a full slider gives 0.2; the
            // text shows the slider's value as a percent.
            m_LastConfig.ColorSmoothing_Range = m_Slider_RemoveColor.value / 5;
            m_Input_RemoveColor.Set(string.Format("{0:0.#}%", Mathf.RoundToInt(m_LastConfig.ColorSmoothing_Range * 5000f) / 10f ), false);
            m_LastConfig.NotifyChanged( true , originalData);
        };
        // CheapestColor takes the slider value directly; a slider at 0.5 shows "60%".
        m_Slider_CheapestColor.onDragFinished += delegate
		{
            if (m_LastConfig == null)
                return;

            string originalData = m_LastConfig.WriteToString();
            m_LastConfig.CheapestColor = m_Slider_CheapestColor.value;
            m_Input_CheapestColor.Set( string.Format("{0:0.#}%",Mathf.RoundToInt(200f + m_LastConfig.CheapestColor * 800)/10f), false );

			m_LastConfig.NotifyChanged( true , originalData);
		};

        // Live updates as the slider changes: the config and text field follow every change and
        // NotifyChanged is called with only the flag.
        EventDelegate.Add(m_Slider_H.onChange, delegate
        {
            if (m_LastConfig == null)
                return;

            m_LastConfig.H = m_Slider_H.value * 2;
            m_Input_H.Set(string.Format("{0}", Mathf.RoundToInt(m_LastConfig.H * 180 - 180)), false);

            m_LastConfig.NotifyChanged( true );
        });
        EventDelegate.Add(m_Slider_S.onChange, delegate
        {
            if (m_LastConfig == null)
                return;

            m_LastConfig.S = m_Slider_S.value * 2;
            m_Input_S.Set(string.Format("{0:0.#}%",Mathf.RoundToInt(m_LastConfig.S * 1000f-1000)/10f), false);

            m_LastConfig.NotifyChanged( true );
        });
        EventDelegate.Add(m_Slider_V.onChange, delegate
        {
            if (m_LastConfig == null)
                return;

            m_LastConfig.V = m_Slider_V.value * 2;
            m_Input_V.Set(string.Format("{0:0.#}%", Mathf.RoundToInt(m_LastConfig.V * 1000f-1000)/10f), false);

            m_LastConfig.NotifyChanged( true );
        });
        EventDelegate.Add(m_Slider_Contrast.onChange, delegate
        {
            if (m_LastConfig == null)
                return;

            m_LastConfig.Contrast = m_Slider_Contrast.value * 2;
            m_Input_Contrast.Set(string.Format("{0:0.#}%",Mathf.RoundToInt(m_LastConfig.Contrast * 1000f-1000)/10f), false);

            m_LastConfig.NotifyChanged( true );
        });
        EventDelegate.Add(m_Slider_ColorSmoothing.onChange, delegate
        {
            if (m_LastConfig == null)
                return;

            m_LastConfig.ColorSmoothing_Threshold = m_Slider_ColorSmoothing.value;
            m_Input_ColorSmoothing.Set(string.Format("{0:0}", Mathf.RoundToInt(m_LastConfig.ColorSmoothing_Threshold * 500)), false);

            m_LastConfig.NotifyChanged( true );
        });

        EventDelegate.Add(m_Slider_RemoveColor.onChange, delegate
        {
            if (m_LastConfig == null)
                return;

            m_LastConfig.ColorSmoothing_Range = m_Slider_RemoveColor.value / 5;
            m_Input_RemoveColor.Set(string.Format("{0:0.#}%", Mathf.RoundToInt(m_LastConfig.ColorSmoothing_Range * 5000f) / 10f ), false);
            m_LastConfig.NotifyChanged( true );
        });
        EventDelegate.Add(m_Slider_CheapestColor.onChange, delegate
        {
            if (m_LastConfig == null)
                return;

            m_LastConfig.CheapestColor = m_Slider_CheapestColor.value;
            m_Input_CheapestColor.Set( string.Format("{0:0.#}%", Mathf.RoundToInt(200f + m_LastConfig.CheapestColor * 800) /10f), false);
            m_LastConfig.NotifyChanged( true );
        });

        EventDelegate.Add(m_Input_H.onSubmit, delegate
        {
            m_Input_H.RemoveFocus();
        });
        // Inverts the display formula: "90" gives (90 + 180) / 180 = 1.5. Results below 0 are
        // raised to 0, and the slider is then set to H / 2 so both controls agree.
        EventDelegate.Add(m_Input_H.onDeselected, delegate ()
        {
            if (m_LastConfig == null)
                return;

            string originalData = m_LastConfig.WriteToString();

            // A failed parse keeps the old H and still refreshes the slider and notifies.
            try
            {
                m_LastConfig.H = Mathf.Max( (float.Parse( m_Input_H.value )+180)/180f , 0);
            }
            catch
            {

            }

            m_Slider_H.Set( m_LastConfig.H / 2 , false );

            m_LastConfig.NotifyChanged( true , originalData);
        });

        EventDelegate.Add(m_Input_S.onSubmit, delegate
        {
            m_Input_S.RemoveFocus();
        });
        EventDelegate.Add(m_Input_S.onDeselected, delegate ()
        {
            if (m_LastConfig == null)
                return;

            string originalData = m_LastConfig.WriteToString();

            try
            {
                // The percent sign is stripped before parsing: "25%" gives (25 + 100) / 100 =
                // 1.25, and anything at or below -100% gives 0.
                m_LastConfig.S = Mathf.Max( (float.Parse( m_Input_S.value.Replace("%","") ) + 100)/100f , 0);
            }
            catch
            {

            }

            m_Slider_S.Set( m_LastConfig.S / 2 , false );

            m_LastConfig.NotifyChanged( true , originalData);
        });

        EventDelegate.Add(m_Input_V.onSubmit, delegate
        {
            m_Input_V.RemoveFocus();
        });
        EventDelegate.Add(m_Input_V.onDeselected, delegate ()
        {
            if (m_LastConfig == null)
                return;

            string originalData = m_LastConfig.WriteToString();

            try
            {
                m_LastConfig.V = Mathf.Max( (float.Parse( m_Input_V.value.Replace("%","") ) + 100)/100f , 0);
            }
            catch
            {

            }

            m_Slider_V.Set( m_LastConfig.V / 2 , false );

            m_LastConfig.NotifyChanged( true , originalData);
        });

        EventDelegate.Add(m_Input_Contrast.onSubmit, delegate
        {
            m_Input_Contrast.RemoveFocus();
        });
        EventDelegate.Add(m_Input_Contrast.onDeselected, delegate ()
        {
            if (m_LastConfig == null)
                return;

            string originalData = m_LastConfig.WriteToString();

            try
            {
                m_LastConfig.Contrast = Mathf.Max((float.Parse(m_Input_Contrast.value.Replace("%", "")) + 100) / 100f, 0);
            }
            catch
            {

            }

            m_Slider_Contrast.Set( m_LastConfig.Contrast / 2 , false );

            m_LastConfig.NotifyChanged( true , originalData);
        });

        EventDelegate.Add(m_Input_ColorSmoothing.onSubmit, delegate
        {
            m_Input_ColorSmoothing.RemoveFocus();
        });
        EventDelegate.Add(m_Input_ColorSmoothing.onDeselected, delegate ()
        {
            if (m_LastConfig == null)
                return;

            string originalData = m_LastConfig.WriteToString();

            try
            {
                // The typed value is divided by 500: "50" gives a threshold of 0.1.
                m_LastConfig.ColorSmoothing_Threshold = Mathf.Max( float.Parse(m_Input_ColorSmoothing.value) / 500 , 0);
            }
            catch
            {

            }

            m_Slider_ColorSmoothing.Set( m_LastConfig.ColorSmoothing_Threshold , false );

            m_LastConfig.NotifyChanged( true , originalData);
        });

        EventDelegate.Add(m_Input_RemoveColor.onSubmit, delegate
        {
            m_Input_RemoveColor.RemoveFocus();
        });
        EventDelegate.Add(m_Input_RemoveColor.onDeselected, delegate ()
        {
            if (m_LastConfig == null)
                return;

            string originalData = m_LastConfig.WriteToString();

            try
            {
                // "50%" gives 50 / 500 = 0.1, which the slider then shows as 0.5.
                m_LastConfig.ColorSmoothing_Range = Mathf.Max( float.Parse( m_Input_RemoveColor.value.Replace("%","") ) / 500 , 0);
            }
            catch
            {

            }

            m_Slider_RemoveColor.Set( m_LastConfig.ColorSmoothing_Range * 5 , false );

            m_LastConfig.NotifyChanged( true , originalData);
        });

        EventDelegate.Add(m_Input_CheapestColor.onSubmit, delegate
        {
            m_Input_CheapestColor.RemoveFocus();
        });
        EventDelegate.Add(m_Input_CheapestColor.onDeselected, delegate ()
        {
            if (m_LastConfig == null)
                return;

            string originalData = m_LastConfig.WriteToString();

            try
            {
                // Inverts the 20% to 100% display and clamps to 0 to 1: "60%" gives (60 - 20) / 80
                // = 0.5, "10%" gives 0 and "150%" gives 1.
                m_LastConfig.CheapestColor =  Mathf.Min( Mathf.Max(( float.Parse( m_Input_CheapestColor.value.Replace("%","") ) -20) / 80 , 0),1);
            }
            catch
            {

            }

            m_Slider_CheapestColor.Set( m_LastConfig.CheapestColor , false );

            m_LastConfig.NotifyChanged( true , originalData);
        });

        //Brick Optimization
        foreach ( GameObject button in m_TabControl_BrickOptimization.m_ContentList )
        {
            // Each button's onClick is bound to the same toggle, so the handler keeps no state per
            // button.
            EventDelegate.Add(button.GetComponent<SBButton>().onClick, new EventDelegate.Callback(OnChangeBrickOptimization));
        }

        //Color Palette
        m_PopUpListRoot_ColorPalette.onSelectMenuItemWithHistory += delegate ( List<SBMenuItem> itemHistory )
        {
            if (m_LastConfig == null)
                return;

            string originalData = m_LastConfig.WriteToString();

            switch (itemHistory[itemHistory.Count - 1].OriginalText)
            {
                // These strings must match the menu item texts exactly, since the switch compares
                // OriginalText.
                case "All PriviNex Colors":
                    {
                        m_LastConfig.ColorPalette = MosaicConfig.ColorPaletteT.All_BL_Color;
                    }
                    break;

                case "Available PriviNex Colors":
                    {
                        m_LastConfig.ColorPalette = MosaicConfig.ColorPaletteT.Available_BL_Color;
                    }
                    break;
                case "Custom Palette":
                    {
                        m_LastConfig.ColorPalette = MosaicConfig.ColorPaletteT.Custom;
                        // For a custom palette the first item in the history is read as the
                        // palette's name.
                        var customPaletteItem = itemHistory[0];
                        m_LastConfig.CustomColorPaletteName = customPaletteItem.OriginalText;
                    }
                    break;
            }

            m_LastConfig.NotifyChanged( true , originalData);
        };

        //Generate A Base
        foreach ( GameObject button in m_TabControl_GenerateABase.m_ContentList )
        {
            // Every button of this tab control inverts GenerateABase, then re-selects the tab and
            // toggles the blocking object to match. Like the baseplate handler, it passes false as
            // NotifyChanged's first argument where the other handlers pass true.
            EventDelegate.Add(button.GetComponent<SBButton>().onClick, delegate
            {
                if (m_LastConfig == null)
                    return;

                string originalData = m_LastConfig.WriteToString();

                m_LastConfig.GenerateABase = m_LastConfig.GenerateABase == false;
                m_TabControl_GenerateABase.SetActiveTab( m_LastConfig.GenerateABase ? 0 : 1 , true);

                if (m_LastConfig.GenerateABase == false)
                {
                    m_GaleObject_DisableUseBasePlateIfPossible.SetActive(true);
                }
                else
                {
                    m_GaleObject_DisableUseBasePlateIfPossible.SetActive(false);
                }

                m_LastConfig.NotifyChanged( false , originalData );
            });
        }
        
        //Use Base Plate If Possible
        foreach ( GameObject button in m_TabControl_UseBasePlateIfPossible.m_ContentList )
        {
            // Any click inverts UseBaseplate and re-selects the tab to match the new value.
            EventDelegate.Add(button.GetComponent<SBButton>().onClick, delegate
            {
                if (m_LastConfig == null)
                    return;

				string originalData = m_LastConfig.WriteToString();

                m_LastConfig.UseBaseplate = m_LastConfig.UseBaseplate == false;
                m_TabControl_UseBasePlateIfPossible.SetActiveTab( m_LastConfig.UseBaseplate ? 0 : 1 , true);

                m_LastConfig.NotifyChanged( false , originalData );
            });
        }

        /*---------------- Color Adjustment Presets ----------------------*/
        m_TabControl_ColorAdjustmentPresets.onActived += OnColorAdjustmentPresetChanged;
        /*--------------------------------------------------------------*/
        
    }


	/// <summary>
	/// Unity runs Awake before Start, so Current is set before any handler is wired; the latest
	/// instance to awaken replaces any earlier one.
	/// </summary>
	void Awake()
	{
		Current = this;
	}
}
