/*
 * Data for one step shown inside a callout. It wraps an Ins_StepItemData flagged as in-callout and
 * optionally holds its own camera settings. When its own CameraControlInfo is null, the step uses
 * DefaultCameraControlInfo. PropagateCameraControlInfo pushes that default forward to the
 * following steps in the parent callout's list and stops at the first step with its own settings.
 * The data is saved as a "CallOutStepItemData" element with a "Step" child and an optional
 * "Orientation" child whose numbers use the invariant culture. NotifyDataChanged marks the
 * parent's texture size invalid before firing, so a parent must be set first.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Studio.DataModel.Camera;
using UnityEngine;
using Script.InstructionMaker.DataV2;

public class Ins_CalloutStepItemData : Ins_IContentItemData
{
    public delegate void VoidDelegate();
    public VoidDelegate onDataChanged = null;
    public VoidDelegate onStyleChanged = null;

    /// <summary>
    /// Null means this step relies on DefaultCameraControlInfo.
    /// </summary>
    private CameraControlInfo m_cameraControlInfo;
    private Vector2 m_textureSize = Vector2.zero;

    #region Constructors

    public Ins_CalloutStepItemData(){}

    public Ins_CalloutStepItemData(Ins_InsData insData, XmlElement xmlElement) : this()
    {
        this.InitWithXml(insData, xmlElement);
    }

    #endregion

    #region Properties

    public CallOutItemData ParentCalloutItemData { get; set; }

    public Ins_StepItemData StepItemData { get; set; }

    public CameraControlInfo CameraControlInfo
    {
        get { return m_cameraControlInfo; }
        set
        {
            // This compares references, so assigning the same object raises no event even if its
            // fields were changed.
            if (m_cameraControlInfo == value)
            {
                return;
            }

            m_cameraControlInfo = value;
            // Own settings replace the default, so the default and the cached texture size are
            // cleared before notifying.
            DefaultCameraControlInfo = null;
            m_textureSize = Vector2.zero;
            this.NotifyDataChanged();
        }
    }

    public CameraControlInfo DefaultCameraControlInfo { get; set; }

    public Vector2 TextureSize
    {
        get {return m_textureSize;}
        set
        {
            // This stores the size without notifying or invalidating anything.
            m_textureSize = value;
        }
    }

    public Ins_SlotItemData ParentSlotItemData { get; set; }

    #endregion

    #region public Methods

    public void InitWithXml(Ins_InsData insData, XmlElement xmlElement)
    {
        // The "Step" child is read on every load and passed on even if it is absent.
        XmlElement childXmlElement = xmlElement.SelectSingleNode("Step") as XmlElement;
        this.StepItemData = new Ins_StepItemData(insData, childXmlElement);
        this.StepItemData.IsStepInCallOut = true;

        // Orientation is optional. Any one of its attributes creates CameraControlInfo, which
        // makes this step stop using defaults. Attributes that are absent keep the new object's
        // initial values.
        childXmlElement = xmlElement.SelectSingleNode("Orientation") as XmlElement;
        if (childXmlElement != null)
        {
            string valueS;
            string[] split;

            valueS = childXmlElement.GetAttribute("cameraScale");
            if (!string.IsNullOrEmpty(valueS))
            {
                if (m_cameraControlInfo == null)
                {
                    m_cameraControlInfo = new CameraControlInfo();
                }

                float cameraScale = float.Parse(valueS, CultureInfo.InvariantCulture);
                if (insData != null && insData.IsOlderThan("2.0.1_75"))
                {
                    // Older files store a larger scale. For example, 3.0 becomes 3.0 × 17 / 30 =
                    // 1.7. With null insData, as in Clone, no conversion is done.
                    cameraScale /= (30f / 17f);
                }
                m_cameraControlInfo.OrthographicScale = cameraScale;
            }

            valueS = childXmlElement.GetAttribute("TargetPos");
            if (!string.IsNullOrEmpty(valueS))
            {
                split = valueS.Split(' ');
                // A value with the wrong count of parts is skipped.
                if (split.Length == 3)
                {
                    if (m_cameraControlInfo == null)
                    {
                        m_cameraControlInfo = new CameraControlInfo();
                    }

                    m_cameraControlInfo.TargetPos = new Vector3(float.Parse(split[0], CultureInfo.InvariantCulture), float.Parse(split[1], CultureInfo.InvariantCulture), float.Parse(split[2], CultureInfo.InvariantCulture));
                }
            }

            valueS = childXmlElement.GetAttribute("cameraAngle");
            if (!string.IsNullOrEmpty(valueS))
            {
                split = valueS.Split(' ');
                if (split.Length == 2)
                {
                    if (m_cameraControlInfo == null)
                    {
                        m_cameraControlInfo = new CameraControlInfo();
                    }

                    m_cameraControlInfo.Fai = float.Parse(split[0], CultureInfo.InvariantCulture);
                    m_cameraControlInfo.Theta = float.Parse(split[1], CultureInfo.InvariantCulture);
                }
            }

            valueS = childXmlElement.GetAttribute("modelAngle");
            if (!string.IsNullOrEmpty(valueS))
            {
                split = valueS.Split(' ');
                if (split.Length == 3)
                {
                    if (m_cameraControlInfo == null)
                    {
                        m_cameraControlInfo = new CameraControlInfo();
                    }

                    m_cameraControlInfo.RotationForModelX = float.Parse(split[0], CultureInfo.InvariantCulture);
                    m_cameraControlInfo.RotationForModelY = float.Parse(split[1], CultureInfo.InvariantCulture);
                    m_cameraControlInfo.RotationForModelZ = float.Parse(split[2], CultureInfo.InvariantCulture);
                }
            }
        }
    }

    public void WriteToXml(XmlDocument xmlDoc, XmlNode parentNode)
    {
        XmlElement newElement = xmlDoc.CreateElement("CallOutStepItemData");
        parentNode.AppendChild(newElement);
        parentNode = newElement;

        this.StepItemData.WriteToXml(xmlDoc, newElement);
        // With no own settings, no Orientation is written, so reloading gives null again and the
        // step keeps using defaults.
        if (m_cameraControlInfo != null)
        {
            XmlElement cElement;
            cElement = xmlDoc.CreateElement("Orientation");
            newElement.AppendChild(cElement);

            // The invariant culture matches the parsing above, so values survive a round trip
            // whatever the machine culture.
            cElement.SetAttribute("cameraScale", m_cameraControlInfo.OrthographicScale.ToString(CultureInfo.InvariantCulture));
            cElement.SetAttribute("TargetPos", string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", m_cameraControlInfo.TargetPos.x, m_cameraControlInfo.TargetPos.y, m_cameraControlInfo.TargetPos.z));
            cElement.SetAttribute("cameraAngle", string.Format(CultureInfo.InvariantCulture, "{0} {1}", m_cameraControlInfo.Fai, m_cameraControlInfo.Theta));
            cElement.SetAttribute("modelAngle", string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", m_cameraControlInfo.RotationForModelX, m_cameraControlInfo.RotationForModelY, m_cameraControlInfo.RotationForModelZ));
        }
    }

    public void NotifyDataChanged()
    {
        // This requires ParentCalloutItemData to be set. It invalidates the parent's texture size
        // on every change.
        ParentCalloutItemData.IsValidTextureSize = false;
        if (this.onDataChanged != null)
        {
            this.onDataChanged();
        }
    }

    public void Reset()
    {
    }

    public CameraControlInfo GetUsedCameraControlInfo()
    {
        // Own settings win. Otherwise the default is returned, which may be null.
        if (m_cameraControlInfo != null)
        {
            return m_cameraControlInfo;
        }
        return this.DefaultCameraControlInfo;
    }

    public bool IsUseDefaultCameraControlInfo()
    {
        return (m_cameraControlInfo == null);
    }

    public void PropagateCameraControlInfo()
    {
        CameraControlInfo newDefaultCameraControlInfo = GetUsedCameraControlInfo();
        if (newDefaultCameraControlInfo == null)
        {
            // If nothing is set yet, the parent's initial settings become this step's default.
            newDefaultCameraControlInfo = ParentCalloutItemData.InitialCameraControlInfo();
            DefaultCameraControlInfo = newDefaultCameraControlInfo;
        }

        List<Ins_CalloutStepItemData> callOutStepDataList = ParentCalloutItemData.GetCalloutStepDataList();
        // The walk starts just after this step. If this step is not in the list, IndexOf gives -1
        // and the walk starts at the first entry.
        int index = callOutStepDataList.IndexOf(this) + 1;
        for (int i = index; i < callOutStepDataList.Count; i++)
        {
            Ins_CalloutStepItemData callOutStepItemData = callOutStepDataList[i];
            if (callOutStepItemData.IsUseDefaultCameraControlInfo() == false)
            {
                // Example: for [A(own), B, C, D(own), E], calling this on A updates B and C and
                // then stops at D, so E is untouched.
                break;
            }

            // The same object is shared by every updated step, not copied, so later edits to it
            // affect all of them.
            callOutStepItemData.DefaultCameraControlInfo = newDefaultCameraControlInfo;
            callOutStepItemData.NotifyDataChanged();
        }
    }

    public Vector2 GetTextureSize()
    {
        // This returns the parent's shared step texture size, not this step's TextureSize.
        return ParentCalloutItemData.StepItemTextureSize;
    }

    public static void SetBufferExchangeDisplacementToPart(Ins_CalloutStepItemData callOutStepItemData, bool isApplying)
    {
        var lDrawSubFileRef = callOutStepItemData.StepItemData.SerializedStep.LDrawStep;
        // Applying adds each activated buffer exchange displacement to its part position, and the
        // else branch subtracts it. Calling with true and then false restores the positions.
        if(isApplying)
        {
            foreach (LDrawPrimitive part in lDrawSubFileRef.SubPrimitives)
            {
                BufferExchangeItemData bufferExchangeItemData =  callOutStepItemData.StepItemData.GetBufferExchange(part as LDrawPart);
                if (bufferExchangeItemData != null && bufferExchangeItemData.IsActivated)
                {
                    (part as LDrawPart)!.Position += bufferExchangeItemData.Displacement;
                }
            }
        }
        else
        {
            foreach (LDrawPrimitive part in lDrawSubFileRef.SubPrimitives)
            {
                BufferExchangeItemData bufferExchangeItemData =  callOutStepItemData.StepItemData.GetBufferExchange(part as LDrawPart);
                if (bufferExchangeItemData != null && bufferExchangeItemData.IsActivated)
                {
                    (part as LDrawPart)!.Position -= bufferExchangeItemData.Displacement;
                }
            }
        }
    }

    /// <summary>
    /// Round-trips through XML with null insData, so Ins_StepItemData must accept null there; the
    /// older-version scale conversion is skipped when insData is null.
    /// </summary>
    public Ins_CalloutStepItemData Clone()
    {
        XmlDocument xmlDoc = new XmlDocument();
        XmlElement xmlElement = xmlDoc.CreateElement("root");
        this.WriteToXml(xmlDoc, xmlElement);
        // The element is looked up by name under the temporary root. The parent links, default
        // settings and texture size are not carried over to the clone.
        Ins_CalloutStepItemData clone = new Ins_CalloutStepItemData(null, xmlElement.SelectSingleNode("CallOutStepItemData") as XmlElement);
        return clone;
    }
    #endregion
}
