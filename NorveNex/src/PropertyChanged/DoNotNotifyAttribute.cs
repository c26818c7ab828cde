/*
 * Marker attribute carrying no data; only its name and namespace identify it.
 */
namespace PropertyChanged
{
    internal sealed class DoNotNotifyAttribute : System.Attribute
    {
        public DoNotNotifyAttribute()
        {
        }
    }
}
