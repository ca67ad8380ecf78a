/*
 * Holds the data for one size-guide item: a list of LDraw parts deduplicated by name and color
 * code, the UIDs of every part it was built from, a content rectangle, a drawing depth, and a full
 * set of box and length-indicator style values. Each style property either mirrors the parent
 * Ins_InsData.StyleData or, once the item is detached from the global style, reads its own private
 * field. Detaching first copies the current global values into those fields. Setters raise
 * DataChanged, ComponentDepthChanged or StyleChanged only when a value actually changes. The item
 * round-trips through a SizeGuide XML element via the XML constructor and WriteToXml, and Clone
 * builds a copy whose depth is one higher.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Script.InstructionMaker.DataV2;
using Studio.Application.Utility;
using Studio.DataModel;
using UnityEngine;
using XmlParsingUtility = Studio.Application.Utility.XmlParsingUtility;

namespace InstructionMaker.DataV2
{
    public class SizeGuideItemData : ContentItemDataBase
    {
        /// <summary>
        /// Raised only when ContentRect is set to a different rectangle; the constructors write
        /// _contentRect directly and raise nothing.
        /// </summary>
        public event Action DataChanged;
        /// <summary>
        /// Raised by the Depth setter on a real change, and also whenever
        /// NotifyComponentDepthChanged is called.
        /// </summary>
        public event Action ComponentDepthChanged;
        /// <summary>
        /// Raised once per changed style field, so one switch away from the global style can fire
        /// it many times: once for each local field the revert overwrites, plus once for the flag
        /// itself.
        /// </summary>
        public event Action StyleChanged;

        /// <summary>
        /// Every style getter reads ParentInsData.StyleData while the item uses the global style,
        /// and PaddingUnit always does, so this must carry a StyleData before those members are
        /// read.
        /// </summary>
        public Ins_InsData ParentInsData { get; }

        /// <summary>
        /// Element name that WriteToXml creates for each item.
        /// </summary>
        public const string NodeName = "SizeGuide";
        
        /// <summary>
        /// Setting the same depth is a no-op; a new value updates _depth and then raises
        /// ComponentDepthChanged.
        /// </summary>
        public int Depth
        {
            get { return _depth; }
            set
            {
                if (_depth == value)
                    return;

                _depth = value;

                NotifyComponentDepthChanged();
            }
        }

        private Rect _contentRect;
        /// <summary>
        /// Equality-guarded like the other setters: assigning an identical Rect raises no
        /// DataChanged.
        /// </summary>
        public Rect ContentRect
        {
            get
            {
                return _contentRect;
            }
            set
            {
                if (_contentRect == value)
                    return;

                _contentRect = value;

                NotifyDataChanged();
            }
        }

        private void NotifyDataChanged()
        {
            DataChanged?.Invoke();
        }

        /// <summary>
        /// Public, so outside code can raise ComponentDepthChanged even when Depth has not changed.
        /// </summary>
        public void NotifyComponentDepthChanged()
        {
            ComponentDepthChanged?.Invoke();
        }

        private void NotifyStyleChanged()
        {
            StyleChanged?.Invoke();
        }

        /// <summary>
        /// Has no per-item override: reads and writes go straight to the parent's StyleData,
        /// affecting every item sharing that parent, and raise no event from this class.
        /// </summary>
        public Ins_StyleHelper.LengthUnitT PaddingUnit
        {
            get => ParentInsData.StyleData.PaddingUnit;
            set => ParentInsData.StyleData.PaddingUnit = value;
        }
        
        #region Style
        private bool _isPartSizeGuideUseGlobalStyle = true;
        /// <summary>
        /// Switching to true leaves the local fields untouched and makes every style getter return
        /// the global value again. Switching to false first copies the current global values into
        /// the local fields through RevertToGlobal(false), so the effective style is unchanged at
        /// the moment of detaching and only later edits diverge.
        /// </summary>
        public bool IsPartSizeGuideUseGlobalStyle
        {
            get => _isPartSizeGuideUseGlobalStyle;
            set
            {
                // Returning early on an unchanged value keeps a repeated false from re-running the
                // revert, which would overwrite local edits with the global values.
                if(_isPartSizeGuideUseGlobalStyle == value) return;
                
                _isPartSizeGuideUseGlobalStyle = value;
                // The flag is already false here, so the setters called inside RevertToGlobal do
                // not re-enter this branch.
                if (!_isPartSizeGuideUseGlobalStyle)
                    RevertToGlobal(false);

                NotifyStyleChanged();
            }
        }

        private bool _isPartSizeGuideUseBackground = true;
        /// <summary>
        /// Pattern shared by all style properties below: the getter picks the global or local value
        /// by the flag, and the setter detaches first. Example: the global background is off, the
        /// stale local field is true, and the item is on the global style. Setting this to true
        /// clears the flag, and the revert copies false into the local field. The comparison then
        /// sees false differs from true, stores true and raises StyleChanged.
        /// </summary>
        public bool IsPartSizeGuideUseBackground
        {
            get => _isPartSizeGuideUseGlobalStyle ? ParentInsData.StyleData.IsPartSizeGuideUseBgColor : _isPartSizeGuideUseBackground;
            set
            {
                // Detaching must happen before the equality check; otherwise the check would
                // compare against a stale local value rather than the freshly copied global one.
                IsPartSizeGuideUseGlobalStyle = false;
                if (_isPartSizeGuideUseBackground == value) return;

                _isPartSizeGuideUseBackground = value;
                NotifyStyleChanged();
            }
        }

        private bool _partSizeGuideUseBorder = true;
        public bool IsPartSizeGuideUseBorder
        {
            get => _isPartSizeGuideUseGlobalStyle ? ParentInsData.StyleData.IsPartSizeGuideUseBorder : _partSizeGuideUseBorder;
            set
            {
                IsPartSizeGuideUseGlobalStyle = false;
                if (_partSizeGuideUseBorder == value) return;

                _partSizeGuideUseBorder = value;
                NotifyStyleChanged();
            }
        }

        private Color _partSizeGuideBgColor;
        public Color PartSizeGuideBgColor
        {
            get => _isPartSizeGuideUseGlobalStyle
                ? ParentInsData.StyleData.PartSizeGuideBgColor
                : _partSizeGuideBgColor;
            set
            {
                IsPartSizeGuideUseGlobalStyle = false;
                if (_partSizeGuideBgColor == value) return;

                _partSizeGuideBgColor = value;
                NotifyStyleChanged();
            }
        }

        private int _partSizeGuideBorderThickness;
        public int PartSizeGuideBorderThickness
        {
            get => _isPartSizeGuideUseGlobalStyle
                ? ParentInsData.StyleData.PartSizeGuideBorderThickness
                : _partSizeGuideBorderThickness;
            set
            {
                IsPartSizeGuideUseGlobalStyle = false;
                if (_partSizeGuideBorderThickness == value) return;

                _partSizeGuideBorderThickness = value;
                NotifyStyleChanged();
            }
        }

        private Color _partSizeGuideBorderColor;
        public Color PartSizeGuideBorderColor
        {
            get =>  _isPartSizeGuideUseGlobalStyle
                ? ParentInsData.StyleData.PartSizeGuideBorderColor
                : _partSizeGuideBorderColor;
            set
            {
                IsPartSizeGuideUseGlobalStyle = false;
                if (_partSizeGuideBorderColor == value) return;

                _partSizeGuideBorderColor = value;
                NotifyStyleChanged();
            }
        }

        private int _partSizeGuideBorderRadius;
        public int PartSizeGuideBorderRadius
        {
            get => _isPartSizeGuideUseGlobalStyle
                ? ParentInsData.StyleData.PartSizeGuideBorderRadius
                : _partSizeGuideBorderRadius;
            set
            {
                IsPartSizeGuideUseGlobalStyle = false;
                if (_partSizeGuideBorderRadius == value) return;

                _partSizeGuideBorderRadius = value;
                NotifyStyleChanged();
            }
        }

        private int _partSizeGuideFontSize;
        public int PartSizeGuideFontSize
        {
            get => _isPartSizeGuideUseGlobalStyle
                ? ParentInsData.StyleData.PartSizeGuideFontSize
                : _partSizeGuideFontSize;
            set
            {
                IsPartSizeGuideUseGlobalStyle = false;
                if (_partSizeGuideFontSize == value) return;

                _partSizeGuideFontSize = value;
                // Font size, family and style setters, for both the label and the length text,
                // clear LabelSizeCached before notifying; the font color setters leave it alone.
                OnChangeFontSize();
                NotifyStyleChanged();
            }
        }

        private Color _partSizeGuideFontColor;
        public Color PartSizeGuideFontColor
        {
            get => _isPartSizeGuideUseGlobalStyle
                ? ParentInsData.StyleData.PartSizeGuideFontColor
                : _partSizeGuideFontColor;
            set
            {
                IsPartSizeGuideUseGlobalStyle = false;
                if (_partSizeGuideFontColor == value) return;

                _partSizeGuideFontColor = value;
                NotifyStyleChanged();
            }
        }

        private string _partSizeGuideFontFamily;
        public string PartSizeGuideFontFamily
        {
            get => _isPartSizeGuideUseGlobalStyle
                ? ParentInsData.StyleData.PartSizeGuideFontFamily
                : _partSizeGuideFontFamily;
            set
            {
                IsPartSizeGuideUseGlobalStyle = false;
                if (_partSizeGuideFontFamily == value) return;

                _partSizeGuideFontFamily = value;
                OnChangeFontSize();
                NotifyStyleChanged();
            }
        }

        private FontStyle _partSizeGuideFontStyle;
        public FontStyle PartSizeGuideFontStyle
        {
            get => _isPartSizeGuideUseGlobalStyle
                ? ParentInsData.StyleData.PartSizeGuideFontStyle
                : _partSizeGuideFontStyle;
            set
            {
                IsPartSizeGuideUseGlobalStyle = false;
                if (_partSizeGuideFontStyle == value) return;

                _partSizeGuideFontStyle = value;
                OnChangeFontSize();
                NotifyStyleChanged();
            }
        }

        private Vector4 _partSizeGuidePaddingInMM;
        /// <summary>
        /// Components are x left, y right, z bottom, w top, the same LRBT order used in the XML.
        /// </summary>
        public Vector4 PartSizeGuidePaddingInMm
        {
            get => _isPartSizeGuideUseGlobalStyle
                ? ParentInsData.StyleData.PartSizeGuidePaddingInMili
                : _partSizeGuidePaddingInMM;
            set
            {
                IsPartSizeGuideUseGlobalStyle = false;
                if (_partSizeGuidePaddingInMM == value) return;
                
                _partSizeGuidePaddingInMM = value;
                NotifyStyleChanged();
            }
        }

        private Vector2 _partSizeGuideAssemblyMarginInMM;
        public Vector2 PartSizeGuideAssemblyMarginInMm
        {
            get => _isPartSizeGuideUseGlobalStyle
                ? ParentInsData.StyleData.PartSizeGuideAssemblyMarginInMili
                : _partSizeGuideAssemblyMarginInMM;
            set
            {
                IsPartSizeGuideUseGlobalStyle = false;
                if (_partSizeGuideAssemblyMarginInMM == value) return;

                _partSizeGuideAssemblyMarginInMM = value;
                NotifyStyleChanged();
            }
        }

        private bool _isPartSizeGuideUseLengthIndicator;
        public bool IsPartSizeGuideUseLengthIndicator
        {
            // Reads the flag through the property rather than the field; both yield the same
            // value.
            get => IsPartSizeGuideUseGlobalStyle
                ? ParentInsData.StyleData.IsPartSizeGuideUseLengthIndicator
                : _isPartSizeGuideUseLengthIndicator;
            set
            {
                IsPartSizeGuideUseGlobalStyle = false;
                if(_isPartSizeGuideUseLengthIndicator == value) return;

                _isPartSizeGuideUseLengthIndicator = value;
                NotifyStyleChanged();
            }
        }

        private bool _isPartSizeGuideUseLengthBackground = true;
        public bool IsPartSizeGuideUseLengthBackground
        {
            get => IsPartSizeGuideUseGlobalStyle
                ? ParentInsData.StyleData.IsPartSizeGuideUseLengthBgColor
                : _isPartSizeGuideUseLengthBackground;
            set
            {
                IsPartSizeGuideUseGlobalStyle = false;
                if(_isPartSizeGuideUseLengthBackground == value) return;

                _isPartSizeGuideUseLengthBackground = value;
                NotifyStyleChanged();
            }
        }

        private bool _partSizeGuideUseLengthBorder = true;
        public bool IsPartSizeGuideUseLengthBorder
        {
            get => IsPartSizeGuideUseGlobalStyle
                ? ParentInsData.StyleData.IsPartSizeGuideUseLengthBorder
                : _partSizeGuideUseLengthBorder;
            set
            {
                IsPartSizeGuideUseGlobalStyle = false;
                if(_partSizeGuideUseLengthBorder == value) return;

                _partSizeGuideUseLengthBorder = value;
                NotifyStyleChanged();
            }
        }

        private Color _partSizeGuideLengthBgColor;
        public Color PartSizeGuideLengthBgColor
        {
            get => _isPartSizeGuideUseGlobalStyle
                ? ParentInsData.StyleData.PartSizeGuideLengthBgColor
                : _partSizeGuideLengthBgColor;
            set
            {
                IsPartSizeGuideUseGlobalStyle = false;
                if (_partSizeGuideLengthBgColor == value) return;

                _partSizeGuideLengthBgColor = value;
                NotifyStyleChanged();
            }
        }

        private int _partSizeGuideLengthBorderThickness;
        public int PartSizeGuideLengthBorderThickness
        {
            get => _isPartSizeGuideUseGlobalStyle
                ? ParentInsData.StyleData.PartSizeGuideLengthBorderThickness
                : _partSizeGuideLengthBorderThickness;
            set
            {
                IsPartSizeGuideUseGlobalStyle = false;
                if (_partSizeGuideLengthBorderThickness == value) return;

                _partSizeGuideLengthBorderThickness = value;
                NotifyStyleChanged();
            }
        }

        private Color _partSizeGuideLengthBorderColor;
        public Color PartSizeGuideLengthBorderColor
        {
            get =>  _isPartSizeGuideUseGlobalStyle
                ? ParentInsData.StyleData.PartSizeGuideLengthBorderColor
                : _partSizeGuideLengthBorderColor;
            set
            {
                IsPartSizeGuideUseGlobalStyle = false;
                if (_partSizeGuideLengthBorderColor == value) return;

                _partSizeGuideLengthBorderColor = value;
                NotifyStyleChanged();
            }
        }

        private int _partSizeGuideLengthFontSize;
        public int PartSizeGuideLengthFontSize
        {
            get => _isPartSizeGuideUseGlobalStyle
                ? ParentInsData.StyleData.PartSizeGuideLengthFontSize
                : _partSizeGuideLengthFontSize;
            set
            {
                IsPartSizeGuideUseGlobalStyle = false;
                if (_partSizeGuideLengthFontSize == value) return;

                _partSizeGuideLengthFontSize = value;
                OnChangeFontSize();
                NotifyStyleChanged();
            }
        }

        private Color _partSizeGuideLengthFontColor;
        public Color PartSizeGuideLengthFontColor
        {
            get => _isPartSizeGuideUseGlobalStyle
                ? ParentInsData.StyleData.PartSizeGuideLengthFontColor
                : _partSizeGuideLengthFontColor;
            set
            {
                IsPartSizeGuideUseGlobalStyle = false;
                if (_partSizeGuideLengthFontColor == value) return;

                _partSizeGuideLengthFontColor = value;
                NotifyStyleChanged();
            }
        }

        private string _partSizeGuideLengthFontFamily;
        public string PartSizeGuideLengthFontFamily
        {
            get => _isPartSizeGuideUseGlobalStyle
                ? ParentInsData.StyleData.PartSizeGuideLengthFontFamily
                : _partSizeGuideLengthFontFamily;
            set
            {
                IsPartSizeGuideUseGlobalStyle = false;
                if (_partSizeGuideLengthFontFamily == value) return;

                _partSizeGuideLengthFontFamily = value;
                OnChangeFontSize();
                NotifyStyleChanged();
            }
        }

        private FontStyle _partSizeGuideLengthFontStyle;
        public FontStyle PartSizeGuideLengthFontStyle
        {
            get => _isPartSizeGuideUseGlobalStyle
                ? ParentInsData.StyleData.PartSizeGuideLengthFontStyle
                : _partSizeGuideLengthFontStyle;
            set
            {
                IsPartSizeGuideUseGlobalStyle = false;
                if (_partSizeGuideLengthFontStyle == value) return;

                _partSizeGuideLengthFontStyle = value;
                OnChangeFontSize();
                NotifyStyleChanged();
            }
        }

        /// <summary>
        /// Resets the cached label size to Vector2.zero; it runs before StyleChanged is raised, so
        /// handlers already see the cleared cache.
        /// </summary>
        private void OnChangeFontSize()
        {
            LabelSizeCached = Vector2.zero;
        }

        #endregion Style

        /// <summary>
        /// Unique (name, color) pairs. For modified flexible or assembly bricks the name is the
        /// model's original file name, so several such instances of one file and color collapse
        /// into a single entry.
        /// </summary>
        public List<LDrawPart> Parts { get; } = new List<LDrawPart>();
        /// <summary>
        /// One entry per source part, duplicates included, so it can be longer than Parts.
        /// </summary>
        public List<string> PartUIDs { get; } = new List<string>();

        /// <summary>
        /// Zero after construction and after any font size, family or style change; nothing in this
        /// class stores a measured size here.
        /// </summary>
        public Vector2 LabelSizeCached { get; set; } = Vector2.zero;

        /// <summary>
        /// Default depth, also used as the fallback when the XML has no depth attribute.
        /// </summary>
        private int _depth = -50;

        public SizeGuideItemData(Ins_InsData parentInsData)
        {
            ParentInsData = parentInsData;
        } 
        
        /// <summary>
        /// Example: parts A with color 4, A with color 4, and B with color 1 give three PartUIDs
        /// but two Parts, the first A and then B. The order of Parts follows the first occurrence
        /// of each pair.
        /// </summary>
        public SizeGuideItemData(List<LDrawPart> parts, Ins_InsData parentInsData) : this(parentInsData)
        {
            var uniqFilter = new HashSet<(string PartName, int ColorCode)>();
            foreach (var p in parts)
            {
                PartUIDs.Add(p.UID.ToString());
                
                var uniqPart = p;
                
                var partName = p.PartName;
                // A missing Model counts as unmodified, because comparing the null-conditional
                // result with true turns null into false.
                var modifiedFlag = p.Model?.IsModifiedFlexibleOrAssemblyBrick == true;
                if (modifiedFlag == true)
                {
                    partName = p.Model.OriginalFilename;
                }
                
                // HashSet.Add returns false for a pair already seen, so a later duplicate
                // contributes only its UID.
                var wasAdded = uniqFilter.Add((partName, p.ColorCode));
                if (wasAdded)
                {
                    // 중복 파트가 없을 때만 추가
                    if (modifiedFlag == true)
                    {
                        // A modified part is replaced by a fresh LDrawPart carrying only the
                        // original name and color, so the stored entry does not keep the modified
                        // model. Unmodified parts are stored as the same object.
                        uniqPart = new LDrawPart(partName) { ColorCode = p.ColorCode };
                    }
                    Parts.Add(uniqPart);
                }
            }
        }

        /// <summary>
        /// Copy constructor: local style fields and the global flag are copied as raw fields, so no
        /// setter runs, no revert happens and the flag stays as it was on the source.
        /// </summary>
        public SizeGuideItemData(SizeGuideItemData original) : this(original.ParentInsData)
        {
            _contentRect = original.ContentRect;
            // Goes through the setter, but the new object has no subscribers yet, so nothing is
            // notified.
            Depth = original.Depth;

            _isPartSizeGuideUseGlobalStyle = original._isPartSizeGuideUseGlobalStyle;
            _isPartSizeGuideUseBackground = original._isPartSizeGuideUseBackground;
            _partSizeGuideUseBorder = original._partSizeGuideUseBorder;
            _partSizeGuideBgColor = original._partSizeGuideBgColor;
            _partSizeGuideBorderThickness = original._partSizeGuideBorderThickness;
            _partSizeGuideBorderColor = original._partSizeGuideBorderColor;
            _partSizeGuideBorderRadius = original._partSizeGuideBorderRadius;
            _partSizeGuideFontSize = original._partSizeGuideFontSize;
            _partSizeGuideFontColor = original._partSizeGuideFontColor;
            _partSizeGuideFontFamily = original._partSizeGuideFontFamily;
            _partSizeGuideFontStyle = original._partSizeGuideFontStyle;
            _partSizeGuidePaddingInMM = original._partSizeGuidePaddingInMM;
            _partSizeGuideAssemblyMarginInMM = original._partSizeGuideAssemblyMarginInMM;
            _isPartSizeGuideUseLengthIndicator = original._isPartSizeGuideUseLengthIndicator;
            _isPartSizeGuideUseLengthBackground = original._isPartSizeGuideUseLengthBackground;
            _partSizeGuideUseLengthBorder = original._partSizeGuideUseLengthBorder;
            _partSizeGuideLengthBgColor = original._partSizeGuideLengthBgColor;
            _partSizeGuideLengthBorderThickness = original._partSizeGuideLengthBorderThickness;
            _partSizeGuideLengthBorderColor = original._partSizeGuideLengthBorderColor;
            _partSizeGuideLengthFontSize = original._partSizeGuideLengthFontSize;
            _partSizeGuideLengthFontColor = original._partSizeGuideLengthFontColor;
            _partSizeGuideLengthFontFamily = original._partSizeGuideLengthFontFamily;
            _partSizeGuideLengthFontStyle = original._partSizeGuideLengthFontStyle;
            
            // A new list holding the same LDrawPart references: adding or removing parts on either
            // item does not affect the other, but the part objects themselves are shared.
            Parts = new List<LDrawPart>(original.Parts);
            PartUIDs.AddRange(original.PartUIDs);
        }

        /// <summary>
        /// Field initializers and ParentInsData are in place before InitWithXml runs, so every XML
        /// read can fall back to those defaults.
        /// </summary>
        public SizeGuideItemData(Ins_InsData insData, XmlElement xmlElement) : this(insData)
        {
            InitWithXml(insData, xmlElement);
        }

        private void InitWithXml(Ins_InsData insData, XmlElement xmlElement)
        {
            // Base fields are read first; the rest of this method reads only what WriteToXml adds
            // for this type.
            base.InitWithXml(xmlElement);

            // Depth goes through its setter while the rect is written to the field, so only
            // ComponentDepthChanged could fire, and nothing is subscribed during construction.
            Depth = XmlParsingUtility.GetIntAttribute(xmlElement, "depth", _depth);
            _contentRect = XmlParsingUtility.GetRectAttribute(xmlElement, "rect", _contentRect);

            // Format written by WriteToXml: one line per part, with name and color code separated
            // by a tab, and each line ending in a newline.
            var parts = xmlElement.GetAttribute("Parts");
            if (!string.IsNullOrEmpty(parts))
            {
                var partArray = parts.Split('\n');
                foreach (var partLine in partArray)
                {
                    // The trailing newline leaves an empty last entry, which is skipped here.
                    if (string.IsNullOrEmpty(partLine)) continue;
                    var splitLine = partLine.Split('\t');
                    var part = new LDrawPart(splitLine[0]);

                    // An unparsable color leaves whatever ColorCode the LDrawPart constructor set.
                    if (int.TryParse(splitLine[1], out var colorCode))
                    {
                        part.ColorCode = colorCode;
                    }
                    
                    Parts.Add(part);
                }
            }

            // Comma-separated values, kept as strings unchanged.
            PartUIDs.AddRange(XmlParsingUtility.GetListAttribute(xmlElement, "PartUIDs", ",", (s) => s));
            
            // A missing attribute keeps the initial true.
            _isPartSizeGuideUseGlobalStyle = XmlParsingUtility.GetBoolAttribute(xmlElement, "IsUseGlobalStyle", _isPartSizeGuideUseGlobalStyle);
            // A globally styled item has no style children in its XML, so reading stops here and
            // the local fields keep their initial values.
            if (_isPartSizeGuideUseGlobalStyle)
            {
                return;
            }
            // Same guard as in WriteToXml: a color or border value is read only when its toggle is
            // on, because otherwise the writer leaves it out.
            var colorsNode = xmlElement.SelectSingleNode("Colors") as XmlElement;
            _isPartSizeGuideUseBackground =
                XmlParsingUtility.GetBoolAttribute(colorsNode, "IsUseBgColor", _isPartSizeGuideUseBackground);
            if (_isPartSizeGuideUseBackground)
                _partSizeGuideBgColor = XmlParsingUtility.GetColorAttribute(colorsNode, "BgColor", _partSizeGuideBgColor);
            _partSizeGuideUseBorder =
                XmlParsingUtility.GetBoolAttribute(colorsNode, "IsUseBorder", _partSizeGuideUseBorder);
            if (_partSizeGuideUseBorder)
            {
                _partSizeGuideBorderColor = XmlParsingUtility.GetColorAttribute(colorsNode, "BorderColor", _partSizeGuideBorderColor);
                _partSizeGuideBorderThickness = XmlParsingUtility.GetIntAttribute(colorsNode, "BorderThickness", _partSizeGuideBorderThickness);
                _partSizeGuideBorderRadius = XmlParsingUtility.GetIntAttribute(colorsNode, "BorderRadius", _partSizeGuideBorderRadius);
            }
            
            // Label font values are read unconditionally, matching the writer, which always emits
            // them.
            var labelNode = xmlElement.SelectSingleNode("Label") as XmlElement;
            _partSizeGuideFontFamily = XmlParsingUtility.GetStringAttribute(labelNode, "FontFamily", _partSizeGuideFontFamily);
            _partSizeGuideFontStyle = XmlParsingUtility.GetEnumAttribute(labelNode, "FontStyle", _partSizeGuideFontStyle);
            _partSizeGuideFontSize = XmlParsingUtility.GetIntAttribute(labelNode, "FontSize", _partSizeGuideFontSize);
            _partSizeGuideFontColor = XmlParsingUtility.GetColorAttribute(labelNode, "FontColor", _partSizeGuideFontColor);
            
            // Padding prefers the four-value LRBT attribute; when it is empty, Horizontal fills
            // left and right and Vertical fills bottom and top.
            var padding = xmlElement.SelectSingleNode("Padding") as XmlElement;
            var lrbt = padding.GetAttribute("LRBT");
            if (!string.IsNullOrEmpty(lrbt))
            {
                    
                var lrbtArray = lrbt.Split(' ');
                // Any count other than four leaves the padding unchanged. Example: "1 1 2.5 2.5"
                // gives x=1, y=1, z=2.5, w=2.5.
                if (lrbtArray.Length == 4)
                {
                    // order is left, right, bottom, top(LRBT)
                    _partSizeGuidePaddingInMM.x = float.Parse(lrbtArray[0], CultureInfo.InvariantCulture);
                    _partSizeGuidePaddingInMM.y = float.Parse(lrbtArray[1], CultureInfo.InvariantCulture);
                    _partSizeGuidePaddingInMM.z = float.Parse(lrbtArray[2], CultureInfo.InvariantCulture);
                    _partSizeGuidePaddingInMM.w = float.Parse(lrbtArray[3], CultureInfo.InvariantCulture);
                }
            }
            else
            {
                // Example: Horizontal="3" with no Vertical gives x=y=3, while z and w keep their
                // previous values.
                if (float.TryParse(padding.GetAttribute("Horizontal"), out var horizontal))
                {
                    _partSizeGuidePaddingInMM.x = _partSizeGuidePaddingInMM.y = horizontal;
                }
                
                if (float.TryParse(padding.GetAttribute("Vertical"), out var vertical))
                {
                    _partSizeGuidePaddingInMM.z = _partSizeGuidePaddingInMM.w = vertical;
                }
            }

            var assemblyMargin = (XmlElement)xmlElement.SelectSingleNode("AssemblyMargin");
            // Each axis is parsed independently with the invariant culture; an unparsable value
            // leaves that axis as it was.
            if (float.TryParse(assemblyMargin.GetAttribute("Horizontal"), NumberStyles.Float, CultureInfo.InvariantCulture, out var assemblyMarginHorizontal))
            {
                _partSizeGuideAssemblyMarginInMM.x = assemblyMarginHorizontal;
            }
            
            if (float.TryParse(assemblyMargin.GetAttribute("Vertical"), NumberStyles.Float, CultureInfo.InvariantCulture, out var assemblyMarginVertical))
            {
                _partSizeGuideAssemblyMarginInMM.y = assemblyMarginVertical;
            }

            // The whole LengthIndicator block is optional; without it the length style keeps its
            // initial values.
            if (xmlElement.SelectSingleNode("LengthIndicator") is XmlElement lengthBorderToggle)
            {
                // All length attributes are read here, even though the writer emits them only when
                // the indicator is on; each read passes the current field as its fallback.
                _isPartSizeGuideUseLengthIndicator = XmlParsingUtility.GetBoolAttribute(lengthBorderToggle, "IsUseLengthIndicator", _isPartSizeGuideUseLengthIndicator);
                _isPartSizeGuideUseLengthBackground = XmlParsingUtility.GetBoolAttribute(lengthBorderToggle, "IsUseBgColor", _isPartSizeGuideUseLengthBackground);
                // As in Colors, the background color and border values are read only when their
                // toggles are on.
                if (_isPartSizeGuideUseLengthBackground)
                    _partSizeGuideLengthBgColor = XmlParsingUtility.GetColorAttribute(lengthBorderToggle, "BgColor", _partSizeGuideLengthBgColor);
                _partSizeGuideUseLengthBorder =
                    XmlParsingUtility.GetBoolAttribute(lengthBorderToggle, "IsUseBorder", _partSizeGuideUseLengthBorder);
                if (_partSizeGuideUseLengthBorder)
                {
                    _partSizeGuideLengthBorderColor = XmlParsingUtility.GetColorAttribute(lengthBorderToggle, "BorderColor", _partSizeGuideLengthBorderColor);
                    _partSizeGuideLengthBorderThickness = XmlParsingUtility.GetIntAttribute(lengthBorderToggle, "BorderThickness", _partSizeGuideLengthBorderThickness);
                }

                _partSizeGuideLengthFontFamily = XmlParsingUtility.GetStringAttribute(lengthBorderToggle, "FontFamily", _partSizeGuideLengthFontFamily);
                _partSizeGuideLengthFontStyle = XmlParsingUtility.GetEnumAttribute(lengthBorderToggle, "FontStyle", _partSizeGuideLengthFontStyle);
                _partSizeGuideLengthFontSize = XmlParsingUtility.GetIntAttribute(lengthBorderToggle, "FontSize", _partSizeGuideLengthFontSize);
                _partSizeGuideLengthFontColor = XmlParsingUtility.GetColorAttribute(lengthBorderToggle, "FontColor", _partSizeGuideLengthFontColor);
            }

        }

        /// <summary>
        /// Appends one SizeGuide element under parentNode. The style section is written through the
        /// public getters. At that point those getters return the local fields, because the method
        /// has already returned for globally styled items.
        /// </summary>
        public override void WriteToXml(XmlDocument xmlDoc, XmlNode parentNode)
        {
            var sizeGuideElement = xmlDoc.CreateElement(NodeName);
            parentNode.AppendChild(sizeGuideElement);

            sizeGuideElement.SetAttribute("GUID", GUID.ToString());
            sizeGuideElement.SetAttribute("ParentGUID", ParentGUID.ToString());
            sizeGuideElement.SetAttribute("depth", Depth.ToString());
            sizeGuideElement.SetAttribute("rect", $"{ContentRect.x} {ContentRect.y} {ContentRect.width} {ContentRect.height}");
            
            // Example: parts A with color 4 and B with color 1 produce A, tab, 4, newline, B, tab,
            // 1, newline. The reader's empty-line skip absorbs the final newline.
            string partsText = "";
            for (var i = 0; i < Parts.Count; i++)
            {
                var part = Parts[i];
                partsText += $"{part.PartName}\t{part.ColorCode}\n";
            }
            sizeGuideElement.SetAttribute("Parts", partsText);
            // Joined with commas, the separator the XML constructor splits on.
            sizeGuideElement.SetAttribute("PartUIDs", string.Join(",", PartUIDs));
            
            // style
            sizeGuideElement.SetAttribute("IsUseGlobalStyle", IsPartSizeGuideUseGlobalStyle.ToString());
            // Only the flag is written for a globally styled item; the local fields are not saved,
            // so a reloaded item starts from their initial values.
            if(_isPartSizeGuideUseGlobalStyle)
                return;
            
            var colorsNode = xmlDoc.CreateElement("Colors");
            sizeGuideElement.AppendChild(colorsNode);
            colorsNode.SetAttribute("IsUseBgColor", IsPartSizeGuideUseBackground.ToString());
            // Background color and the three border values are emitted only when their toggles are
            // on, which is what the reader expects.
            if (IsPartSizeGuideUseBackground)
                colorsNode.SetAttribute("BgColor", StudioColorUtility.ColorToString(PartSizeGuideBgColor));
            colorsNode.SetAttribute("IsUseBorder", IsPartSizeGuideUseBorder.ToString());
            if (IsPartSizeGuideUseBorder)
            {
                colorsNode.SetAttribute("BorderColor", StudioColorUtility.ColorToString(PartSizeGuideBorderColor));
                colorsNode.SetAttribute("BorderThickness", PartSizeGuideBorderThickness.ToString());
                colorsNode.SetAttribute("BorderRadius", PartSizeGuideBorderRadius.ToString());
            }

            // Label font attributes are always written, whatever the toggles say.
            var labelNode = xmlDoc.CreateElement("Label");
            sizeGuideElement.AppendChild(labelNode);
            labelNode.SetAttribute("FontSize", PartSizeGuideFontSize.ToString());
            labelNode.SetAttribute("FontColor", StudioColorUtility.ColorToString(PartSizeGuideFontColor));
            labelNode.SetAttribute("FontFamily", PartSizeGuideFontFamily);
            labelNode.SetAttribute("FontStyle", PartSizeGuideFontStyle.ToString());
            
            var paddingNode = xmlDoc.CreateElement("Padding");
            sizeGuideElement.AppendChild(paddingNode);
            // Stored in left, right, bottom, top order with the invariant culture, so the reader's
            // split on spaces and float.Parse read the same four numbers back.
            paddingNode.SetAttribute("LRBT", string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}", PartSizeGuidePaddingInMm.x, PartSizeGuidePaddingInMm.y, PartSizeGuidePaddingInMm.z, PartSizeGuidePaddingInMm.w));

            var assemblyMarginNode = xmlDoc.CreateElement("AssemblyMargin");
            sizeGuideElement.AppendChild(assemblyMarginNode);
            assemblyMarginNode.SetAttribute("Horizontal", PartSizeGuideAssemblyMarginInMm.x.ToString(CultureInfo.InvariantCulture));
            assemblyMarginNode.SetAttribute("Vertical", PartSizeGuideAssemblyMarginInMm.y.ToString(CultureInfo.InvariantCulture));

            // The LengthIndicator element is always created, but it holds only
            // IsUseLengthIndicator when the indicator is off.
            var lengthIndicatorNode = xmlDoc.CreateElement("LengthIndicator");
            sizeGuideElement.AppendChild(lengthIndicatorNode);
            lengthIndicatorNode.SetAttribute("IsUseLengthIndicator", IsPartSizeGuideUseLengthIndicator.ToString());
            // Inside the indicator block, background color and border values again depend on their
            // toggles, while the font values are always written.
            if (IsPartSizeGuideUseLengthIndicator)
            {
                lengthIndicatorNode.SetAttribute("IsUseBgColor", IsPartSizeGuideUseLengthBackground.ToString());
                if (IsPartSizeGuideUseLengthBackground)
                    lengthIndicatorNode.SetAttribute("BgColor", StudioColorUtility.ColorToString(PartSizeGuideLengthBgColor));
                lengthIndicatorNode.SetAttribute("IsUseBorder", IsPartSizeGuideUseLengthBorder.ToString());
                if (IsPartSizeGuideUseLengthBorder)
                {
                    lengthIndicatorNode.SetAttribute("BorderColor", StudioColorUtility.ColorToString(PartSizeGuideLengthBorderColor));
                    lengthIndicatorNode.SetAttribute("BorderThickness", PartSizeGuideLengthBorderThickness.ToString());
                }

                lengthIndicatorNode.SetAttribute("FontSize", PartSizeGuideLengthFontSize.ToString());
                lengthIndicatorNode.SetAttribute("FontColor", StudioColorUtility.ColorToString(PartSizeGuideLengthFontColor));
                lengthIndicatorNode.SetAttribute("FontFamily", PartSizeGuideLengthFontFamily);
                lengthIndicatorNode.SetAttribute("FontStyle", PartSizeGuideLengthFontStyle.ToString());
            }
        }

        /// <summary>
        /// Copies every global style value into the item through the public setters. Reached from
        /// the global flag setter with setUseGlobal false after the flag is cleared, so each setter
        /// updates only a field that differs and raises StyleChanged for it. The font size, family
        /// and style setters also clear LabelSizeCached.
        /// </summary>
        private void RevertToGlobal(bool setUseGlobal = true)
        {
            IsPartSizeGuideUseBackground = ParentInsData.StyleData.IsPartSizeGuideUseBgColor;
            PartSizeGuideBgColor = ParentInsData.StyleData.PartSizeGuideBgColor;
            IsPartSizeGuideUseBorder = ParentInsData.StyleData.IsPartSizeGuideUseBorder;
            PartSizeGuideBorderColor = ParentInsData.StyleData.PartSizeGuideBorderColor;
            PartSizeGuideBorderThickness = ParentInsData.StyleData.PartSizeGuideBorderThickness;
            PartSizeGuideBorderRadius = ParentInsData.StyleData.PartSizeGuideBorderRadius;
            PartSizeGuideFontFamily = ParentInsData.StyleData.PartSizeGuideFontFamily;
            PartSizeGuideFontColor = ParentInsData.StyleData.PartSizeGuideFontColor;
            PartSizeGuideFontSize = ParentInsData.StyleData.PartSizeGuideFontSize;
            PartSizeGuideFontStyle = ParentInsData.StyleData.PartSizeGuideFontStyle;
            PartSizeGuidePaddingInMm = ParentInsData.StyleData.PartSizeGuidePaddingInMili;
            PartSizeGuideAssemblyMarginInMm = ParentInsData.StyleData.PartSizeGuideAssemblyMarginInMili;
            IsPartSizeGuideUseLengthIndicator = ParentInsData.StyleData.IsPartSizeGuideUseLengthIndicator;
            IsPartSizeGuideUseLengthBackground = ParentInsData.StyleData.IsPartSizeGuideUseLengthBgColor;
            PartSizeGuideLengthBgColor = ParentInsData.StyleData.PartSizeGuideLengthBgColor;
            IsPartSizeGuideUseLengthBorder = ParentInsData.StyleData.IsPartSizeGuideUseLengthBorder;
            PartSizeGuideLengthBorderColor = ParentInsData.StyleData.PartSizeGuideLengthBorderColor;
            PartSizeGuideLengthBorderThickness = ParentInsData.StyleData.PartSizeGuideLengthBorderThickness;
            PartSizeGuideLengthFontFamily = ParentInsData.StyleData.PartSizeGuideLengthFontFamily;
            PartSizeGuideLengthFontColor = ParentInsData.StyleData.PartSizeGuideLengthFontColor;
            PartSizeGuideLengthFontSize = ParentInsData.StyleData.PartSizeGuideLengthFontSize;
            PartSizeGuideLengthFontStyle = ParentInsData.StyleData.PartSizeGuideLengthFontStyle;

            // With true, the item returns to the global style, keeping the copied values in its
            // local fields.
            if(setUseGlobal)
            {
                IsPartSizeGuideUseGlobalStyle = true;
            }
        }

        /// <summary>
        /// Pushes the item's effective style into the shared StyleData, changing the look of every
        /// item that follows the global style. If the item is already global, each getter returns
        /// the global value, so the copy changes nothing.
        /// </summary>
        public void UpdateGlobal(bool setUseGlobal = true)
        {
            ParentInsData.StyleData.IsPartSizeGuideUseBgColor = IsPartSizeGuideUseBackground;
            ParentInsData.StyleData.PartSizeGuideBgColor = PartSizeGuideBgColor;
            ParentInsData.StyleData.IsPartSizeGuideUseBorder = IsPartSizeGuideUseBorder;
            ParentInsData.StyleData.PartSizeGuideBorderColor = PartSizeGuideBorderColor;
            ParentInsData.StyleData.PartSizeGuideBorderThickness = PartSizeGuideBorderThickness;
            ParentInsData.StyleData.PartSizeGuideBorderRadius = PartSizeGuideBorderRadius;
            ParentInsData.StyleData.PartSizeGuideFontFamily = PartSizeGuideFontFamily;
            ParentInsData.StyleData.PartSizeGuideFontColor = PartSizeGuideFontColor;
            ParentInsData.StyleData.PartSizeGuideFontSize = PartSizeGuideFontSize;
            ParentInsData.StyleData.PartSizeGuideFontStyle = PartSizeGuideFontStyle;
            ParentInsData.StyleData.PartSizeGuidePaddingInMili = PartSizeGuidePaddingInMm;
            ParentInsData.StyleData.PartSizeGuideAssemblyMarginInMili = PartSizeGuideAssemblyMarginInMm;
            ParentInsData.StyleData.IsPartSizeGuideUseLengthIndicator = IsPartSizeGuideUseLengthIndicator;
            ParentInsData.StyleData.IsPartSizeGuideUseLengthBgColor = IsPartSizeGuideUseLengthBackground;
            ParentInsData.StyleData.PartSizeGuideLengthBgColor = PartSizeGuideLengthBgColor;
            ParentInsData.StyleData.IsPartSizeGuideUseLengthBorder = IsPartSizeGuideUseLengthBorder;
            ParentInsData.StyleData.PartSizeGuideLengthBorderColor = PartSizeGuideLengthBorderColor;
            ParentInsData.StyleData.PartSizeGuideLengthBorderThickness = PartSizeGuideLengthBorderThickness;
            ParentInsData.StyleData.PartSizeGuideLengthFontFamily = PartSizeGuideLengthFontFamily;
            ParentInsData.StyleData.PartSizeGuideLengthFontColor = PartSizeGuideLengthFontColor;
            ParentInsData.StyleData.PartSizeGuideLengthFontSize = PartSizeGuideLengthFontSize;
            ParentInsData.StyleData.PartSizeGuideLengthFontStyle = PartSizeGuideLengthFontStyle;
            
            // With true the item switches back to reading the global values, which now equal its
            // own; with false it keeps using its local fields.
            if(setUseGlobal)
            {
                IsPartSizeGuideUseGlobalStyle = true;
            }
        }

        /// <summary>
        /// Duplicates the item through the copy constructor and then raises the depth by one,
        /// writing _depth directly so no ComponentDepthChanged fires. Example: a source at the
        /// default -50 gives a clone at -49.
        /// </summary>
        public SizeGuideItemData Clone()
        {
            return new SizeGuideItemData(this)
            {
                _depth = _depth + 1
            };
        }
    }
}
