/*
 * Supplies employee and department lookups and validations to the desktop client over REST. Each
 * public method creates a URL builder for the current company from DeviceSettings, sets the
 * timeout, and awaits GetResponseAsync without compression. It deserializes the JSON body only
 * when the request completed and returned content; otherwise it returns a freshly created default
 * result. No method here catches exceptions, so anything thrown by the request or the deserializer
 * reaches the caller.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Utilities;
using RestSharp;

namespace Evtetro.WMS.Desktop.Services
{
    public sealed class EmployeeInquiryService : RestSharpPagedService<Employee>
    {
        private bool _isLoadingItems;
        private const int PAGE_SIZE = 500;

        public bool IsLoadingItems
        {
            get { return _isLoadingItems; }
            set { _isLoadingItems = value; }
        }

        // for department
        public async Task<Lookup<DepartmentLookup>> GetDepartmentLookupItems(string filter)
        {
            // Without a completed response with content, this default is returned, carrying
            // whatever RecordList Lookup's constructor gives it.
            var lookup = new Lookup<DepartmentLookup>();
            var recordList = new List<DepartmentLookup>();
            var builder = new DepartmentLookupUrlBuilder(BaseAddress, DeviceSettings.CurrentCompanyCode, filter);
            // 50000 is assigned before every request in this class, so each call uses the same
            // limit regardless of what ran earlier on the instance.
            TIMEOUT_MS = 50000;
            var response = await GetResponseAsync(builder, CompressionRequestMode.None);
            // Both checks are needed: a completed status can still carry no content, and the
            // deserializer is only reached when both hold.
            if (ResponseStatus.Completed == response.ResponseStatus && response.Content != null)
            {
                var deserializer = new RestSharp.Serialization.Json.JsonDeserializer();
                lookup = deserializer.Deserialize<Lookup<DepartmentLookup>>(response);
                if (lookup.RecordList.Count > 0)
                {
                    recordList = lookup.RecordList;
                    lookup.RecordList = recordList;
                }
            }
            return lookup;
        }

        //validate department
        public async Task<ResponseSet> ValidateDepartment(string miscellaneousCode)
        {
            // An empty ResponseSet is returned when the request does not complete or has no
            // content.
            var response = new ResponseSet();
            var builder = new DepartmentValidationUrlBuilder(BaseAddress, DeviceSettings.CurrentCompanyCode, miscellaneousCode);
            TIMEOUT_MS = 50000;
            var httpResponse = await GetResponseAsync(builder, CompressionRequestMode.None);
            if (ResponseStatus.Completed == httpResponse.ResponseStatus && httpResponse.Content != null)
            {
                var deserializer = new RestSharp.Serialization.Json.JsonDeserializer();
                response = deserializer.Deserialize<ResponseSet>(httpResponse);
            }
            return response;
        }

        // this service uses a manual retreival and deserialization solution for populating employee records

        protected override void ProcItems(IEnumerable<Employee> items)
        {
        }

        /// <summary>
        /// Requests one page: currentPage and pageSize go to PagedEmployeeNumberLookupUrlBuilder,
        /// and tranCode is sent as its integer, -1 when not given. For example, page 2 with size
        /// 500 sends currentPage=2 and pageSize=500.
        /// </summary>
        public async Task<Lookup<Employee>> GetEmployeeNumberLookupsAsync(string filter, int currentPage, int pageSize, int tranCode = -1, string filterField = "")
        {
            var recordList = new List<Employee>();
            // The lookup starts with an empty list so callers get a non-null RecordList when the
            // request fails or returns no content.
            var lookup = new Lookup<Employee> { RecordList = recordList };
            var builder = new PagedEmployeeNumberLookupUrlBuilder(BaseAddress, DeviceSettings.CurrentCompanyCode, filter, pageSize, currentPage,
                tranCode);
            TIMEOUT_MS = 50000;
            var response = await GetResponseAsync(builder, CompressionRequestMode.None);
            if (ResponseStatus.Completed == response.ResponseStatus && response.Content != null)
            {
                var deserializer = new RestSharp.Serialization.Json.JsonDeserializer();
                lookup = deserializer.Deserialize<Lookup<Employee>>(response);
                if (lookup.RecordList.Count > 0)
                    recordList = lookup.RecordList;
            }

            return lookup;
        }

        //validate employee number
        public async Task<Lookup<Employee>> ValidateEmployeeNumber(string employeeRecord, ExtensionMethod.TransactionCode tranCode)
        {
            var lookup = new Lookup<Employee>();

            // The transaction code picks which API area validates the employee. For TimeCard or
            // LaborTracking, the current user code is also sent (see
            // EmployeeNumberValidationUrlBuilder).
            var builder = new EmployeeNumberValidationUrlBuilder(BaseAddress, DeviceSettings.CurrentCompanyCode, employeeRecord, tranCode);
            TIMEOUT_MS = 50000;
            var response = await GetResponseAsync(builder, CompressionRequestMode.None);
            if (ResponseStatus.Completed == response.ResponseStatus && response.Content != null)
            {
                var deserializer = new RestSharp.Serialization.Json.JsonDeserializer();
                lookup = deserializer.Deserialize<Lookup<Employee>>(response);
            }
            return lookup;
        }

        // for searching within employee lookup
        public async Task<Lookup<Employee>> GetEmployeeLookupsAsync(string filter)
        {
            var recordList = new List<Employee>();
            var lookup = new Lookup<Employee> { RecordList = recordList };
            // Uses the unpaged EmployeeNumberLookupUrlBuilder, so no page number or page size is
            // sent with the filter.
            var builder = new EmployeeNumberLookupUrlBuilder(BaseAddress, DeviceSettings.CurrentCompanyCode, filter);
            TIMEOUT_MS = 50000;
            var response = await GetResponseAsync(builder, CompressionRequestMode.None);
            if (ResponseStatus.Completed == response.ResponseStatus && response.Content != null)
            {
                var deserializer = new RestSharp.Serialization.Json.JsonDeserializer();
                lookup = deserializer.Deserialize<Lookup<Employee>>(response);
                if (lookup.RecordList.Count > 0)
                    recordList = lookup.RecordList;
            }

            return lookup;
        }
    }

}
