using System;

namespace Evtetro.WMS.Desktop.DataAccess
{
    /// <summary>
    /// As an IBusinessStringEntity, a warehouse list can be walked with VirtualListEnumerator.
    /// </summary>
    public class Warehouse : IBusinessStringEntity
    {
        #region Member Variables

        private string _description;

        #endregion

        /// <summary>
        /// Required by the serialize
        /// </summary>
        public Warehouse() { }

        /// <summary>
        /// This is the system ID that contains to the ERPCode
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Perspective system code. 
        /// This is identify the warehouse from EPR Code to GUID system ID
        /// </summary>
        public string ERPCode { get; set; }
        public string Name { get; set; }
        public string Description
        {
            // Falls back to Name only when no description was set. An empty string that was set is
            // returned as empty.
            get { return _description ?? Name; }
            set { _description = value;}
        }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string CountryCode { get; set; }
        public string TelephoneNo { get; set; }
        public string TelephoneExt { get; set; }
        public string ContactName { get; set; }
        public string PostToGLSubAcct { get; set; }
        public string CompanyCode { get; set; }
        public string CompanyERPCode { get; set; }
        public DateTime DateUpdated { get; set; }
        public double TimeUpdated { get; set; }
        public bool IsEnable { get; set; }
        public bool IsMultiBin { get; set; }
        /// <summary>
        /// The receiving location bin number.
        /// </summary>
        public string POBinLocation { get; set; }
        /// <summary>
        /// The default staging location (aka show room) bin number to put your allocated merchandise on a sales order.
        /// </summary>
        public string SOBinLocation { get; set; }

        /// <summary>
        /// ERPCode "001", a multi-bin warehouse and Description "Main" give "001 | (MB) Main".
        /// Without multi-bin this is "001 | Main". A null ERPCode shows as empty.
        /// </summary>
        public string DisplayDescription
        {
            get
            {
                return string.Format("{0} | {1}{2}", ERPCode, 
                                                        (IsMultiBin) ? "(MB) " : "",
                                                        Description);
            }
        }
    }
}
