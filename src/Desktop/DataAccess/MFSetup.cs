using System.Collections.Generic;

namespace Evtetro.WMS.Desktop.DataAccess
{
	/// <summary>
	/// Member object from web
	/// </summary>
	public class MFSetup
	{
		#region Constructor

		/// <summary>
		/// Only Users and Devices are created here. Companies, Warehouses and Modifications stay
		/// null until assigned.
		/// </summary>
		public MFSetup()
		{
			Users = new List<MFUser>();
			Devices = new List<PortalDevice>();
		}

		#endregion Constructor

		#region Properties

		//All companies for this user
		public List<Company> Companies { get; set; }

		//All users for this customer
		public List<MFUser> Users { get; set; }

		//All warehouses for this customer
		public List<Warehouse> Warehouses { get; set; }

		public int CustomerId { get; set; }

		public virtual string CustomerCode { get; set; }
		
		public List<Modification> Modifications { get; set; }

		//Member errors
		public string ErrorDescription { get; set; }

		/// <summary>
		/// True when the setup has no users. If Users is later set to null, this throws.
		/// </summary>
		public bool IsEmpty { get { return (Users.Count == 0); } }

		public string MessageForUser { get; set; }

		public virtual bool UseOfflineMode { get; set; }
		
		public bool EnableLogging { get; set; }

		public bool EnableSync100 { get; set; }

		public List<PortalDevice> Devices { get; set; }

		public bool IsEnterprise { get; set; }

		public string SageVersion { get; set; }

		#endregion Properties
	}
}
