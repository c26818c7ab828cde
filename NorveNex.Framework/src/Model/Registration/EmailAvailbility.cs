/*
 * Reports whether an email is available; HasNorveNex is nullable, so it can stay unknown.
 */
namespace NorveNex.Framework.Model.Registration
{
    public class EmailAvailbility
    {
        public bool Available { get; set; }
        public bool? HasNorveNex { get; set; }
    }
}
