// The start's stand-in for the ruler's prefabs (RulerTool.cs loads them by path): the prefab files
// are not shipped, so each is made here with just the children and components the ruler looks up.
using UnityEngine;

namespace Studio.Start
{
    public static class BuildModeRuler
    {
        public static void Build()
        {
            Prefabs.Built["RulerTool/Ruler Tool Panel"] = Panel;
            Prefabs.Built["RulerTool/RulerToolControl"] = Control;
            EngineLoop.AfterLateUpdate -= LogRuler;
            EngineLoop.AfterLateUpdate += LogRuler;
        }

        /// <summary>The panel over the viewport: the ruler as its first child, with the distance label.</summary>
        private static void Panel(GameObject root)
        {
            root.AddComponent<UIPanel>();
            var ruler = Prefabs.Child(root, "RulerTool");
            ruler.AddComponent<RulerTool>();
            Prefabs.Child(ruler, "Label").AddComponent<UILabel>();
        }

        /// <summary>The markers in the world: the cube at the start point, the arrow head and its shaft.</summary>
        private static void Control(GameObject root)
        {
            foreach (var name in new[] { "FromCube", "Arrow", "ArrowCylinder" })
            {
                Prefabs.Child(root, name);
            }
        }

        private static string s_LastRuler;

        /// <summary>The player's log of a measured distance: its two ends and the label shown.</summary>
        private static void LogRuler()
        {
            if (!RulerTool.IsInstantiated || RulerTool.Instace.State != RulerTool.RulerStateT.StandBy)
            {
                s_LastRuler = null;
                return;
            }
            var ruler = RulerTool.Instace;
            var text = $"[start] ruler from {ruler.FromPosInWorld} to {ruler.ToPosInWorld}: {ruler.transform.Find("Label").GetComponent<UILabel>().text}";
            if (text != s_LastRuler)
            {
                s_LastRuler = text;
                Debug.Log(text);
            }
        }
    }
}
