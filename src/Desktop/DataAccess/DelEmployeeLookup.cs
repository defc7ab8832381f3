/*
 * Holds an employee's clock-in and clock-out, with the en-US formatted StartDateTime and
 * EndDateTime strings as the only real storage. StartDate, StartTime, EndDate and EndTime parse
 * those strings on every read. Each setter rebuilds the whole string from its own part plus the
 * other part read back from the string, so the date and time halves of one moment can be set
 * independently. Seconds are always written as zero. An empty or unparsable string reads as
 * DateTime.MinValue or a zero TimeSpan because parse errors are swallowed.
 */
using System;
using System.Globalization;

namespace Evtetro.WMS.Desktop.DataAccess
{
	public class DelEmployeeLookup
	{
	    /// <summary>
	    /// These are scratch fields only. Each getter overwrites its field before returning, so a
	    /// value written by a setter is never read back from here.
	    /// </summary>
	    private DateTime _startD;


	    private DateTime _endD;

	    private TimeSpan _startT;

	    private TimeSpan _endT;

		public string ID { get; set; }
		public string UserId { get; set; }
		public string HeaderKey { get; set; }
		public string DetailKey { get; set; }
		public string DepartmentNumber { get; set; }
		public string EmployeeNumber { get; set; }
		public string EmployeeFirstName { get; set; }
		public string EmployeeLastName { get; set; }
        public string StartDateTime { get; set; }
        public string EndDateTime { get; set; }
	    
        public DateTime StartDate
	    {
	        get
	        {
	            try
	            {
	                _startD = DateTime.MinValue;
	                if (!StartDateTime.IsNullOrEmpty())
	                {
	                    _startD = DateTime.Parse(StartDateTime, new CultureInfo("en-US"));
	                }
	            }
	            catch (Exception)
	            {
	            }
                
	            return _startD;
	        }
	        set
	        {
	            _startD = value;
	            // Keeps the time of day already in StartDateTime and replaces only the day,
	            // discarding any time carried in value. With an empty string the time part becomes
	            // 00:00.
	            StartDateTime = new DateTime(value.Year, value.Month, value.Day, StartTime.Hours, StartTime.Minutes, 0).ToString(new CultureInfo("en-US"));
	        }
	    }

        public DateTime EndDate
        {
            get
            {
                try
                {
                    _endD = DateTime.MinValue;
                    if (!EndDateTime.IsNullOrEmpty())
                    {
                        _endD = DateTime.Parse(EndDateTime, new CultureInfo("en-US"));
                    }
                }
                catch (Exception)
                {
                }
                
                
                return _endD;
            }
            set
            {
                _endD = value;
                EndDateTime = new DateTime(value.Year, value.Month, value.Day,  EndTime.Hours, EndTime.Minutes, 0).ToString(new CultureInfo("en-US"));
            }
        }


        public TimeSpan StartTime
        {
            get
            {
                _startT = new TimeSpan(0, 0, 0);
                
                try
                {
                    if (!StartDateTime.IsNullOrEmpty())
                    {
                        var d = DateTime.Parse(StartDateTime, new CultureInfo("en-US"));
                        _startT = new TimeSpan(d.Hour, d.Minute, 0);
                    }
                }
                catch (Exception)
                {
                }
                return _startT;
            }
            set
            {
                _startT = value;
                // Example: on an empty record, setting StartTime to 14:45 writes 1 January of year
                // 1 at 14:45, because StartDate reads MinValue. Setting StartDate afterwards keeps
                // 14:45, so the two setters can run in either order.
                StartDateTime = new DateTime(StartDate.Year, StartDate.Month, StartDate.Day, value.Hours, value.Minutes, 0).ToString(new CultureInfo("en-US"));
            }
        }

        public TimeSpan EndTime
        {
            get
            {
                _endT = new TimeSpan(0, 0, 0);
                try
                {
                    if (!EndDateTime.IsNullOrEmpty())
                    {
                        var d = DateTime.Parse(EndDateTime, new CultureInfo("en-US"));
                        _endT = new TimeSpan(d.Hour, d.Minute, 0);
                    }
                }
                catch (Exception)
                {
                }
                return _endT;
            }
            set
            {
                _endT = value;
                EndDateTime = new DateTime(EndDate.Year, EndDate.Month, EndDate.Day, value.Hours, value.Minutes, 0).ToString(new CultureInfo("en-US"));
            }
        }

        /// <summary>
        /// False while EndDateTime is empty or unparsable, because EndDate then reads MinValue. A
        /// real clock-out time makes it true.
        /// </summary>
        public bool HasTrackOut { get { return EndDate.CompareTo(DateTime.MinValue) != 0; } }
        public decimal HoursWorked { get; set; }
        public int LineCount { get; set; }

	    public bool IsEmpty
	    {
	        get { return EmployeeFirstName.IsNullOrEmpty() && EmployeeLastName.IsNullOrEmpty(); }
	    }

	    public override string ToString()
	    {
	        return DepartmentNumber + "-" + EmployeeNumber;
	    }

	}
}
