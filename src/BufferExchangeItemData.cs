/*
 * Holds the data that links one target part to an arrow: which part it refers to (UID, name, color
 * code, position, direction), a 3D displacement, whether the arrow is shown, and the last
 * screen-space start and end points. Built from a part, it copies those values and registers a new
 * Ins_ArrowItemData under its own GUID in the shared content item collection, where the
 * ArrowItemData property finds it again. Built from XML, it reads the same values back, and the
 * presence of a Displacement child marks it activated. WriteToXml fills the element only while
 * IsActivated is true, and GetPointsRelativeToPage projects the part and its displaced point into
 * a page item's local space.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using Beltarel.Core;
using Script.InstructionMaker.DataV2;
using Studio.DataModel.Camera;
using UnityEngine;

public class BufferExchangeItemData : IGUIDBasedItemData, IXMLWritable
{
    public static string NodeName = nameof(BufferExchangeItemData);
    /// <summary>
    /// Used as the XML attribute name in both WriteToXml and
    /// TryToParseCachedTargetPartParentStepGUID, so callers can read the parent step GUID from an
    /// element before constructing an instance.
    /// </summary>
    public static string CachedTargetPartParentStepGUIDName = nameof(CachedTargetPartParentStepGUID);
    private static string k_TargetPartNameNodeName = "targetPartName";
    private static string k_TargetPartUIDNodeName = "targetPartUID";
    private static string k_TargetPartColorCodeNodeName = "targetPartColorCode";
    private static string k_TargetPartPositionNodeName = "targetPartPosition";
    private static string k_TargetPartDirectionNodeName = "targetPartDirection";
    private static string k_ShowArrowNodeName = "showArrow";
    private static string k_PrevScreenSpacePartStartNodeName = "PrevScreenSpacePartStart";
    private static string k_PrevScreenSpacePartEndNodeName = "PrevScreenSpacePartEnd";

// displacement
    private static string k_DisplacementNodeName = "Displacement";
    private static string k_DisplacementAttributeName = "displacement";

    /// <summary>
    /// A fresh GUID is generated for every instance; InitWithXml replaces it only when the element
    /// carries a GUID attribute.
    /// </summary>
    public Guid GUID { get; private set; } = Guid.NewGuid();

    private Ins_InsData _insData;
    private LDrawPart _cachedTargetPart;

    public bool IsInitializedArrowPosition = false;

    public bool IsInitializedPrevScrrenSpacePart = false;

    public Guid CachedTargetPartParentStepGUID { get; private set; } = Guid.Empty;

    public Vector2 PrevScreenSpacePartEnd = Vector2.zero;
    public Vector2 PrevScreenSpacePartStart = Vector2.zero;


    /// <summary>
    /// TargetPartUID is set twice here, once by the CachedTargetPart setter and once directly, both
    /// from part.UID. The arrow item is registered under this.GUID, so ArrowItemData can find it;
    /// the instance starts inactive and with zero displacement.
    /// </summary>
    public BufferExchangeItemData(Ins_InsData insData, LDrawPart part, Ins_StepItemData parentStepItemData)
    {
        this._insData = insData;
        
        this.CachedParentStepItemData = parentStepItemData;
        this.CachedTargetPart = part;
        this.TargetPartUID = part.UID;
        this.TargetPartName = part.PartName;
        this.TargetPartColorCode = part.ColorCode;
        this.TargetPartPosition = part.Position;

        this.TargetPartDirection = this.GetTargetPartDirection(part);

        this.IsShowArrow = true;

        var arrowItemData = new Ins_ArrowItemData() { Thickness = 2 };
        this._insData.ContentItemCollectionData.AddToContentItems(this.GUID, arrowItemData, false);
    }


    /// <summary>
    /// Unlike the part constructor, this adds no arrow item, so ArrowItemData and
    /// IsInitializedArrowPosition depend on an arrow already being registered under the GUID read
    /// from the element.
    /// </summary>
    public BufferExchangeItemData(Ins_InsData insData, XmlElement xmlElement)
    {
        this._insData = insData;
        this.InitWithXml(xmlElement);
    }

    public bool IsActivated
    {
        get { return this.m_isActivated; }
        // Assigning the current value does nothing; only a real change raises
        // OnActiveStateChanged.
        set
        {
            if (this.m_isActivated == value)
            {
                return;
            }

            this.m_isActivated = value;
            this.NotifyActiveStateChanged();
        }
    }

    public bool IsNeedUpdateArrowPosition { get; set; }

    public float DisplacementX
    {
        get => this.m_DisplacementX;
        // Each displacement component setter flags IsNeedUpdateArrowPosition, even when the value
        // does not change.
        set
        {
            this.m_DisplacementX = value;
            this.IsNeedUpdateArrowPosition = true;
        }
    }

    public float DisplacementY
    {
        get => this.m_DisplacementY;
        set
        {
            this.m_DisplacementY = value;
            this.IsNeedUpdateArrowPosition = true;
        }
    }

    public float DisplacementZ
    {
        get => this.m_DisplacementZ;
        set
        {
            this.m_DisplacementZ = value;
            this.IsNeedUpdateArrowPosition = true;
        }
    }

    public Vector3 Displacement
    {
        get => new Vector3(this.DisplacementX, this.DisplacementY, this.DisplacementZ);
        set
        {
            this.DisplacementX = value.x;
            this.DisplacementY = value.y;
            this.DisplacementZ = value.z;
        }
    }

    /// <summary>
    /// Write-only in effect: reading always gives zero, and writing adds to the current
    /// displacement, e.g. Displacement (1,0,0) plus DisplacementDiff (0,2,0) gives (1,2,0).
    /// </summary>
    public Vector3 DisplacementDiff
    {
        get => Vector3.zero;
        set => this.Displacement += value;
    }


    public Ins_StepItemData CachedParentStepItemData
    {
        get => this._cachedParentStepItemData;
        set
        {
            this._cachedParentStepItemData = value;
            // A null parent step resets the cached GUID to Guid.Empty.
            this.CachedTargetPartParentStepGUID = this._cachedParentStepItemData?.GUID ?? Guid.Empty;
        }
    }

    public LDrawPart CachedTargetPart
    {
        get => this._cachedTargetPart;
        set
        {
            this._cachedTargetPart = value;
            // Assigning null keeps the previously stored TargetPartUID, so the UID survives after
            // the cached part is cleared.
            if (value != null)
            {
                this.TargetPartUID = value.UID;
            }
        }
    }

    public string TargetPartUID { get; set; }


    private string TargetPartName { get; set; }

    private int TargetPartColorCode { get; set; }

    private Vector3 TargetPartPosition { get; set; }
    private Vector3 TargetPartDirection { get; set; }

    public bool IsShowArrow { get; set; }

    public bool IsZeroDisplacement
    {
        get
        {
            // Every component must lie strictly inside (-0.1, 0.1): (0.05, -0.09, 0) counts as
            // zero, while (0.1, 0, 0) does not, because the bounds are exclusive.
            if (DisplacementX > -0.1f && DisplacementX < 0.1f
                                      && DisplacementY > -0.1f && DisplacementY < 0.1f
                                      && DisplacementZ > -0.1f && DisplacementZ < 0.1f)
            {
                return true;
            }

            return false;
        }
    }

    public Ins_ArrowItemData ArrowItemData
    {
        get
        {
            // Returns the first content item stored under this GUID, cast with as, so the result
            // is null when nothing is registered or when the first item is not an arrow.
            if (_insData.ContentItemCollectionData.TryGetAllContentItemsForParent(GUID, out var contentItems))
            {
                return contentItems.First() as Ins_ArrowItemData;
            }

            return null;
        }
    }

    public static bool TryToParseCachedTargetPartParentStepGUID(XmlElement xmlElement, out Guid parentStepGUID)
    {
        if (xmlElement.HasAttribute(CachedTargetPartParentStepGUIDName))
        {
            // Guid.Parse throws a FormatException if the attribute is present but malformed.
            parentStepGUID = Guid.Parse(xmlElement.GetAttribute(CachedTargetPartParentStepGUIDName));
            return true;
        }

        parentStepGUID = Guid.Empty;
        return false;
    }

    /// <summary>
    /// Attributes that are missing or empty leave the current values unchanged. The GUID is read
    /// first because the arrow lookup at the end uses it.
    /// </summary>
    public void InitWithXml(XmlElement xmlElement)
    {
        if (xmlElement == null)
        {
            throw new System.ArgumentNullException(nameof(xmlElement));
        }

        if (xmlElement.HasAttribute("GUID"))
        {
            this.GUID = Guid.Parse(xmlElement.GetAttribute("GUID"));
        }

        if (TryToParseCachedTargetPartParentStepGUID(xmlElement, out var parentStepGUID))
        {
            this.CachedTargetPartParentStepGUID = parentStepGUID;
        }

        // targetPart
        string str = xmlElement.GetAttribute(k_TargetPartNameNodeName);
        if (!string.IsNullOrEmpty(str))
        {
            this.TargetPartName = str;
        }

        str = xmlElement.GetAttribute(k_TargetPartUIDNodeName);
        if (!string.IsNullOrEmpty(str))
        {
            this.TargetPartUID = str;
        }


        str = xmlElement.GetAttribute(k_TargetPartColorCodeNodeName);
        if (!string.IsNullOrEmpty(str))
        {
            this.TargetPartColorCode = int.Parse(str);
        }


        str = xmlElement.GetAttribute(k_TargetPartPositionNodeName);
        if (!string.IsNullOrEmpty(str))
        {
            // Expects three space-separated floats in invariant culture, the format WriteToXml
            // produces with FormattableString.Invariant.
            string[] values = str.Split(' ');
            this.TargetPartPosition =
                new Vector3(float.Parse(values[0], CultureInfo.InvariantCulture), float.Parse(values[1], CultureInfo.InvariantCulture), float.Parse(values[2], CultureInfo.InvariantCulture));
        }


        str = xmlElement.GetAttribute(k_TargetPartDirectionNodeName);
        if (!string.IsNullOrEmpty(str))
        {
            string[] values = str.Split(' ');
            this.TargetPartDirection =
                new Vector3(float.Parse(values[0], CultureInfo.InvariantCulture), float.Parse(values[1], CultureInfo.InvariantCulture), float.Parse(values[2], CultureInfo.InvariantCulture));
        }


        str = xmlElement.GetAttribute(k_ShowArrowNodeName);
        if (!string.IsNullOrEmpty(str))
        {
            // bool.Parse accepts the "True"/"False" text that bool.ToString writes in WriteToXml.
            this.IsShowArrow = bool.Parse(str);
        }

        str = xmlElement.GetAttribute(k_PrevScreenSpacePartStartNodeName);
        if (!string.IsNullOrEmpty(str))
        {
            string[] values = str.Split(' ');
            this.PrevScreenSpacePartStart = new Vector2(float.Parse(values[0], CultureInfo.InvariantCulture), float.Parse(values[1], CultureInfo.InvariantCulture));
            // Either stored point alone is enough to mark the previous screen-space part as
            // initialized.
            this.IsInitializedPrevScrrenSpacePart = true;
        }

        str = xmlElement.GetAttribute(k_PrevScreenSpacePartEndNodeName);
        if (!string.IsNullOrEmpty(str))
        {
            string[] values = str.Split(' ');
            this.PrevScreenSpacePartEnd = new Vector2(float.Parse(values[0], CultureInfo.InvariantCulture), float.Parse(values[1], CultureInfo.InvariantCulture));
            this.IsInitializedPrevScrrenSpacePart = true;
        }



        // Displacement
        var displacementElement = xmlElement.SelectSingleNode(k_DisplacementNodeName) as XmlElement;
        if (displacementElement != null)
        {
            // Sets the backing field directly, so loading marks the item active without raising
            // OnActiveStateChanged.
            this.m_isActivated = true;

            str = displacementElement.GetAttribute(k_DisplacementAttributeName);
            if (!string.IsNullOrEmpty(str))
            {
                string[] values = str.Split(' ');
                // These go through the property setters, so a loaded displacement also sets
                // IsNeedUpdateArrowPosition.
                this.DisplacementX = float.Parse(values[0], CultureInfo.InvariantCulture);
                this.DisplacementY = float.Parse(values[1], CultureInfo.InvariantCulture);
                this.DisplacementZ = float.Parse(values[2], CultureInfo.InvariantCulture);
            }
        }

        //箭头数据已经初始化了
        this.IsInitializedArrowPosition = this.ArrowItemData != null;
    }

    /// <summary>
    /// The element is appended even when inactive, but it stays empty. Reading that back leaves the
    /// item inactive with a new GUID, because there is no GUID attribute and no Displacement child.
    /// </summary>
    public void WriteToXml(XmlDocument xmlDoc, XmlNode parentNode)
    {
        XmlElement node = xmlDoc.CreateElement(NodeName);
        parentNode.AppendChild(node);
        parentNode = node;

        if (this.IsActivated)
        {
            node.SetAttribute("GUID", this.GUID.ToString());
            node.SetAttribute(CachedTargetPartParentStepGUIDName, this.CachedTargetPartParentStepGUID.ToString());
            // targetPart
            node.SetAttribute(k_TargetPartUIDNodeName, this.TargetPartUID);
            node.SetAttribute(k_TargetPartNameNodeName, this.TargetPartName);
            node.SetAttribute(k_TargetPartColorCodeNodeName, this.TargetPartColorCode.ToString());
            node.SetAttribute(k_TargetPartPositionNodeName,
                FormattableString.Invariant($"{this.TargetPartPosition.x} {this.TargetPartPosition.y} {this.TargetPartPosition.z}"));
            node.SetAttribute(k_TargetPartDirectionNodeName,
                FormattableString.Invariant($"{this.TargetPartDirection.x} {this.TargetPartDirection.y} {this.TargetPartDirection.z}"));
            
            node.SetAttribute(k_ShowArrowNodeName, this.IsShowArrow.ToString());

            node.SetAttribute(k_PrevScreenSpacePartStartNodeName,
                FormattableString.Invariant($"{this.PrevScreenSpacePartStart.x} {this.PrevScreenSpacePartStart.y}"));

            node.SetAttribute(k_PrevScreenSpacePartEndNodeName,
                FormattableString.Invariant($"{this.PrevScreenSpacePartEnd.x} {this.PrevScreenSpacePartEnd.y}"));


            // displacement
            var displacementElement = xmlDoc.CreateElement(k_DisplacementNodeName);
            node.AppendChild(displacementElement);

            displacementElement.SetAttribute(k_DisplacementAttributeName,
                FormattableString.Invariant($"{this.DisplacementX} {this.DisplacementY} {this.DisplacementZ}"));
        }
    }

    /// <summary>
    /// No setter here raises OnDataChanged; it fires only when a caller invokes NotifyDataChanged.
    /// </summary>
    public void NotifyDataChanged()
    {
        this.OnDataChanged?.Invoke();
    }

    public event Action OnActiveStateChanged;

    public event Action OnDataChanged;

    public void NotifyActiveStateChanged()
    {
        this.OnActiveStateChanged?.Invoke();
    }

    private Vector3 GetTargetPartDirection(LDrawPart part)
    {
        // MultiplyVector applies only the rotation and scale of the part's matrix, ignoring
        // translation, to the vector (1,1,1).
        var m = part.TransformMatrix;
        return m.MultiplyVector(Vector3.one);
    }


    /// <summary>
    /// Needs CachedTargetPart to be set, since both projected points start from its bottom center.
    /// </summary>
    public void GetPointsRelativeToPage(CameraControlInfo cameraControlInfo,
        UITexture previewTexture,
        Ins_PageDesign_PageItem pageItem,
        out Vector2 endPoint,
        out Vector2 startPoint)
    {
        var partPosition = Ins_RenderTextureWorldExtension.Current.GetScreenSpacePosFromWorldPos(cameraControlInfo,
            this.CachedTargetPart.getBottomCenter());
        var targetPoint = Ins_RenderTextureWorldExtension.Current.GetScreenSpacePosFromWorldPos(cameraControlInfo,
            this.CachedTargetPart.getBottomCenter() + this.Displacement);
        // Half the screen size, used to make screen positions relative to the screen centre before
        // dividing by screen height.
        var screenSize = new Vector2(Screen.width, Screen.height) * 0.5f;
        // Example: on a 1920x1080 screen, a part projected to (1500, 540) becomes (540, 0) / 1080
        // = (0.5, 0); with a 512-pixel-high preview texture that scales to (256, 0).
        var normalizedPartPosition =
            (partPosition - screenSize) / Screen.height;
        var normalizedTargetPoint = (targetPoint - screenSize) / Screen.height;
        var previousTextureSize = previewTexture.mainTexture.height;
        var previewPartPosition = normalizedPartPosition * previousTextureSize;
        var previewTargetPoint = normalizedTargetPoint * previousTextureSize;
        var localStart =
            previewTexture.transform.TransformPoint(previewPartPosition.WithZ(0));
        var localEnd =
            previewTexture.transform.TransformPoint(previewTargetPoint.WithZ(0));

        // endPoint comes from the part's own position and startPoint from the displaced point;
        // both are converted from the preview texture's space into the page item's local XY.
        endPoint = pageItem.transform.InverseTransformPoint(localStart).ToXY();
        startPoint = pageItem.transform.InverseTransformPoint(localEnd).ToXY();
    }

    private float m_DisplacementX = 0;
    private float m_DisplacementY = 0;
    private float m_DisplacementZ = 0;

    private bool m_isActivated = false;
    private Ins_StepItemData _cachedParentStepItemData;
}
