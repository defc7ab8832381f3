/*
 * Holds one work-ticket step being worked, with start and end times as strings and a ToString
 * label whose shape depends on the configured Sage version.
 */
using System;
using Evtetro.WMS.Desktop.Services;

namespace Evtetro.WMS.Desktop.DataAccess
{
	public class DelWorkTicketLookup
	{
		public string ID { get; set; }
		public string UserID { get; set; }
		public string HeaderKey { get; set; }
		public string DetailKey { get; set; }
		public string DepartmentNumber { get; set; }
		public string WTNumber { get; set; }
		public string WTStep { get; set; }
		public string ActivityCode { get; set; }
		public string WorkCenter { get; set; }
		public string StatusCode { get; set; }
		public string SalesOrderNo { get; set; }
		public decimal QtyCompleted { get; set; }
		public string StartDateTime { get; set; }
        public string EndDateTime { get; set; }
        public string Comment { get; set; }

        public bool HasTrackOut { get {
                // Parses EndDateTime with the current culture rather than en-US. A non-empty
                // string that cannot be parsed throws instead of reading as no track-out.
                return !EndDateTime.IsNullOrEmpty() && DateTime.Parse(EndDateTime).CompareTo(DateTime.MinValue) != 0;
            } }
		public decimal HoursWorked { get; set; }

	    public override string ToString()
	    {
            // Version 6.1 or later gives "WTNumber-WTStep"; earlier versions prefix the sales
            // order, as "SalesOrderNo-WTNumber-WTStep".
            if (DeviceSettings.Setup.SageVersion.VersionToDouble() >= 6.1)
	        {
	            return WTNumber + "-" + WTStep;
	        }
            return SalesOrderNo + "-" + WTNumber + "-" + WTStep;
	    }

	}
}
