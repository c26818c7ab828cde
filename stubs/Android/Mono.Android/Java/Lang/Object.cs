// Stand-in for Java.Lang.Object, the base of every Java-side type.
namespace Java.Lang
{
    public class Object : System.IDisposable
    {
        public virtual void Dispose() => Dispose(true);

        protected virtual void Dispose(bool disposing) { }
    }
}
