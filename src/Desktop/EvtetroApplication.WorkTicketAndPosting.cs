/*
 * Provides shared work-ticket, box, label and posting logic for the application page, mostly as
 * async calls to the desktop server's JSON routes. Each route is built from the current company,
 * user and profile in DeviceSettings. Many members are empty virtual Async hooks paired with
 * synchronous wrappers that start them without awaiting, so derived pages override the Async
 * version and bind the wrapper to field actions. The lot and serial field builders assemble
 * toolbar actions and widen input to 30 characters when a device mod key is present. The posting
 * helpers count unposted records, query import status and loop a status dialog, and the fetch
 * methods call UnlockScreen to release a LockScreen made before them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Threading.Tasks;

using Newtonsoft.Json;

using Xamarin.Forms;

using Evtetro.Common;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Services;
using Evtetro.WMS.Desktop.Properties;
using Plugin.CurrentActivity;
using System.Net.Http;

namespace Evtetro.WMS.Desktop
{
  public partial class EvtetroApplication : MyContentPage
  {
    #region Global Variables
    /// <summary>
    /// The mod key overrides whatever was set. With the key present the getter returns 30 even if
    /// the backing field holds, say, 15. Without it the backing field is returned unchanged.
    /// </summary>
    protected int LotFieldLength
    {
      get
      {
        if (DeviceSettings.HasModKey("WH_ACS_30_LOT_SERIAL"))
          return 30;
        return _lotFieldLength;
      }
      set { _lotFieldLength = value; }
    }

    /// <summary>
    /// Same rule as LotFieldLength, applied to the serial backing field.
    /// </summary>
    public int SerialFieldLength
    {
      get
      {
        if (DeviceSettings.HasModKey("WH_ACS_30_LOT_SERIAL"))
          return 30;
        return _serialFieldLength;
      }
      set { _serialFieldLength = value; }
    }
    #endregion

    #region Properties / Variables
    // Track whether scrap was selected
    public bool IsScrapSelected { get; internal set; }
    public bool UseZeroIssQtyLines { get; internal set; }
    #endregion

    #region Lookups
    /// <summary>
    /// Empty hook that derived pages override. Several other virtual Async methods below are empty
    /// in the same way.
    /// </summary>
    public virtual async Task StatusProceedAsync()
    {
    }

    /// <summary>
    /// Parameterless void wrapper for UI actions. It starts the Async version and discards the
    /// task, so it returns at the first await and does not observe exceptions from the task.
    /// </summary>
    public void StatusLookup()
    {
      StatusLookupAsync();
    }
    public virtual async Task StatusLookupAsync()
    {
    }

    public void TranTypeLookup()
    {
      TranTypeLookupAsync();
    }
    public virtual async Task TranTypeLookupAsync()
    {
    }

    public void TranTypeProceed()
    {
      TranTypeProceedAsync();
    }
    public virtual async Task TranTypeProceedAsync()
    {
    }

    public void PriceProceed()
    {
      PriceProceedAsync();
    }
    public virtual async Task PriceProceedAsync()
    {
    }

    public void TakePicture()
    {
      TakePictureAsync();
    }
    public virtual async Task TakePictureAsync()
    {

    }
    #endregion

    #region Commons

    public void QuantityCompletedProceed()
    {
      QuantityCompletedProceedAsync();
    }
    public virtual async Task QuantityCompletedProceedAsync()
    {

    }

    public void CommentProceed()
    {
      CommentProceedAsync();
    }
    public virtual async Task CommentProceedAsync()
    {

    }

    #endregion

    #region Starting
    public void StartingStepLookup()
    {
      StartingStepLookupAsync();
    }
    public virtual async Task StartingStepLookupAsync()
    {
    }

    public void StartingStepProceed()
    {
      StartingStepProceedAsync();
    }
    public virtual async Task StartingStepProceedAsync()
    {

    }
    #endregion

    #region Ending
    public void EndingStepLookup()
    {
      EndingStepLookupAsync();
    }
    public virtual async Task EndingStepLookupAsync()
    {

    }
    public void EndingStepProceed()
    {
      EndingStepProceedAsync();
    }
    public virtual async Task EndingStepProceedAsync()
    {
    }
    #endregion

    #region Validation
    /// <summary>
    /// Picks a server route by transaction code and returns its lookup. On an exception the error
    /// is logged and shown, and the empty Lookup created above is returned, so callers receive a
    /// result rather than an exception.
    /// </summary>
    public virtual async Task<Lookup<WorkTicketInfo>> ValidateWorkTicketAsync(string workTicket, ExtensionMethod.TransactionCode tranCode, string batchNo = "")
    {
      bool bPopMsg = false;
      string strMsg = string.Empty;
      Lookup<WorkTicketInfo> oResult = new Lookup<WorkTicketInfo>();
      try
      {
        string sqlCommand = string.Empty;
        // Each route sends the ERP company code (null becomes empty) and the application module.
        // Labor tracking adds the employee and batch number, and make-to-stock adds the profile's
        // class filter. PartsReceipt and any other code leave sqlCommand empty, and the request
        // below is still made with it.
        switch (tranCode)
        {
          case ExtensionMethod.TransactionCode.LaborTracking:
            sqlCommand = String.Format("LaborEntry/ValidateWorkTicket?workTicket={0}&companyCode={1}&employeeNum={2}&appModule={3}&batchNo={4}",
                                        workTicket, ExtensionMethod.NullToEmptyString(DeviceSettings.CurrentCompany.ERPCode),
                                       CurrentEmployee.EmployeeNumber,
                                       DeviceSettings.CurrentCompany.ApplicationModule.ToString(),
                                       batchNo);
            break;
          case ExtensionMethod.TransactionCode.PartsUsage:
            sqlCommand = String.Format("PartsUsage/ValidateWorkTicket?workTicket={0}&companyCode={1}&appModule={2}",
                                        workTicket, ExtensionMethod.NullToEmptyString(DeviceSettings.CurrentCompany.ERPCode), DeviceSettings.CurrentCompany.ApplicationModule.ToString());
            break;
          case ExtensionMethod.TransactionCode.MakeToStock:
            sqlCommand = String.Format("MakeToStock/ValidateWorkTicket?workTicket={0}&companyCode={1}&wtClassFilter={2}&appModule={3}",
                                        workTicket, ExtensionMethod.NullToEmptyString(DeviceSettings.CurrentCompany.ERPCode),
                                        DeviceSettings.CurrentProfile.WTClassFilter,
                                       DeviceSettings.CurrentCompany.ApplicationModule.ToString());
            break;
          case ExtensionMethod.TransactionCode.StatusUpdate:
            // Here the employee is read with ?., so a missing employee formats as an empty value,
            // while the labor tracking branch reads it directly.
            sqlCommand = String.Format("StatusUpdate/ValidateWorkTicket?workTicket={0}&companyCode={1}&employeeNum={2}&appModule={3}",
                                        workTicket, ExtensionMethod.NullToEmptyString(DeviceSettings.CurrentCompany.ERPCode),
                                       CurrentEmployee?.EmployeeNumber, DeviceSettings.CurrentCompany.ApplicationModule);
            break;
          case ExtensionMethod.TransactionCode.PartsReceipt:
            break;
          default:
            break;
        }

        oResult = await DesktopClient.GetJsonAsync<Lookup<WorkTicketInfo>>(sqlCommand, "Please wait. Validating work ticket...", true);
      }
      catch (Exception ex)
      {
        LogWriterClass.WriteLog("EvtetroApplication.Shared - ValidateWorkTicketAsync", string.Format("Error raised: {0}", ex.Message), "None");
        bPopMsg = true;
        strMsg = ex.Message;
      }

      // The message box is awaited after the try block ends, and oResult is still the initial
      // empty Lookup when the request threw.
      if (bPopMsg)
        await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);

      return oResult;
    }

    /// <summary>
    /// Auto-issue variant of the parts usage check. It has the same log, show and return-empty
    /// error handling as ValidateWorkTicketAsync, but yields work ticket detail rows.
    /// </summary>
    public virtual async Task<Lookup<WorkTicketDetail>> ValidateAutoIssueWorkTicketAsync(string workTicket)
    {
      bool bPopMsg = false;
      string strMsg = string.Empty;
      Lookup<WorkTicketDetail> oResult = new Lookup<WorkTicketDetail>();
      try
      {
        string sqlCommand = string.Empty;

        sqlCommand = String.Format("PartsUsage/AutoIssueValidateWorkTicket?workTicket={0}&companyCode={1}&appModule={2}",
                                    workTicket, ExtensionMethod.NullToEmptyString(DeviceSettings.CurrentCompany.ERPCode), DeviceSettings.CurrentCompany.ApplicationModule.ToString());

        oResult = await DesktopClient.GetJsonAsync<Lookup<WorkTicketDetail>>(sqlCommand, "Please wait. Validating work ticket...", true);
      }
      catch (Exception ex)
      {
        LogWriterClass.WriteLog("EvtetroApplication.Shared - ValidateAutoIssueWorkTicketAsync", string.Format("Error raised: {0}", ex.Message), "None");
        bPopMsg = true;
        strMsg = ex.Message;
      }

      if (bPopMsg)
        await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);

      return oResult;
    }

    #endregion Validation

    #region Deletion
    public void DeleteItem()
    {
      DeleteItemAsync();
    }
    public virtual async Task DeleteItemAsync()
    {
    }

    public void DeleteOrder()
    {
      DeleteOrderAsync();
    }
    public virtual async Task DeleteOrderAsync()
    {
    }

    public void DeleteLot()
    {
      DeleteLotAsync();
    }
    public virtual async Task DeleteLotAsync()
    {
    }

    public void DeleteSerial()
    {
      DeleteSerialAsync();
    }
    public virtual async Task DeleteSerialAsync()
    {
    }
    public void DeletePallet()
    {
      DeletePalletAsync();
    }
    public virtual async Task DeletePalletAsync()
    {
    }
    #endregion

    #region Post-Proc
    public virtual void SetInputToOrder()
    {
      SetInputToOrderAsync();
    }
    public virtual async Task SetInputToOrderAsync()
    {
    }

    #endregion

    #region Common module procs
    /// <summary>
    /// Builds the lot entry field with Enter, Print, Lookup and Keys actions. Print is bound to
    /// PrintQuantity, so pressing it toggles the label print method rather than printing directly.
    /// Lookup is enabled only when the user's profile allows lot lookup and the header is in live
    /// mode.
    /// </summary>
    public virtual Field CreateLotField(DoAction proceed, bool canprint, DoAction lookup, List<FieldAction> contextActions)
    {
      // Writes 30 into the backing field as well, so the value persists there in addition to the
      // getter's override.
      if (DeviceSettings.HasModKey("WH_ACS_30_LOT_SERIAL"))
        _lotFieldLength = 30;

      Field lotField = new Field()
      {
        Name = "Lot",
        Visible = false,
        ReadOnly = false,
        Label = "Lot",
        MaxLength = LotFieldLength,
        Actions = new List<FieldAction>
            {
              new FieldAction("Enter", Resources.Tool_Enter, proceed, ""),
              DesktopClient.CreatePrintAction(canprint, PrintQuantity),
              DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupLotNumber && DesktopClient.AppHeaderModel.IsLiveMode, lookup),
              new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard, "")
            },
        ContextActions = contextActions
      };
      // Any null entry produced by the action factories is stripped so the toolbar holds only real
      // actions.
      lotField.Actions.RemoveAll(a => a == null);
      // Without a lookup delegate, every action whose name contains Lookup is removed, even if the
      // profile allows lookup.
      if (lookup == null)
        lotField.Actions.RemoveAll(f => f.Name.Contains("Lookup"));
      return lotField;
    }

    /// <summary>
    /// Convenience overload with no lookup and no context actions, so its field never keeps a
    /// Lookup action.
    /// </summary>
    public virtual Field CreateLotField(DoAction proceed, bool canprint)
    {
      return CreateLotField(proceed, canprint, null, null);
    }

    /// <summary>
    /// Serial counterpart of CreateLotField. It also rejects empty input and adds Submit, bound to
    /// post with the Send tag, plus an optional extraAction placed second in the list.
    /// </summary>
    public virtual Field CreateSerialField(DoAction proceed, FieldAction extraAction, bool canPrint, DoAction lookup, List<FieldAction> contextActions, DoAction post)
    {
      if (DeviceSettings.HasModKey("WH_ACS_30_LOT_SERIAL"))
        _serialFieldLength = 30;

      Field serialField = new Field()
      {
        Name = "Serial",
        Visible = false,
        ReadOnly = false,
        Label = "Serial",
        MaxLength = SerialFieldLength,
        AllowsEmpty = false,
        Actions = new List<FieldAction>
            {
              new FieldAction("Enter", Resources.Tool_Enter, proceed, ""),
              extraAction,
              DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupSerialNumber && DesktopClient.AppHeaderModel.IsLiveMode, lookup),
              new FieldAction("Submit", Resources.Tool_Submit, post, "Send"),
              DesktopClient.CreatePrintAction(canPrint, PrintQuantity),
              new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard, "")
            },
        ContextActions = contextActions
      };
      // A null extraAction is removed here along with any null factory result.
      serialField.Actions.RemoveAll(a => a == null);
      if (lookup == null)
        serialField.Actions.RemoveAll(f => f.Name.Contains("Lookup"));
      return serialField;
    }
    #endregion

    #region NextBox Code

    /// <summary>
    /// Declared async void so it can serve as a UI action. Exceptions from NextBoxAsync are raised
    /// on the synchronization context rather than returned to a caller.
    /// </summary>
    public async void NextBox()
    {
      await NextBoxAsync();
    }
    public virtual async Task NextBoxAsync()
    {
      // Fetches and displays the next box, then clears both the Item field value and the active
      // text box for the next scan.
      await CheckNextBox(false);
      GetField("Item").Value = DesktopClient.activeTextBox.Text = string.Empty;
    }

    /// <summary>
    /// Asks the server for the next box number of SONumber and returns whether a new box can be
    /// started. A server error shows a message and returns false. An empty StringValue leaves all
    /// state unchanged and returns true.
    /// </summary>
    public virtual async Task<bool> CheckNextBox(bool initialCheck = true)
    {
      bool newBox = true;
      ResponseSet response = await DesktopClient.GetJsonAsync<ResponseSet>(string.Format("Shipping/GetNextBox?masUserID={0}&salesOrderNo={1}&companyCode={2}",
                        DeviceSettings.CurrentUser.UserCode, ExtensionMethod.ToUrlFriendly(SONumber), ExtensionMethod.NullToEmptyString(DeviceSettings.CurrentCompany.ERPCode)), "");
      if (!string.IsNullOrEmpty(response.ErrorDescription))
      {
        DesktopClient.ShowMessageBox("Server Error", "The server was not able to check for the next box number.", false, true, false);
        return false;
      }

      if (!string.IsNullOrEmpty(response.StringValue))
      {
        PackageNo = response.StringValue;
        // On the initial check the number is stepped back by one, so PackageNo names the current
        // box. A server value of 0003 becomes 0002, while 0001 stays 0001. The value must parse as
        // an integer.
        if (initialCheck == true)
        {
          //If initial set the PackageNo to be minus 1.
          if (Convert.ToInt32(PackageNo) > 1)
            PackageNo = (Convert.ToInt32(PackageNo) - 1).ToString(("0000"));
        }

        // Only a non-initial check updates the header to the order and box pair and fills the Box
        // field.
        if (initialCheck == false)
        {
          GetField("SONumber").Text = string.Format("{0} / {1}", SONumber, PackageNo);
          GetField("Box").Value = GetField("Box").Text = PackageNo;
        }

        // Worked cases: an initial check with 0003 gives PackageNo 0002, which differs from the
        // server value, so the result is true. A server value of 0001 always gives false. A
        // non-initial check leaves PackageNo equal to the server value, so it gives false.
        NextBoxEnabled = response.StringValue != "0001" && (PackageNo == "" || PackageNo != response.StringValue);
        // Focus is handed back to the current field after the server round trip.
        DesktopClient.ActivateInputFor(CurrentField.Name, "");
        newBox = NextBoxEnabled;
      }
      return newBox;
    }

    /// <summary>
    /// Stores a comment for BatchNo on the server, and only the comment is URL-escaped. Any
    /// exception is swallowed and an empty ResponseSet is returned.
    /// </summary>
    public virtual async Task<ResponseSet> CollectBatchCommentAsync(int tranCode, string batchComment)
    {
      ResponseSet oRes = new ResponseSet();
      
      try
      {
        oRes = await DesktopClient.GetJsonAsync<ResponseSet>(string.Format("Populate/CollectBatchDescription?batchNo={0}&tranCode={1}&batchComment={2}&companyCode={3}", BatchNo, tranCode, Uri.EscapeDataString(ExtensionMethod.NullToEmptyString(batchComment)), ExtensionMethod.NullToEmptyString(DeviceSettings.CurrentCompany.ERPCode)), "");
      }
      catch (Exception)
      {
        //Ignore Errors as this is not crucial to posting transactions
      }
      return oRes;
    }
    #endregion

    #region Labels
    public void PrintQuantity()
    {
      PrintQuantityAsync();
    }
    public virtual async Task PrintQuantityAsync()
    {
      // Each press toggles the method. From NotDefined it turns printing on (Prompt, so the
      // method is asked), turns the icon on and prints. From Auto or Prompt it resets to
      // NotDefined, turns the icon off and prints nothing. Manual prints without changing the
      // method.
      switch (Services.DeviceSettings.PrinterConfig.PrintMethod)
      {
        case DataAccess.PrintConfig.LabelPrintMethod.NotDefined:
          Services.DeviceSettings.PrinterConfig.PrintMethod = DataAccess.PrintConfig.LabelPrintMethod.Prompt;
          DesktopClient.SetPrintIcon(true);
          await DoPrintAsync();
          break;
        case DataAccess.PrintConfig.LabelPrintMethod.Auto:
        case DataAccess.PrintConfig.LabelPrintMethod.Prompt:
          Services.DeviceSettings.PrinterConfig.PrintMethod = DataAccess.PrintConfig.LabelPrintMethod.NotDefined;
          DesktopClient.SetPrintIcon(false);
          // Turning printing off prints nothing, so focus is handed back to the current field here
          // instead.
          DesktopClient.ActivateInputFor(CurrentField.Name, "");
          break;
        case DataAccess.PrintConfig.LabelPrintMethod.Manual:
          await DoPrintAsync();
          break;
        default:
          break;
      }
    }
    public virtual void DoPrint()
    {
    }
    public virtual async Task DoPrintAsync()
    {
    }
    #endregion

    /// <summary>
    /// Quotes each element and joins them with commas. For the array A, B the builder holds 'A',
    /// 'B', plus a trailing comma and space. Removing one character at Length - 2 drops only that
    /// comma, so the result ends with a space. An empty array returns an empty string.
    /// </summary>
    public virtual string ConvertArrayToString(string[] array)
    {
      StringBuilder builder = new StringBuilder();
      for (int i = 0; i < array.Length; i++)
      {
        builder.Append("'");
        builder.Append(array[i]);
        builder.Append("'");
        builder.Append(", ");
      }
      // Remove last ',' from string
      if (builder.Length >= 2)
        builder.Remove(builder.Length - 2, 1);
      return builder.ToString();
    }

    /// <summary>
    /// Counts the current user's unposted records for this page's TranCode, sending 0 in its place
    /// when countAllTransactions is true. A response with BooleanValue false is logged. The screen
    /// is unlocked before returning, matching any LockScreen the caller made.
    /// </summary>
    public virtual async Task<ResponseSet> GetUnpostedTranCountAsync(bool countAllTransactions = false)
    {
      ResponseSet response = new ResponseSet();

      response = await DesktopClient.GetJsonAsync<ResponseSet>(string.Format("Populate/GetUnPostedTranCount?companyCode={0}&masUserID={1}&tranCode={2}",
                                                  ExtensionMethod.NullToEmptyString(DeviceSettings.CurrentCompany.ERPCode), DeviceSettings.CurrentUser.UserCode,
                                                  countAllTransactions ? 0 : (decimal)TranCode), "Getting unposted records...");

      if (response != null && !response.BooleanValue)
      {
        LogWriterClass.WriteErrorLog("GetUnpostedTranCountAsync", response.ErrorDescription, "None");
      }

      DesktopClient.UnlockScreen();
      return response;
    }
    /// <summary>
    /// Lists the current user's unposted transactions with no transaction code in the request, then
    /// unlocks the screen.
    /// </summary>
    public virtual async Task<Lookup<UnpostedTransaction>> GetUnPostedTransactionAsync()
    {
      Lookup<UnpostedTransaction> unpostedtranLookup = new Lookup<UnpostedTransaction>();

      unpostedtranLookup = await DesktopClient.GetJsonAsync<Lookup<UnpostedTransaction>>(string.Format("Populate/GetUnPostedTransaction?companyCode={0}&masUserID={1}",
                                                  ExtensionMethod.NullToEmptyString(DeviceSettings.CurrentCompany.ERPCode), DeviceSettings.CurrentUser.UserCode), "Getting unposted transactions...");
      DesktopClient.UnlockScreen();
      return unpostedtranLookup;
    }

    /// <summary>
    /// Loops a Success dialog. Choosing Results locks the screen and shows import status, and the
    /// loop repeats while ShowTranStatus returns true, while OK ends it. An empty message is
    /// replaced with the default text.
    /// </summary>
    public virtual async Task CheckTranStatus(ExtensionMethod.TransactionCode tranCode, string message = "")
    {
      bool bRepeat = true;
      if (message.Equals(string.Empty))
        message = string.Format("Collected data was sent to be imported. Press OK to continue or Results to see order status.");

      while (bRepeat)
      {
        if (await DesktopClient.ShowMessageBoxAsync("Success", message, "OK", "Results") == DialogResult.No)
        {
          // The lock is released inside GetUserTranImportStatusAsync once the status fetch
          // returns.
          DesktopClient.LockScreen("Loading... Please wait", true);
          bRepeat = await ShowTranStatus(tranCode);
        }
        else
          bRepeat = false;
      }
    }

    /// <summary>
    /// Interprets the status response. As the messages state, Int32Value counts records not yet
    /// imported and Int64Value counts records rejected today. Returns false when all records are
    /// imported, some were rejected, or the call failed.
    /// </summary>
    protected virtual async Task<bool> ShowTranStatus(ExtensionMethod.TransactionCode tranCode)
    {
      bool bRepeat = true;
      ResponseSet response = await GetUserTranImportStatusAsync(tranCode);
      if (response.BooleanValue)
      {
        // Zero pending and zero rejected ends the loop with a confirmation.
        if (response.Int32Value == 0 && response.Int64Value == 0)
        {
          bRepeat = false;
          await DesktopClient.ShowMessageBoxAsync("Info", string.Format("All records collected by User {0} have been imported properly.", DeviceSettings.CurrentUser.UserCode));
        }
        else if (response.Int32Value > 0)
        {
          // A Yes answer keeps bRepeat true, so CheckTranStatus shows its dialog again. Any other
          // answer re-queries by recursion, whose result is discarded, and this call still returns
          // true.
          if (await DesktopClient.ShowMessageBoxAsync("Info", string.Format("{0} record[s] have not been imported. Please make sure the Sage Unattended Barcode Transaction import is running. Also try Refresh button in case Import program is running but busy.", response.Int32Value), "OK", "Refresh") == DialogResult.Yes)
          {
            bRepeat = true;
          }
          else
            await ShowTranStatus(tranCode);
        }
        else if (response.Int64Value > 0)
        {
          // Pending records are checked first, so rejected counts are reported only when nothing
          // is pending.
          bRepeat = false;
          await DesktopClient.ShowMessageBoxAsync("Info", string.Format("{0} record[s] collected today have been rejected, please check status in Sage's Rejected Import Maintenance.", response.Int64Value));
        }
      }
      else
      {
        // A failed call shows the server's error description and stops the loop.
        bRepeat = false;
        await DesktopClient.ShowMessageBoxAsync("Error", response.ErrorDescription);
      }

      return bRepeat;
    }

    /// <summary>
    /// Fetches import status for the current user with the transaction code sent as an integer.
    /// Logs a false BooleanValue and unlocks the screen before returning the response.
    /// </summary>
    public virtual async Task<ResponseSet> GetUserTranImportStatusAsync(ExtensionMethod.TransactionCode tranCode)
    {
      ResponseSet response = new ResponseSet();

      response = await DesktopClient.GetJsonAsync<ResponseSet>(string.Format("Utilities/GetUserTranImportStatus?companyCode={0}&userId={1}&tranCode={2}",
                                                  ExtensionMethod.NullToEmptyString(DeviceSettings.CurrentCompany.ERPCode), DeviceSettings.CurrentUser.UserCode, (int)tranCode), "Getting import status...");

      if (response != null && !response.BooleanValue)
      {
        LogWriterClass.WriteErrorLog("GetUserTranImportStatusAsync", response.ErrorDescription, "None");
      }

      DesktopClient.UnlockScreen();
      return response;
    }

    #region B-16 common transaction code

    /// <summary>
    /// Sends a common proceed request for the user ID stored in Settings and this device. The
    /// launcher screen is unlocked in finally whether or not the request throws. An exception's
    /// message is shown afterwards and the empty ResponseSet is returned.
    /// </summary>
    public virtual async Task<ResponseSet> SubmitAll()
    {
      bool bPopMsg = false;
      string strMsg = string.Empty;
      ResponseSet oResult = new ResponseSet();
      try
      {
        string user = DesktopClient.Settings["UserId"];
        oResult = await DesktopClient.GetJsonAsync<ResponseSet>(string.Format("Populate/CommonProceed?userID={0}&deviceID={1}&companyCode={2}", user, DeviceSettings.DeviceId, ExtensionMethod.NullToEmptyString(DeviceSettings.CurrentCompany.ERPCode)), "");
      }
      catch (Exception ex)
      {
        bPopMsg = true;
        strMsg = ex.Message;
      }
      finally
      {
        DesktopClient.UnlockLauncherScreen();
      }

      if (bPopMsg)
        await DesktopClient.ShowMessageBoxAsync("Error", strMsg);

      return oResult;
    }
    #endregion
  }
}
