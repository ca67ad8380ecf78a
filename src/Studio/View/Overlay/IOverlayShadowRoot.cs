/*
 * Creates overlay shadows (default depth 10000, no tag, shadow colour off) and destroys all of
 * them.
 */
namespace Studio.View.Overlay
{
  public interface IOverlayShadowRoot
  {
    bool HasAtLeastOneOverlayShadowPanel { get; }
    
    IOverlayShadow Create(int depth = 10000, string tag = null, bool enableShadowColor = false);
    void DestroyAll();
  }
}
