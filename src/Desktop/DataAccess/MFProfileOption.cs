namespace Evtetro.WMS.Desktop.DataAccess
{
	/// <summary>
	/// Mobile Field profile options
	/// </summary>
	public class MFProfileOption : IBusinessStringEntity
	{
		public string ID {get; set;}

		public string CompanyCode {get; set;}
		
		public int OptionId {get; set;}

		/// <summary>
		/// Null to all else assigned
		/// </summary>
		public int? CustomerProfileId {get; set;}

		/// <summary>
		/// HasOptionKey matches this name without regard to case. The presence of the option alone
		/// turns its switch on.
		/// </summary>
		public string KeyName { get; set; }
		public string Name { get; set; }
		public string SectionId { get; set; }
		public string Description { get; set; }
		public bool ACSOnly { get; set; }

		public string CustomerKeyName { get; set; }
	}
}
