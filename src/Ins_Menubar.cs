/*
 * Enables the Arrange and View colliders and shows their widgets at full alpha only in page design
 * mode. In any other mode it disables the colliders and dims the widgets to half alpha.
 */
using UnityEngine;

public class Ins_Menubar : MonoBehaviour
{
    public Collider m_Collider_Arrange;
    public Collider m_Collider_View;
    public UIWidget m_Widget_Arrange;
    public UIWidget m_Widget_View;

    void Start()
    {
        // Applies the state once before the first frame.
        Update();
    }

    void Update()
    {
        // With no mode manager yet, the colliders and widgets keep their current state.
        if (InstructionModeUIManager.Current == null)
        {
            return;
        }

        if (InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.PageDesign)
        {
            m_Collider_Arrange.enabled = true;
            m_Collider_View.enabled = true;
            m_Widget_Arrange.alpha = 1.0f;
            m_Widget_View.alpha = 1.0f;
        }
        else
        {
            m_Collider_Arrange.enabled = false;
            m_Collider_View.enabled = false;
            m_Widget_Arrange.alpha = 0.5f;
            m_Widget_View.alpha = 0.5f;
        }
    }
}
