/*
 * Creates and tracks marker objects (cubes, spheres and cylinders) that show control points in the
 * 3D scene. Each static factory loads its prefab from Resources on first use, instantiates it,
 * parents it under ConnectToolInfoWorld.Current, places it and can start it with the highlight
 * material. Highlight records the point in a static dictionary keyed by a slot index, and
 * ClearAllHighlight later returns every recorded point to its default material. The prefab caches
 * and that dictionary are static, so all markers share them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Studio.Connectivity;

public class ControlInfoPoint : MonoBehaviour
{
    /// <summary>
    /// Slot keys for prevHighlightedPointDic; each slot remembers only the point most recently
    /// highlighted with that index.
    /// </summary>
    public const int PointingIndex = 0;
    public const int SelectingIndex = 1;

    const string k_ControlPointCubePath = "ControlInfo/ControlPoint_Cube";
    const string k_ControlPointSpherePath = "ControlInfo/ControlPoint_Sphere";
    const string k_ControlPointCylinderPath = "ControlInfo/ControlPoint_Cylinder";
    const string k_ControlPointCylinderGuidePath = "ControlInfo/ControlPoint_Cylinder_Guide";
    const string k_ControlPointThinCylinderPath = "ControlInfo/ControlPoint_ThinCylinder";

    /// <summary>
    /// Prefab caches, each filled by its factory on the first call and reused afterwards, so every
    /// shape is loaded at most once per run.
    /// </summary>
    static GameObject CubePrefab = null;
    static GameObject SpherePrefab = null;
    static GameObject CylinderPrefab = null;
    static GameObject CylinderGuidePrefab = null;
    static GameObject ThinCylinderPrefab = null;

    /// <summary>
    /// Slot index to last highlighted point; a new Highlight on the same slot overwrites the entry
    /// without resetting the earlier point's material.
    /// </summary>
    static Dictionary<int, ControlInfoPoint> prevHighlightedPointDic = new Dictionary<int, ControlInfoPoint>();

    /// <summary>
    /// Backed directly by the transform, so reads return the object's current world position,
    /// including any later move.
    /// </summary>
    public Vector3 Position
    {
        get
        {
            return this.transform.position;
        }
        private set
        {
            this.transform.position = value;
        }
    }

    public Material defaultMaterial;
    public Material highlightMaterial;

    /// <summary>
    /// Renderer whose sharedMaterial is swapped between defaultMaterial and highlightMaterial; no
    /// code here assigns it, so it comes from serialized data.
    /// </summary>
    [SerializeField] private MeshRenderer _meshRenderer;

    public bool IsHighlight { get; set; }
    public IConnectivity Conn { get; set; }
    public float DistanceAlongDir { get; set; }

    public static ControlInfoPoint InstantiateCube(Vector3 position, bool highlight = false)
    {
        if (CubePrefab == null)
        {
            CubePrefab = Resources.Load(k_ControlPointCubePath) as GameObject;
        }

        var newGo = Instantiate(CubePrefab);
        var pt = newGo.GetComponent<ControlInfoPoint>();
        newGo.transform.SetParent(ConnectToolInfoWorld.Current.transform);
        newGo.transform.position = position;
        pt.Position = position;

        if (highlight)
        {
            // The highlight flag only swaps the material here; IsHighlight stays false and the
            // point is not recorded, so ClearAllHighlight will not reset it.
            pt._meshRenderer.sharedMaterial = pt.highlightMaterial;
        }

        return pt;
    }

    public static ControlInfoPoint InstantiateSphere(Vector3 position, bool highlight = false)
    {
        if (SpherePrefab == null)
        {
            SpherePrefab = Resources.Load(k_ControlPointSpherePath) as GameObject;
        }

        var newGo = Instantiate(SpherePrefab);
        var pt = newGo.GetComponent<ControlInfoPoint>();
        newGo.transform.SetParent(ConnectToolInfoWorld.Current.transform);
        newGo.transform.position = position;
        pt.Position = position;

        if (highlight)
        {
            pt._meshRenderer.sharedMaterial = pt.highlightMaterial;
        }

        return pt;
    }
    public static ControlInfoPoint InstantiateCylinder(Vector3 position, float length, Vector3 direction, bool highlight = false, bool isGuide = false)
    {
        GameObject prefab;
        if (isGuide)
        {
            if (CylinderGuidePrefab == null)
            {
                CylinderGuidePrefab = Resources.Load<GameObject>(k_ControlPointCylinderGuidePath);
            }
            prefab = CylinderGuidePrefab;
        }
        else
        {
            if (CylinderPrefab == null)
            {
                CylinderPrefab = Resources.Load<GameObject>(k_ControlPointCylinderPath);
            }
            prefab = CylinderPrefab;
        }

        var newGo = Instantiate(prefab);
        var pt = newGo.GetComponent<ControlInfoPoint>();
        pt.Position = position;
        newGo.transform.SetParent(ConnectToolInfoWorld.Current.transform);
        newGo.transform.position = pt.Position;
        // Guide cylinders get twice the prefab's X and Z scale; normal ones keep the prefab's
        // width.
        float radiusScale = isGuide == true ? 2 : 1;
        var scale = newGo.transform.localScale;
        // Y scale is length / 2, so for a mesh two units tall, such as Unity's built-in cylinder,
        // length 4 gives scale 2 and a 4-unit body centred on position.
        newGo.transform.localScale = new Vector3(scale.x * radiusScale, length / 2, scale.z * radiusScale);
        // Turns the mesh's up axis onto direction so the cylinder lies along it.
        newGo.transform.rotation = Quaternion.FromToRotation(Vector3.up, direction);

        if (highlight)
        {
            pt._meshRenderer.sharedMaterial = pt.highlightMaterial;
        }

        return pt;
    }
    public static ControlInfoPoint InstantiateThinCylinder(Vector3 position, float length, Vector3 direction, bool highlight = false)
    {
        GameObject newGo = null;
        if (ThinCylinderPrefab == null)
        {
            ThinCylinderPrefab = Resources.Load(k_ControlPointThinCylinderPath) as GameObject;
        }

        newGo = Instantiate(ThinCylinderPrefab);
        var pt = newGo.GetComponent<ControlInfoPoint>();
        pt.Position = position;
        newGo.transform.SetParent(ConnectToolInfoWorld.Current.transform);
        // The body is moved back along direction by half its length; with direction up and length
        // 2 its centre sits at position minus (0,1,0), and Position then reports that shifted
        // point, not the argument.
        newGo.transform.position = pt.Position - (Quaternion.FromToRotation(Vector3.up, direction) * Vector3.up * length / 2);
        newGo.transform.localScale = new Vector3(newGo.transform.localScale.x, length / 2, newGo.transform.localScale.z);
        newGo.transform.rotation = Quaternion.FromToRotation(Vector3.up, direction);

        if (highlight)
        {
            pt._meshRenderer.sharedMaterial = pt.highlightMaterial;
        }

        return pt;
    }

    public void OnHover(bool isHover)
    {

    }

    /// <summary>
    /// Records this point as the slot's latest; if A and then B are highlighted on slot 1, only B
    /// is cleared by ClearAllHighlight.
    /// </summary>
    public void Highlight(int index = PointingIndex)
    {
        _meshRenderer.sharedMaterial = highlightMaterial;
        prevHighlightedPointDic[index] = this;
        IsHighlight = true;
    }

    public void ClearHighlight()
    {
        if (this.gameObject == null)
        {
            return;
        }
        _meshRenderer.sharedMaterial = defaultMaterial;
        IsHighlight = false;
    }

    public static void ClearAllHighlight()
    {
        // Entries are not removed after clearing, so points stay listed until a later Highlight on
        // the same slot replaces them.
        foreach (var pt in prevHighlightedPointDic.Values.ToList())
        {
            // Unity's overloaded equality makes destroyed objects compare equal to null, so
            // destroyed markers are skipped.
            if (pt != null)
            {
                pt.ClearHighlight();
            }
        }
    }
}
