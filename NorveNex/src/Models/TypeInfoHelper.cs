using System.Reflection;

namespace NorveNex.Models
{
    /// <summary>
    /// The type information a Realm model hands to Xamarin.Forms bindings (IReflectableType.GetTypeInfo).
    /// </summary>
    public static class TypeInfoHelper
    {
        public static TypeInfo GetInfo<T>()
        {
            return typeof(T).GetTypeInfo();
        }
    }
}
