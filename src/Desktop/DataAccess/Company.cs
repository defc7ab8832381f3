/*
 * Holds one company's settings as a flat entity for SQLite storage. Its only behaviour is
 * GetAppModuleName, which turns the ApplicationModule value into display text.
 */
using SQLite;

namespace Evtetro.WMS.Desktop.DataAccess
{
	/// <summary>
	/// Entity model to provide information about a Company
	/// </summary>
	public class Company : IBusinessStringEntity
	{
        public Company () { }

		public string ID { get; set; }
		public string CompanyCode { get; set; }
		public string ERPCode { get; set; }
		public string Name { get; set; }
		public string ERPType { get; set; }
		public string Address1 { get; set; }
		public string Address2 { get; set; }
		public string Address3 { get; set; }
		public string Address4 { get; set; }
		public string Phone { get; set; }
		public string Fax { get; set; }
		public string CompanyUrl { get; set; }
        public string MultiBinType { get; set; }

		/// <summary>
		/// Excluded from the SQLite table, so PalletSetup is neither saved nor loaded with the row
		/// and must be filled in separately after a read.
		/// </summary>
		[SQLite.Ignore]
		public PalletSetup PalletSetup { get; set; }

		public int NumberOfDecimalPlacesInQty { get; set; }
        
        public bool ExternalAccessDenied { get; set; }

        public bool IntegrateJobCost { get; set; }

        public virtual bool EnableSOSyncForWarehouse { get; set; }
        public virtual bool EnablePOSyncForWarehouse { get; set; }
        public virtual bool EnableBinSyncForWarehouse { get; set; }
        public virtual bool EnableItemSyncForWarehouse { get; set; }


        public virtual bool HasIntegratedJobOps { get; set; }
        public virtual AppModule ApplicationModule { get; set; }
        public virtual bool IsAppModuleActivated { get; set; }


        /// <summary>
        /// Returns "Job Ops" or "Production Management" for those two modules and falls back to
        /// "Manufacturing" for every other AppModule value, so a new enum member shows as
        /// Manufacturing until a branch is added for it.
        /// </summary>
        public virtual string GetAppModuleName()
        {
            var appModuleText = "Manufacturing";
            if (ApplicationModule == AppModule.JobOps) { appModuleText = "Job Ops"; }
            else if (ApplicationModule == AppModule.ProductionManagement) { appModuleText = "Production Management"; }

            return appModuleText;
        }

        public string SetInOutTimeFromDirectTime { get; set; }
	}
}
