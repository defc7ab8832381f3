/*
 * Holds profiles in one static list shared by all callers; the setter stores the caller's list
 * itself, not a copy.
 */
using System.Collections.Generic;
using Evtetro.WMS.Desktop.DataAccess;

namespace Evtetro.WMS.Desktop.Repositories
{
    public static class ProfileRepository
    {
        private static List<MFProfile> _profiles = new List<MFProfile>();

        public static List<MFProfile> Items
        {
            get { return _profiles; }
            set { _profiles = value; }
        }
    }
}
