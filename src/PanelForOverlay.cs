/*
 * Keeps a static handle to the overlay panel and stacks shadow sprites stretched over it. Each
 * ShowShadow adds one sprite and each HideShadow destroys the oldest. IsShowingShadow tracks only
 * the most recent call.
 */
using UnityEngine;

public class PanelForOverlay : MonoBehaviour
{
    /// <summary>
    /// Start sets it and OnDestroy clears it, and both static methods return early while it is
    /// null.
    /// </summary>
    public static PanelForOverlay Current;

    /// <summary>
    /// Loaded from Resources once and then shared by every panel.
    /// </summary>
    public static GameObject Prefab_Shadow;

 
    private System.Collections.Generic.Queue<GameObject> m_GameObjectQueue_shadows;

    void Start()
    {
     Current = this;
     m_GameObjectQueue_shadows = new System.Collections.Generic.Queue<GameObject>();
  
     if (Prefab_Shadow == null)
      Prefab_Shadow = Resources.Load("UI Elements/shadow") as GameObject;
    }
    
    private void OnDestroy()
    {
        Current = null;
    }
    
    public static bool IsShowingShadow
    {
        get;
        set;
    }

    public static void ShowShadow()
    {
     if (Current == null) return;
     
     if (Prefab_Shadow != null)
     {
      GameObject g = GameObject.Instantiate(Prefab_Shadow);
      g.transform.SetParent(PanelForOverlay.Current.transform);
      g.transform.localScale = Vector3.one;
      var uiSprite = g.GetComponent<UISprite>();
      // Anchors all four edges to the panel with zero offsets, so the shadow covers the whole
      // panel and follows its size each update.
      uiSprite.leftAnchor.target = uiSprite.rightAnchor.target =  uiSprite.topAnchor.target = uiSprite.bottomAnchor.target = PanelForOverlay.Current.transform;
      uiSprite.updateAnchors = UIRect.AnchorUpdate.OnUpdate;
      uiSprite.rightAnchor.absolute = uiSprite.leftAnchor.absolute = 0;
      uiSprite.topAnchor.absolute = uiSprite.bottomAnchor.absolute = 0;
      
      PanelForOverlay.Current.m_GameObjectQueue_shadows.Enqueue(g);
     }

     IsShowingShadow = true;
    }

    public static void HideShadow()
    {
     if (Current == null) return;
     
     if (PanelForOverlay.Current.m_GameObjectQueue_shadows.Count != 0)
     {
      // With several shadows shown, each call removes one in first-in order. The flag below turns
      // false even when others remain.
      Destroy(PanelForOverlay.Current.m_GameObjectQueue_shadows.Dequeue());
     }

     IsShowingShadow = false;
    }
}
