/*
 * Routes the untyped CopyInto to a typed override, so copying succeeds only when the destination
 * is the same connector class.
 */
namespace Studio.Connectivity
{
    public abstract class Connectivity<T> : Connectivity, Common.ICopier<T> where T : Connectivity<T>
    {
        public sealed override bool CopyInto(IConnectivity destination)
        {
            T conn = destination as T;
            return conn != null && CopyInto(conn);
        }
        public virtual bool CopyInto(T destination)
        {
            return base.CopyInto(destination);
        }
    }
}
