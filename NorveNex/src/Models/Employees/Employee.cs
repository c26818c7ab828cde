using System;
using System.Net.Http;
using System.Threading.Tasks;
using NorveNex.Models.Headers;
using NorveNex.Models.Messaging;
using NorveNex.Models.ServiceRequests;
using Realms;

namespace NorveNex.Models.Employees
{
    public class Employee : RealmObject
    {
        [Ignored]
        public Guid? DataExchangeIdentifier
        {
            get => _dataExchangeIdentifier ?? (DataExchangeIdentifierString == null ? (Guid?)null : (_dataExchangeIdentifier = Guid.Parse(DataExchangeIdentifierString)));
            set
            {
                DataExchangeIdentifierString = value?.ToString();
                _dataExchangeIdentifier = value;
            }
        }

        [Ignored]
        private Guid? _dataExchangeIdentifier { get; set; }

        /// <summary>
        ///     Gets or sets the DataExchangeIdentifierString.
        /// </summary>
        /// <value>
        ///     The DataExchangeIdentifierString.
        /// </value>
        [Preserve]
        private string DataExchangeIdentifierString { get; set; }

        [Ignored]
        public Guid? EmployeeID
        {
            get => _employeeID ?? (_employeeID = Guid.Parse(EmployeeIDString)).Value;
            set
            {
                EmployeeIDString = value?.ToString();
                _employeeID = value;
            }
        }

        [Ignored]
        private Guid? _employeeID { get; set; }

        /// <summary>
        ///     Gets or sets the employee identifier.
        /// </summary>
        /// <value>
        ///     The employee identifier string.
        /// </value>
        [PrimaryKey] [Preserve]
        private string EmployeeIDString { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether this instance is deleted.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is deleted; otherwise, <c>false</c>.
        /// </value>
        [Preserve]
        public bool IsDeleted { get; set; }

        /// <summary>
        ///     Gets or sets the employee display name.
        /// </summary>
        /// <value>
        ///     The display name.
        /// </value>
        [Preserve]
        public string DisplayName { get; set; }

        /// <summary>
        ///     Gets or sets the display initials.
        /// </summary>
        /// <value>
        ///     The display initials.
        /// </value>
        [Preserve]
        public string DisplayInitials { get; set; }

        /// <summary>
        ///     Gets or sets the employee salutation or title.
        /// </summary>
        /// <value>
        ///     The salutation.
        /// </value>
        [Preserve]
        public string Salutation { get; set; }

        /// <summary>
        ///     Gets or sets the name of the employee's first name.
        /// </summary>
        /// <value>
        ///     The first name.
        /// </value>
        [Preserve]
        public string FirstName { get; set; }

        /// <summary>
        ///     Gets or sets the name of the employee middle name.
        /// </summary>
        /// <value>
        ///     The middle name for an employee.
        /// </value>
        [Preserve]
        public string MiddleName { get; set; }

        /// <summary>
        ///     Gets or sets the name of the employees last name.
        /// </summary>
        /// <value>
        ///     The name of the last.
        /// </value>
        [Preserve]
        public string LastName { get; set; }

        /// <summary>
        ///     Gets or sets the employee suffix.
        /// </summary>
        /// <value>
        ///     The suffix.
        /// </value>
        [Preserve]
        public string Suffix { get; set; }

        /// <summary>
        ///     Gets or sets the type of the employee.
        /// </summary>
        /// <value>
        ///     The type of the employee.
        /// </value>
        [Preserve]
        public string EmployeeType { get; set; }

        /// <summary>
        ///     Gets or sets the profile image as base64 encoded string for the received employee. 
        /// If null or empty do not show the profile in receiver employees profile image view or listing items .
        /// </summary>
        /// <value>
        ///     The profile image.
        /// </value>
        [Preserve]
        public string EmployeeProfileImage { get; set; }

        /// <summary>
        ///  This Date is set when we send or reply the request.  
        /// </summary>
        [Preserve]
        public string ChangedOn { get; set; }
    }

    public class EmployeeInfoResponse : BaseResponse
    {
        /// <summary>
        ///     Gets or sets the employees.
        /// </summary>
        /// <value>
        ///     The employees.
        /// </value>
        public System.Collections.Generic.IList<Employee> Employees { get; set; }
    }

    public class EmployeeInfoRequest : ServiceRequest, IEmployeeInfoRequest
    {
        Task IEmployeeInfoRequest.GetAndSaveEmployeeInfo(System.Collections.Generic.List<EmployeeInfo> employees, int profileImageHeight, int profileImageWidth) =>
            GetAndSaveEmployeeInfo(employees, profileImageHeight, profileImageWidth);

        /// <summary>
        ///     Specify the service URL to call.
        /// </summary>
        public override string Url => $"{MessagingNorveNex.BaseUrl}/GetEmployeeInfo";

        public override string LogFriendlyUrl => Url;

        /// <summary>
        ///     Gets the HTTP method to be used to request.
        /// </summary>
        /// <value>
        ///     The method.
        /// </value>
        public override System.Net.Http.HttpMethod Method => HttpMethod.Post;

        public override System.Collections.Generic.Dictionary<string, string> Headers
        {
            get
            {
                MessagingNorveNex msgNorveNex = new MessagingNorveNex(MessagingNorveNex.AuthenticationType.JWT);
                return msgNorveNex.Headers;
            }
        }

        public static async Task<EmployeeInfoResponse> GetEmployeeInfo(
            System.Collections.Generic.List<EmployeeInfo> employees, int profileImageHeight, int profileImageWidth)
        {
            var employeeInfoRequest = new EmployeeInfoRequest();

            var payload = new
            {
                RemoteUserDEId = employees[0].DataExchangeIdentifier,
                ProfileImageHeight = profileImageHeight,
                EmployeeIDs = employees,
                ProfileImageWidth = profileImageWidth
            };

            return await ServiceRequestHandler.MakeServiceCall<EmployeeInfoResponse>(employeeInfoRequest, payload);
        }

        public static async Task GetAndSaveEmployeeInfo(System.Collections.Generic.List<EmployeeInfo> employees, int profileImageHeight, int profileImageWidth)
        {
            if (employees.Count == 0) return;

            var employeeInfoResponse = await GetEmployeeInfo(employees, profileImageHeight, profileImageWidth);

            if (employeeInfoResponse.Employees != null)
            {
                foreach (var employee in employeeInfoResponse.Employees)
                {
                    RealmManager.AddOrUpdate(employee);

                    if (!string.IsNullOrEmpty(employee.EmployeeProfileImage))
                    {
                        byte[] bytes = Convert.FromBase64String(employee.EmployeeProfileImage);
                        string filePath = $"{employee.EmployeeID.ToString()}.png";
                        string imagePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), filePath);
                        System.IO.File.WriteAllBytes(imagePath, bytes);
                    }
                }
            }
        }
    }
}
