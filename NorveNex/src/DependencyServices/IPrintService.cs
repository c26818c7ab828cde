/*
 * Contract that prints a Xamarin.Forms View under a given file name.
 */
using Xamarin.Forms;

namespace NorveNex.DependencyServices
{
    public interface IPrintService
    {
        void Print(string FileName, View view);
    }
}
