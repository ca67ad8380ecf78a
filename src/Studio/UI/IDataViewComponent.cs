/*
 * Contract for a view component that holds one readable and writable data value.
 */
namespace Studio.UI
{
    public interface IDataViewComponent<T>
    {
        T Data { get; set; }
    }
}
