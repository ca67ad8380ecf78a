/*
 * Holds the scale tool's eight handle transforms and wraps each in a ScaleHandle keyed by its
 * transform, which lets ScaleTool map a raycast hit to a handle. UpdateHandleTransforms sizes the
 * handles and places them on the target's corners and edge midpoints. A handle swaps between the
 * default and hover materials whenever its hover state changes.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScaleToolControl : MonoBehaviour
{
    [SerializeField] Transform _handleTR;
    [SerializeField] Transform _handleBR;
    [SerializeField] Transform _handleTL;
    [SerializeField] Transform _handleBL;

    [SerializeField] Transform _handleT;
    [SerializeField] Transform _handleB;
    [SerializeField] Transform _handleR;
    [SerializeField] Transform _handleL;

    [SerializeField] Material _defaultMaterial;
    [SerializeField] Material _hoverMaterial;

    public readonly Dictionary<Transform, ScaleHandle> Handles = new Dictionary<Transform, ScaleHandle>();

    public Material DefaultMaterial { get { return _defaultMaterial; } }
    public Material HoverMaterial { get { return _hoverMaterial; } }

    void Awake()
    {
        // Offsets are unit signs in the local x/y plane: two nonzero components for corners and
        // one for edges. The z component is always 0, so every handle stays in that plane.
        Handles.Add(_handleTR, new ScaleHandle(_handleTR, new Vector3(1, 1), this));
        Handles.Add(_handleBR, new ScaleHandle(_handleBR, new Vector3(1, -1), this));
        Handles.Add(_handleTL, new ScaleHandle(_handleTL, new Vector3(-1, 1), this));
        Handles.Add(_handleBL, new ScaleHandle(_handleBL, new Vector3(-1, -1), this));
        Handles.Add(_handleT, new ScaleHandle(_handleT, new Vector3(0, 1), this));
        Handles.Add(_handleB, new ScaleHandle(_handleB, new Vector3(0, -1), this));
        Handles.Add(_handleR, new ScaleHandle(_handleR, new Vector3(1, 0), this));
        Handles.Add(_handleL, new ScaleHandle(_handleL, new Vector3(-1, 0), this));
    }

    public void UpdateHandleTransforms(float handleScale, Vector3 extents)
    {
        Vector3 localScale = Vector3.one * handleScale;

        foreach (var(_, handle) in Handles)
        {
            handle.Transform.localScale = localScale;
            // Example: extents (1,2,0.5) and offset (1,-1,0) put the BR handle at (1,-2,0).
            handle.Transform.localPosition = Vector3.Scale(extents, handle.DefaultOffset);
        }
    }
}

public class ScaleHandle
{
    public readonly Transform Transform;
    public readonly Vector3 DefaultOffset;

    private ScaleToolControl _control;
    private MeshRenderer _meshRenderer;
    private bool _hovered;

    public bool Hovered
    {
        get
        {
            return _hovered;
        }
        set
        {
            // Unchanged values return early, so the material is not reassigned on repeated hover
            // updates.
            if (_hovered == value)
            {
                return;
            }

            _hovered = value;
            _meshRenderer.material =  value ? _control.HoverMaterial : _control.DefaultMaterial;
        }
    }

    public ScaleHandle(Transform transform, Vector3 defaultOffset, ScaleToolControl control)
    {
        this.Transform = transform;
        this.DefaultOffset = defaultOffset;
        this._control = control;

        // Each handle object must carry a MeshRenderer, because the Hovered setter uses it without
        // a check.
        this._meshRenderer = transform.GetComponent<MeshRenderer>();
    }
}
