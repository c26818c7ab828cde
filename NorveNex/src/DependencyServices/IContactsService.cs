/*
 * Contract saving a name, call number, extension and text number to contacts.
 */
namespace NorveNex.DependencyServices
{
    public interface IContactsService
    {
        void SaveToContacts(string name, string callNumber, string extension, string textNumber);
    }
}
