/*
 * Builds the request for a sequence suffix keyed by work ticket number. The company code comes
 * from the caller and fills the path.
 */
using System.Collections.Specialized;

namespace Evtetro.WMS.Desktop.Services
{
	public sealed class ItemSequenceSuffixUrlBuilder:UriBuilderBase
	{
		private const string PATH_PATT = "api/MakeToStock/{0}/GetSequenceSuffix";
		private readonly string companyCode;
		private readonly string itemCode;
		private readonly string workTicketNumber;
		
		/// <summary>
		/// There are no assertions here, so a blank company code leaves an empty segment in the
		/// path instead of being rejected.
		/// </summary>
		public ItemSequenceSuffixUrlBuilder(string webAddres, string companyCode, string workTicketNumber):base(webAddres)
		{
			this.companyCode = companyCode;
			this.workTicketNumber = workTicketNumber;
			_path = string.Format(PATH_PATT, this.companyCode);
			
		}
		
		protected override NameValueCollection GetParameters()
		{
			var nameValueCollection = new NameValueCollection();
			// A null ticket number becomes an empty string, so the workTicketNumber key is always
			// present.
			nameValueCollection.Add("workTicketNumber", workTicketNumber ?? string.Empty);
			
			return nameValueCollection;
		}
	}
}
