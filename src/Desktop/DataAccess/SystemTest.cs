using System;

namespace Evtetro.WMS.Desktop.DataAccess
{
    /// <summary>
    /// Server facts returned by Test/Get and shown by the Settings "Test" action.
    /// </summary>
    public class SystemTest
    {
        public string ConnectItVersion { get; set; }
        public string MASVersion { get; set; }
        public string PortalCompanyCount { get; set; }
        public DateTime CurrentDateTime { get; set; }
        public bool Is_x64 { get; set; }
        public int CPUCount { get; set; }
        public string CPU_Usage { get; set; }
        public string Total_Machine_Memory { get; set; }
        public string Available_RAM { get; set; }
    }
}
