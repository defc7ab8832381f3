/*
 * Process-wide static list of MFUser records; the setter swaps the whole list and the getter
 * returns it live.
 */
using Evtetro.WMS.Desktop.DataAccess;
using System.Collections.Generic;

namespace Evtetro.WMS.Desktop.Repositories
{
    public static class UserRepository
    {
        private static List<MFUser> _users = new List<MFUser>();

        public static List<MFUser> Items
        {
            get { return _users; }
            set { _users = value; }
        }
    }
}
