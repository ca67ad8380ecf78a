/*
 * Lets handlers subscribe and unsubscribe by event payload type; each handler returns a bool.
 */
namespace Studio.View.Utility
{
  public delegate bool ViewEventHandler<T>(ViewEvent<T> evt);

  public interface IViewEventProducer
  {
    void Subscribe<T>(ViewEventHandler<T> handler);
    void Unsubscribe<T>(ViewEventHandler<T> handler);
  }
}
