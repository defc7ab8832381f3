/*
 * Carries one labour entry with work ticket, department, times, status and quantity. It can also
 * hold break periods, given as tick offsets from midnight, which BreakTime and BreakTimeExtended
 * turn into clock times.
 */
using System;
using System.Collections.Generic;

namespace Evtetro.WMS.Desktop.DataAccess
{
    public sealed class PopulateLaborEntryItem : PopulateItem
    {
        public string SONumber { get; set; }
        public string WTNumber { get; set; }
        public string WTStep { get; set; }
        public string DepartmentNo { get; set; }
        public string EmpDepartmentNo { get; set; }
        public string EmpCrewNum { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string TotalTime { get; set; }
        public decimal QtyCompleted { get; set; }
        public string StatusCode { get; set; }
        public string ActivityCode { get; set; }
        public string WorkCenter { get; set; }
        public string Comment { get; set; }

        public bool AllowBreakTimeSplit
        {
            // True only when BreakTimeList is non-null and holds at least one break.
            get { return BreakTimeList != null && BreakTimeList.Count > 0; }
        }

        public List<BreakTime> BreakTimeList { get; set; }

        public EvtetroApplication.LaborTimeDilutions LaborTimeDilution { get; set; }
    }

    public class BreakTime
    {
        public DateTime Date { get; set; }
        /// <summary>
        /// Begin and End are ticks after midnight of Date, with Date's own time of day dropped.
        /// 324,000,000,000 ticks (9 hours) gives 09:00, and offsets of a day or more roll into the
        /// following days.
        /// </summary>
        public DateTime BeginTime { get { return new DateTime(Date.Year, Date.Month, Date.Day).AddTicks(Begin); } }

        public DateTime EndTime { get { return new DateTime(Date.Year, Date.Month, Date.Day).AddTicks(End); } }

        public long Begin { get; set; }
        public long End { get; set; }
    }

    /// <summary>
    /// Works like BreakTime but with separate begin and end dates, so a break can start before
    /// midnight and end on the next day.
    /// </summary>
    public class BreakTimeExtended
    {
        public DateTime BeginDate { get; set; }
        public DateTime BeginTime { get { return new DateTime(BeginDate.Year, BeginDate.Month, BeginDate.Day).AddTicks(Begin); } }

        public DateTime EndDate { get; set; }
        public DateTime EndTime
        {
            get { return new DateTime(EndDate.Year, EndDate.Month, EndDate.Day).AddTicks(End); }
        }

        public long Begin { get; set; }
        public long End { get; set; }
    }
}
