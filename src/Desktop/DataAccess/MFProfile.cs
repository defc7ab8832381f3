/*
 * Holds one mobile profile's settings: plain flags and strings, a few getters that clean up or map
 * stored values, and a list of option records whose presence switches features on. Almost every
 * Has... property asks HasOptionKey whether a key name appears in ProfileOptions, so adding or
 * removing an option record turns those features on or off. Some combine a key with another flag
 * or with global state from DeviceSettings, such as the current company's pallet setup or
 * application module. LaborTimeDilution and MakeToStockAutoLotSerial turn the integer codes
 * TimeDilution and AutoLotSerial into enum values on each read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtetro.WMS.Desktop.Services;

namespace Evtetro.WMS.Desktop.DataAccess
{
	/// <summary>
	/// Mobile Field profile settings
	/// </summary>
	public class MFProfile : IBusinessEntity
	{
		/// <summary>
		/// Backing list for ProfileOptions. The constructor starts it empty so HasOptionKey can
		/// scan it before any options are loaded, but the setter accepts any list, and with a null
		/// list every Has... read that reaches Any would throw.
		/// </summary>
		private List<MFProfileOption> _profileOptions = null;

		#region Constructor

		public MFProfile()
		{
			_profileOptions = new List<MFProfileOption>();
		}

		#endregion Constructor

		#region Properties

		public int ID { get; set;}

		public int ProfileId { get; set;}

		/// <summary>
		/// The constructor does not create these lists, so they stay null until assigned;
		/// MFUser.ProfileWarehouseList reads Warehouses.
		/// </summary>
		public List<Company> Companies { get; set; }
		public List<Warehouse> Warehouses { get; set; }

		public bool AllowLookupBatchNumber { get; set; }
		public bool AllowLookupBinNumber { get; set; }
		public bool AllowLookupItemNumber { get; set; }
		public bool AllowLookupLotNumber { get; set; }
		public bool AllowLookupOrderNumber { get; set; }
		public bool AllowLookupSerialNumber { get; set; }
		public bool AllowLookupEmployeeNumber { get; set; }

		//Activities
		public bool AllowLaborEntryActivities { get; set; }
		public bool AllowPartsUsageActivities { get; set; }
		public bool AllowTimeCardActivities { get; set; }
		public bool AllowMakeToStockActivities { get; set; }
		public bool AllowStatusUpdateActivities { get; set; }
		public bool AllowBatchMaterialIssueActivities { get; set; }
		public bool AllowMaterialAutoIssueActivities { get; set; }

		//Work Ticket / Material Completion
		public bool AllowMakeToStockWTClassFilter { get; set; }
		/// <summary>
		/// Raw value as set; the getter returns a cleaned copy and never changes this field.
		/// </summary>
		private string _WTClassFilter;
		public string WTClassFilter
		{
			// Returns empty unless AllowMakeToStockWTClassFilter is on and a value is stored.
			// Otherwise it uppercases, strips every space, splits on commas and drops empty
			// entries before rejoining the rest through ConvertArrayToString: " ab, ,cd," becomes
			// "AB,,CD,", then the entries AB and CD. Any exception is logged and the empty result
			// is returned.
			get
			{
				string Result = string.Empty;
				try
				{
					if (AllowMakeToStockWTClassFilter && !_WTClassFilter.IsNullOrEmpty())
					{
						Result = _WTClassFilter.ToUpper().Replace(" ", "");
						var convert = Result.Split(',').ToList();
						convert.RemoveAll(wt => wt.IsNullOrEmpty());
						Result = convert.ToArray().ConvertArrayToString();
					}
				}
				catch (Exception ex)
				{
					Common.LogWriterClass.WriteLog("MFProfile.WTClassFilter getter", string.Format("Error raised: {0}", ex.Message), "None");
				}
				return Result;
			}
			set
			{
				_WTClassFilter = value;
			}
		}
		public bool AllowMaterialCompletionOverCompletion { get; set; }
		public string OverCompletionPassword { get; set; }

		//Labor Entry
		public bool AllowLaborDefaultWorkCenter { get; set; }
		public string LaborDefaultWorkCenter { get; set; }
		public bool AllowLaborDefaultActivityCode { get; set; }
		public string LaborDefaultActivityCode { get; set; }

		//Error Corrections
		public bool LockCostingMethod { get; set; }

		public int DefaultCostingMethod { get; set; }

		//Status Update
		public string DefaultStatus { get; set; }

		//Complete Quantity
		public decimal DefaultQtyComplete { get; set; }

		/// <summary>
		/// Integer code read by LaborTimeDilution: 0 None, 1 Batch, 2 Split, 3 SplitAutoOut. That
		/// getter resets this to 0 whenever the LBR_TRACK_TIME option is absent.
		/// </summary>
		public int TimeDilution { get; set; }

		//Ignore Batch Prompt
		public bool AllowSkipBatchPrompt { get; set; }

		//Break Times
		public string BreakTime1 { get; set; }
		public string BreakTime2 { get; set; }
		public string BreakTime3 { get; set; }
		public string BreakTime4 { get; set; }
		public string BreakTime5 { get; set; }
		public string BreakTime6 { get; set; }
		public string BreakTime7 { get; set; }
		public string BreakTime8 { get; set; }
		public string BreakTime9 { get; set; }

		//Change Header Text
		private string _workTicketFieldLabel;
		/// <summary>
		/// Falls back to the fixed caption when nothing is stored; StepFieldLabel and
		/// ActivityCodeFieldLabel below follow the same rule with their own defaults.
		/// </summary>
		public string WorkTicketFieldLabel
		{
			get
			{
				if (!_workTicketFieldLabel.IsNullOrEmpty())
					return _workTicketFieldLabel;
				else
					return "Work Ticket";
			}
			set
			{
				_workTicketFieldLabel = value;
			}
		}
		private string _stepFieldLabel;
		public string StepFieldLabel
		{
			get
			{
				if (!_stepFieldLabel.IsNullOrEmpty())
					return _stepFieldLabel;
				else
					return "Step";
			}
			set
			{
				_stepFieldLabel = value;
			}
		}
		private string _activityCodeFieldLabel;
		public string ActivityCodeFieldLabel
		{
			get
			{
				if (!_activityCodeFieldLabel.IsNullOrEmpty())
					return _activityCodeFieldLabel;
				else
					return "Activity Code";
			}
			set
			{
				_activityCodeFieldLabel = value;
			}
		}

		//Certified Material Issue
		public string CertifiedMaterialIssuePrefix { get; set; }

		//Labor Time Dilution
		private EvtetroApplication.LaborTimeDilutions _LaborTimeDilution;
		/// <summary>
		/// Reading has a side effect: without LBR_TRACK_TIME it overwrites TimeDilution with 0, so
		/// the result is None. Codes 0 to 3 replace the backing field; any other code leaves it as
		/// last assigned by the setter or an earlier read, so a value set directly is returned only
		/// while TimeDilution is outside 0 to 3.
		/// </summary>
		public EvtetroApplication.LaborTimeDilutions LaborTimeDilution
		{
			get
			{
				if (!HasLaborEntryTrackTime)
				{
					TimeDilution = 0;
				}
				switch (TimeDilution)
				{
					case 0:
						_LaborTimeDilution = EvtetroApplication.LaborTimeDilutions.None;
						break;
					case 1:
						_LaborTimeDilution = EvtetroApplication.LaborTimeDilutions.Batch;
						break;
					case 2:
						_LaborTimeDilution = EvtetroApplication.LaborTimeDilutions.Split;
						break;
					case 3:
						_LaborTimeDilution = EvtetroApplication.LaborTimeDilutions.SplitAutoOut;
						break;
				}
				return _LaborTimeDilution;
			}
			set
			{
				_LaborTimeDilution = value;
			}
		}

		//Enterprise
		public bool AllowEnterpriseDashboardActivities { get; set; }
		public bool AllowEnterpriseMessagingActivities { get; set; }
		public bool AllowEnterpriseMessagingAdminDeleteMessages { get; set; }
		public bool AllowEnterpriseMessagingAdminHighPriorityMessages { get; set; }
		public bool AllowEnterpriseMessagingAdminRights { get; set; }
		public bool AllowEnterpriseMessagingAdminViewUserStatus { get; set; }
		public bool AllowEnterpriseMessagingGroupSend { get; set; }
		public bool AllowEnterpriseMessagingHideMessages { get; set; }
		public bool AllowEnterpriseMessagingViewHiddenMessages { get; set; }
		public bool AllowAutoLoadItemImage { get; set; }

		#region MtS
		public int AutoLotSerial { get; set; }
		public string MaterialCompletionDefaultBin { get; set; }
		EvtetroApplication.MakeToStockAutoLotSerial makeToStockAutoLotSerial;
		/// <summary>
		/// Read-only mapping of AutoLotSerial, recomputed each read: 1 to 5 give WorkTicket,
		/// Sequence, WorkTicketSequence, JulianDate and IncrementLSOverWT in that order, and any
		/// other value, including 0 or a negative, gives None.
		/// </summary>
		public EvtetroApplication.MakeToStockAutoLotSerial MakeToStockAutoLotSerial
		{
			get
			{
				switch (AutoLotSerial) 
				{
					case 1:
						makeToStockAutoLotSerial = EvtetroApplication.MakeToStockAutoLotSerial.WorkTicket;
						break;
					case 2:
						makeToStockAutoLotSerial =  EvtetroApplication.MakeToStockAutoLotSerial.Sequence;
						break;
					case 3:
						makeToStockAutoLotSerial = EvtetroApplication.MakeToStockAutoLotSerial.WorkTicketSequence;
						break;
					case 4:
						makeToStockAutoLotSerial = EvtetroApplication.MakeToStockAutoLotSerial.JulianDate;
						break;
					case 5:
						makeToStockAutoLotSerial = EvtetroApplication.MakeToStockAutoLotSerial.IncrementLSOverWT;
						break;
					default:
						makeToStockAutoLotSerial = EvtetroApplication.MakeToStockAutoLotSerial.None;
						break;
				}
				return makeToStockAutoLotSerial;
			}
		}

		#endregion MtS

		#region Option

		/// <summary>
		/// Option records scanned by HasOptionKey; only KeyName is compared, so fields such as
		/// CustomerProfileId do not affect the Has... properties.
		/// </summary>
		public List<MFProfileOption> ProfileOptions
		{
			get { return _profileOptions; }
			set { _profileOptions = value; }
		}
		public bool DisableAllModifications { get; set; }

		/// <summary>
		/// True when any option's KeyName equals key after both pass through NullToEmptyString and
		/// ToUpper, so the match ignores letter case; an empty list gives false. Each call rescans
		/// the whole list, and several properties below call it twice per read.
		/// </summary>
		public bool HasOptionKey(string key)
		{
			return _profileOptions.Any(o => o.KeyName.NullToEmptyString().ToUpper() ==
													key.NullToEmptyString().ToUpper());
		}

		#region Parts Usage

		public bool HasPartsUsageAllowExceedQuantityRequired
		{
			get { return this.HasOptionKey("PUS_ALLOW_EXCEED_QTY_REQUIRED"); }
		}

		public bool HasPartsUsageAllowNegativeIssue
		{
			get { return this.HasOptionKey("PUS_ALLOW_NEGATIVE_ISSUE"); }
		}

		public bool HasPartsUsageAllowNonWTItems
		{
			get { return this.HasOptionKey("PUS_ALLOW_NON_WT_ITEMS"); }
		}
		#endregion

		#region Labor Entry

		public bool HasLaborEntryAutoSend
		{
			get { return this.HasOptionKey("LBR_AUTO_SEND"); }
		}

		#endregion

		#region Parts Usage

		public bool HasPartsUsageAutoSend
		{
			get { return this.HasOptionKey("PUS_AUTO_SEND"); }
		}

		#endregion

		#region Time Card

		public bool HasTimeCardAutoSend
		{
			get { return this.HasOptionKey("TCD_AUTO_SEND"); }
		}

		#endregion

		#region MtS

		public bool HasMakeToStockAutoSend
		{
			get { return this.HasOptionKey("MTS_AUTO_SEND"); }
		}

		#endregion

		#region Status Update

		public bool HasStatusUpdateAutoSend
		{
			get { return this.HasOptionKey("STU_AUTO_SEND"); }
		}

		#endregion

		#region Labor Entry

		public bool HasLaborEntryEnableSendButton
		{
			// The send button shows only when auto-send is off: with both LBR_ENABLE_SEND_BUTTON
			// and LBR_AUTO_SEND present this is false. The parts usage, time card, make-to-stock
			// and status update send buttons pair with their own auto-send keys the same way;
			// HasMaterialAutoIssueEnableSendButton checks only its own key.
			get { return this.HasOptionKey("LBR_ENABLE_SEND_BUTTON") && !HasLaborEntryAutoSend; }
		}

		#endregion

		#region Parts Usage

		public bool HasPartsUsageEnableSendButton
		{
			get { return this.HasOptionKey("PUS_ENABLE_SEND_BUTTON") && !HasPartsUsageAutoSend; }
		}

		#endregion

		#region Time Card

		public bool HasTimeCardEnableSendButton
		{
			get { return this.HasOptionKey("TCD_ENABLE_SEND_BUTTON") && !HasTimeCardAutoSend; }
		}

		#endregion

		#region MtS

		public bool HasMakeToStockEnableSendButton
		{
			get { return this.HasOptionKey("MTS_ENABLE_SEND_BUTTON") && !HasMakeToStockAutoSend; }
		}

		#endregion

		#region MaterialCompletion

		public bool HasMakeToStockPromptEmployee
		{
			get { return this.HasOptionKey("MTS_PROMPT_EMPLOYEE"); }
		}

		#endregion

		#region Parts Usage

		public bool HasPartsUsagePromptEmployee
		{
			get { return this.HasOptionKey("PUS_PROMPT_EMPLOYEE"); }
		}

		public bool HasPartsUsageAllowUsePallets
		{
			// Needs both the option and the current company's pallet setup switched on; a null
			// PalletSetup makes the ?. comparison false instead of throwing.
			// HasMakeToStockAllowUsePallets applies the same rule with its own key.
			get { return (this.HasOptionKey("PUS_ALLOW_USE_PALLETS") && DeviceSettings.CurrentCompany.PalletSetup?.PalletOn == true); }
		}

		#endregion
		public bool HasMakeToStockAllowUsePallets
		{
			get { return (this.HasOptionKey("MTS_ALLOW_USE_PALLETS") && DeviceSettings.CurrentCompany.PalletSetup?.PalletOn == true); }
		}

		#region Parts Usage

		public bool HasPartsUsageAllowMultipleWarehouse
		{
			get { return this.HasOptionKey("PUS_ALLOWS_MULTIPLE_WAREHOUSES"); }
		}

		#endregion

		#region Labor Entry

		public bool HasLaborEntryAllowReview
		{
			get { return this.HasOptionKey("LBR_ALLOW_REVIEW"); }
		}

		#endregion

		#region Parts Usage

		public bool HasPartsUsageAllowReview
		{
			get { return this.HasOptionKey("PUS_ALLOW_REVIEW"); }
		}

		#endregion

		#region Time Card

		public bool HasTimeCardAllowReview
		{
			get { return this.HasOptionKey("TCD_ALLOW_REVIEW"); }
		}

		#endregion

		#region MtS

		public bool HasMakeToStockAllowReview
		{
			get { return this.HasOptionKey("MTS_ALLOW_REVIEW"); }
		}

		public bool HasMakeToStockAllowPrint
		{
			get { return this.HasOptionKey("MTS_ALLOW_PRINT"); }
		}

		#endregion

		public bool HasPartsUsageAllowPrint
		{
			get { return this.HasOptionKey("PUS_ALLOW_PRINT"); }
		}

		#region Labor Entry

		public bool HasLaborEntryAllowTrackQtyCompleted
		{
			get { return this.HasOptionKey("LBR_ALLOW_QTY_COMPLETE"); }
		}

		public bool HasLaborEntryAllowEditActivityCode
		{
			get { return this.HasOptionKey("LBR_ALLOW_EDIT_ACTIVITY_CODE"); }
		}

		public bool HasLaborEntryAllowEditEmployeeDepartment
		{
			get { return this.HasOptionKey("LBR_ALLOW_EDIT_DEPT_WORKED"); }
		}

		public bool HasLaborEntryAllowEditStatusCode
		{
			get { return this.HasOptionKey("LBR_ALLOW_EDIT_STATUS"); }
		}

		public bool HasLaborEntryTrackTime
		{
			get { return this.HasOptionKey("LBR_TRACK_TIME"); }
		}

		public bool HasLaborEntryAutoTrackOut
		{
			get { return this.HasOptionKey("LBR_AUTO_TRACK_OUT"); }
		}

		#endregion
		#region Status Update

		public bool HasStatusUpdateAllowEditComment
		{
			get { return this.HasOptionKey("STU_ALLOW_EDIT_COMMENT"); }
		}

		public bool HasStatusUpdateAllowEditQtyCompleted
		{
			get { return this.HasOptionKey("STU_ALLOW_EDIT_QTY_COMPLETED"); }
		}

		public bool HasStatusUpdateEnableSendButton
		{
			get { return this.HasOptionKey("STU_ENABLE_SEND_BUTTON") && !HasStatusUpdateAutoSend; }
		}

		public bool HasStatusUpdatePromptEmployee
		{
			get { return this.HasOptionKey("STU_ALLOW_PROMPT_EMPLOYEE_CUST"); }
		}

		public bool HasPartsUsageAllowChargeableParts
		{
			get { return this.HasOptionKey("PUS_ALLOW_CHARGEABLE_PARTS"); }
		}

		public bool HasPartsUsageDefaultChargeablePrice
		{
			get { return this.HasOptionKey("PUS_DEFAULT_CHARGEABLE_PRICE"); }
		}

		public bool HasStatusUpdateAllowReview
		{
			get { return this.HasOptionKey("STU_ALLOW_REVIEW"); }
		}

		#endregion

		#region Parts Usage

		public bool HasPartsUsageDisplayQuantityRemainig
		{
			get { return this.HasOptionKey("PUS_DISPLAY_QTY_REMAINING"); }
		}

		public bool HasMakeToStockByItem
		{
			get { return this.HasOptionKey("MTS_MATERIAL_COMPLETION_BY_ITEM"); }
		}

		#endregion

		/// <summary>
		/// Editing the work center depends on editing the activity code: without
		/// LBR_ALLOW_EDIT_ACTIVITY_CODE this is false even when LBR_ALLOW_EDIT_WORKCENTER is
		/// present.
		/// </summary>
		public bool HasLaborEntryAllowEditWorkCenter
		{
			get
			{
				if (!HasLaborEntryAllowEditActivityCode)
				{
					return false;
				}
				else
				{
					return this.HasOptionKey("LBR_ALLOW_EDIT_WORKCENTER");
				}
			}

		}

		public bool HasLaborEntryAllowEditComment
		{
			get { return this.HasOptionKey("LBR_ALLOW_EDIT_COMMENT"); }
		}

		public bool HasPartsUsageAllowTakePicture
		{
			get { return this.HasOptionKey("PUS_ALLOW_TAKE_PICTURE"); }
		}

		public bool HasMakeToStockAllowTakePicture
		{
			get { return this.HasOptionKey("MTS_ALLOW_TAKE_PICTURE"); }
		}

		public bool HasMakeToStockAllowScrap
		{
			get { return this.HasOptionKey("MTS_ALLOW_SCRAP"); }
		}

		public bool HasPartsUsageAllowScrap
		{
			get { return this.HasOptionKey("PUS_ALLOW_SCRAP"); }
		}

		#region MAI
		public bool HasMaterialAutoIssueZeroQtyLines
		{
			get { return this.HasOptionKey("MAI_ISSUE_LINES_ZERO_QTY"); }
		}
		public bool HasMaterialAutoIssueCapQtyUsed
		{
			get { return this.HasOptionKey("MAI_CAP_QTY_USED"); }
		}
		public bool HasMaterialAutoIssuePromptEmployee
		{
			get { return this.HasOptionKey("MAI_PROMPT_EMPLOYEE"); }
		}
		#endregion

		public bool HasPartsUsageAllowCertifiedMaterialIssue
		{
			// Not an option key: true when the certified prefix is non-empty, and the prefix is
			// read from DeviceSettings.CurrentProfile, not from this instance's
			// CertifiedMaterialIssuePrefix.
			get { return !DeviceSettings.CurrentProfile.CertifiedMaterialIssuePrefix.IsNullOrEmpty(); }
		}

		public bool HasMakeToStockAllowAlternateParentItem
		{
			// All three must hold: the option is present, MTS_MATERIAL_COMPLETION_BY_ITEM is
			// absent, and the current company runs the ProductionManagement module.
			get { return this.HasOptionKey("MTS_ALLOW_ALTERNATE_PARENT_ITEM")
					 && !HasMakeToStockByItem
					 && (DeviceSettings.CurrentCompany.ApplicationModule == AppModule.ProductionManagement);
			}
		}

		public bool HasMaterialAutoIssueEnableSendButton
		{
			get { return this.HasOptionKey("MAI_ENABLE_SEND_BUTTON"); }
		}

		#endregion

		#endregion Properties
	}
}
