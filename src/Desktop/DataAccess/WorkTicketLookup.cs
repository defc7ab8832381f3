/*
 * Splits a scanned work ticket string into sales order, ticket and step parts, and formats them
 * back. The constructor picks the parser by module: Parse for JobOps, with fixed widths of 7, 3
 * and 3, and Parse2019 for ProductionManagement, with up to 12 and 6 characters and no sales
 * order. ToString follows the current company's module, not the module used for parsing. Several
 * rejections raise ArgumentException with a message that starts with the profile's work ticket
 * label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtetro.WMS.Desktop.Services;

namespace Evtetro.WMS.Desktop.DataAccess
{
	/// <summary>
	/// Work ticket split from scans
	/// formatted as (sales order)-(wt)-(step)
	/// </summary>
	public sealed class WorkTicketLookup
	{
		#region Constructor

		public WorkTicketLookup()
		{
		}

		/// <summary>
		/// Input flagged by IsNullOrEmpty throws ArgumentNullException before any parsing; a module
		/// other than the two handled throws ArgumentException.
		/// </summary>
		public WorkTicketLookup(string workTicket, bool useWTStep, AppModule appModule)
		{
			if (workTicket.IsNullOrEmpty())
			{
				throw new ArgumentNullException("workTicket");
			}

			if (appModule == AppModule.ProductionManagement)
			{
				Parse2019(workTicket, useWTStep);
			}
			else if (appModule == AppModule.JobOps)
			{
				Parse(workTicket, useWTStep);
			}
			else
			{
				throw new ArgumentException(DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel 
					+ " information is not correct", "appModule");
			}
		}

		#endregion Constructor

		#region Properties

		public string SalesOrderNo { get; set; }
		public string WTNumber { get; set; }
		public string WTStep { get; set; }
		public string ParentItemCode { get; set; }

		/// <summary>
		/// ProductionManagement gives WTNumber or WTNumber-WTStep; JobOps gives
		/// SalesOrderNo-WTNumber, with -WTStep appended when present; any other module gives an
		/// empty string. Under JobOps, order 12345, ticket 001 and step 002 give 12345-001-002.
		/// </summary>
		public override string ToString()
		{
			string _workTicket = string.Empty;
			if (DeviceSettings.CurrentCompany.ApplicationModule == AppModule.ProductionManagement)
			{
				if (WTStep.IsNullOrEmpty())
				{
					_workTicket = WTNumber;
				}
				else
				{
					_workTicket = string.Format("{0}-{1}", WTNumber, WTStep);
				}
			}
			else if (DeviceSettings.CurrentCompany.ApplicationModule == AppModule.JobOps)
			{
				_workTicket = string.Format("{0}-{1}", SalesOrderNo, WTNumber);
				if (!WTStep.IsNullOrEmpty())
				{
					_workTicket += string.Format("-{0}", WTStep); 
				}
			}
			return _workTicket;
		}

		#endregion Properties

		#region Helpers

		/// <summary>
		/// In dashed forms the first part is left-padded with spaces to 7 characters and the later
		/// parts must be exactly 3, so 12345-001-002 gives order 12345, ticket 001, step 002. Parts
		/// of other lengths leave every property unset without an exception. A scan without dashes
		/// of 7 to 13 characters is cut from the right: with useWTStep, 1234567001002 gives step
		/// 002, ticket 001, order 1234567.
		/// </summary>
		private void Parse(string workTicket, bool useWTStep)
		{
			string[] wta = workTicket.Split('-');
			if (wta.Length == 3)
			{
				if (wta[0].Length < 7)
				{
					wta[0] = wta[0].PadLeft(7, ' ');
				}
				if (wta[0].Length == 7 && wta[1].Length == 3 && wta[2].Length == 3)
				{
					this.SalesOrderNo = wta[0].Trim();
					this.WTNumber = wta[1];
					this.WTStep = wta[2];
				}
			}
			else if (wta.Length == 2)
			{
				if (wta[0].Length < 7)
				{
					wta[0] = wta[0].PadLeft(7, ' ');
				}
				if (wta[0].Length == 7 && wta[1].Length == 3)
				{
					this.SalesOrderNo = wta[0].Trim();
					this.WTNumber = wta[1];
				}
			}
			else if (wta.Length == 1)
			{
				if (workTicket.Length >= 7 && workTicket.Length <= 13)
				{
					if (useWTStep)
					{
						this.WTStep = workTicket.Substring(workTicket.Length - 3, 3);
						this.WTNumber = workTicket.Substring(workTicket.Length - 6, 3);
						this.SalesOrderNo = workTicket.Substring(0, workTicket.Length - 6);
					}
					else
					{
						this.WTStep = string.Empty;
						this.WTNumber = workTicket.Substring(workTicket.Length - 3, 3);
						this.SalesOrderNo = workTicket.Substring(0, workTicket.Length - 3);
					}
				}
				else
				{
					throw new ArgumentException(DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel + " information is not correct", "workTicket");
				}
			}
			else
			{
				throw new ArgumentException(DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel + " information is not correct", "workTicket");
			}
		}

		/// <summary>
		/// With one dash the ticket is padded to 12 and the step to 6 characters, then both are
		/// trimmed, so 1234-10 gives ticket 1234 and step 10; longer parts leave both unset.
		/// Without a dash and with useWTStep, 8 to 19 characters are needed and the last 6 are the
		/// step, so 1234000010 gives ticket 1234 and step 000010. Without useWTStep, 1 to 12
		/// characters become the ticket alone.
		/// </summary>
		private void Parse2019(string workTicket, bool useWTStep)
		{
			string[] wta = workTicket.Split('-');
			if (wta.Length == 2)
			{
				if (wta[0].Length < 12)
				{
					wta[0] = wta[0].PadLeft(12, ' ');
				}
				if (wta[1].Length < 6)
				{
					wta[1] = wta[1].PadLeft(6, ' ');
				}
				if (wta[0].Length == 12 && wta[1].Length == 6)
				{
					this.WTNumber = wta[0].Trim();
					this.WTStep = wta[1].Trim();
				}
			}
			else if (wta.Length == 1)
			{
				if (useWTStep)
				{
					if (workTicket.Length >= 8 && workTicket.Length <= 19)
					{
						this.WTStep = workTicket.Substring(workTicket.Length - 6, 6);
						this.WTNumber = workTicket.Remove(workTicket.Length - 6, 6);
					}
					else
					{
						throw new ArgumentException(DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel + " information is not correct",
							"workTicket");
					}
				}
				else
				{
					if (workTicket.Length >= 1 && workTicket.Length <= 12)
					{
						this.WTStep = string.Empty;
						this.WTNumber = workTicket;
					}
					else
					{
						throw new ArgumentException(DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel + " information is not correct",
							"workTicket");
					}
				}
			}
			else
			{
				throw new ArgumentException(DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel + " information is not correct", "workTicket");
			}
		}


		#endregion
	}
}
