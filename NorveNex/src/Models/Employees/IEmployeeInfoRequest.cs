/*
 * Contract for fetching employee information and saving it, given the requested profile image
 * height and width.
 */
using NorveNex.Models.Messaging;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NorveNex.Models.Employees
{
    public interface IEmployeeInfoRequest
    {
        Task GetAndSaveEmployeeInfo(List<EmployeeInfo> employees, int profileImageHeight, int profileImageWidth);
    }
}
