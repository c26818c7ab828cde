/*
 * Declares settable name parts: salutation, first, middle and last names, and suffix.
 */
namespace NorveNex.Framework.Interface
{
    public interface INamedPerson
    {
        string Salutation { get; set; }
        string FirstName { get; set; }
        string MiddleName { get; set; }
        string LastName { get; set; }
        string Suffix { get; set; }
    }
}
