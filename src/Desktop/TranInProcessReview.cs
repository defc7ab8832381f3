using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Services;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Evtetro.WMS.Desktop
{
    /// <summary>  Purpose: Reviews 'In Process' transaction, displayed in this screen.
    /// 
    ///            Application flow execution
    ///            MenuMain -> MenuTransaction -> TranInProcessReview ->(back) 
    ///                     -> TranInProcessReview(by employee) -> TranInProcessReview(by record details) ->(back) to 
    ///                     -> TranInProcessReview(by employee) -> TranInProcessReview(display screen by transaction)
    /// 
    /// This screen reads In Process transaction for PartUsage, LaborTracking, TimeCard, MakeToStock and PartsReceipt. 
    /// Each transaction is displayed on a selection screen with OK and Cancel buttons. 
    /// The navigation criterion is to retrieve the total transactions in process, 'In Process' by transaction code;
    /// then retrieves the 'In Process' transaction by employee No., then retrieves detail transaction. If there are no transactions,
    /// the returns back to the previous screen. </summary>
    public class TranInProcessReview : EvtetroApplication
    {
        #region Constructor
        /// <summary>
        /// The screen opens in OneByOne mode under the title "In Process".
        /// </summary>
        public TranInProcessReview()
            : base("In Process", "InProcess", ApplicationMode.OneByOne)
        {
            //This causes the 'Back' and 'Cancel' button on this screen to disappear.

            this.HidesCancelButton = true;
            this.HidesBackButton = true;
        }

        /// <summary>
        /// Entry point of the screen; the drill-down always starts from the per-code totals.
        /// </summary>
        public override async Task Init(string firstField = null, string firstFieldValue = null)
        {
            this.HidesCancelButton = true;
            this.HidesBackButton = true;
            await GetTotalTransactionInProcessAsync();
        }
        #endregion

        #region Navigation Transaction by Total, by Code, by Employee
        /// <summary>   Retrieves the total transactions 'In Process' by transaction code and
        ///             displays them in a lookup selection.
        ///             Server API result object should have at least one record, otherwise
        ///             does not display the selection lookup. </summary>
        private async Task GetTotalTransactionInProcessAsync()
        {
            // An exception from the request or the lookup is shown, and the screen closes.
            try
            {
                var result = await DesktopClient.GetJsonAsync<Lookup<DelItemLookupFull>>(string.Format("Utilities/GetTotalMFTransactionInProcess?companyCode={0}",
                                                                DeviceSettings.CurrentCompanyCode), "Please wait.. Searching transactions in process.");
                // A non-empty ErrorDescription wins over any records returned, and the screen
                // closes after the message.
                if (result != null && !result.ErrorDescription.IsNullOrEmpty())
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", result.ErrorDescription);
                    await Task.Delay(300);
                    DesktopClient.CloseCurrentApplication();
                    return;
                }

                // When the list is empty, the warning is shown and the screen closes instead of
                // showing an empty lookup.
                if (result != null && result.RecordList.Count == 0)
                {
                    await DesktopClient.ShowMessageBoxAsync("Warning", "There are no transactions in process.");
                    await Task.Delay(300);
                    DesktopClient.CloseCurrentApplication();
                    return;
                }

                var itemsTotal = result.RecordList.Select(t =>
                {
                    // The plural is dropped only for a count of exactly 1, so "Record: 1" but
                    // "Records: 0" and "Records: 5".
                    var record1 = string.Format("{0}\n{1}", t.TransactionName,
                    string.Format("Record{0}: {1}", (t.TransactionCount == 1 ? "" : "s"), t.TransactionCount));
                    return new Pair<string, int>(record1, t.TransactionCode);
                });

                var codeItem = await DesktopClient.ShowLookupAsync("In Process", "Choose record to display or Cancel to back up one screen.",
                    itemsTotal.ToSortedBindingList(), null, null, new LookupButtons(LookupButtons.Config.OKCancel));
                if (codeItem != null)
                {
                    await GetTransactionInProcessByCodeAsync(codeItem.HIDEME_Code);
                    return;
                }

                await Task.Delay(300);
                DesktopClient.CloseCurrentApplication();
            }
            catch (Exception ex)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", ex.Message);
                await Task.Delay(300);
                DesktopClient.CloseCurrentApplication();
            }
        }

        /// <summary>   Retrieves the total transactions 'In Process' by employee and
        ///             displays them in a lookup selection.
        ///             Server API result object should have at least one record, otherwise
        ///             does not display the selection lookup. </summary>
        /// <param name="tranCode"></param>
        private async Task GetTransactionInProcessByCodeAsync(int tranCode)
        {
            try
            {
                var result = await DesktopClient.GetJsonAsync<Lookup<DelItemLookupFull>>(string.Format("Utilities/GetMFTransactionInProcessByCode?companyCode={0}&tranCode={1}&appModule={2}",
                                                                DeviceSettings.CurrentCompanyCode, tranCode, DeviceSettings.CurrentCompany.ApplicationModule), "Please wait.. Searching transactions in process.");
                if (result != null && !result.ErrorDescription.IsNullOrEmpty())
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", result.ErrorDescription);
                    // On an error at this level, the per-code totals are shown again.
                    await GetTotalTransactionInProcessAsync();
                    return;
                }

                if (result != null && result.RecordList.Count == 0)
                {
                    await DesktopClient.ShowMessageBoxAsync("Warning", "There are no transactions in process.");
                    await GetTotalTransactionInProcessAsync();
                    return;
                }

                var itemsTransaction = result.RecordList.Select(rec =>
                {
                    // The comma after UDF_3 appears only when EmployeeNo is non-empty. For UDF_3
                    // "A", UDF_2 "B" and a count of 1, the row reads "Employee: A, B\nRecord: 1";
                    // a count of 0 or 3 gives "Records:".
                    var record1 = string.Format("Employee: {0}{1} {2}\n{3}", rec.UDF_3.NullToEmptyString(), rec.EmployeeNo.IsNullOrEmpty() ? "" : ",", rec.UDF_2.NullToEmptyString(),
                    string.Format("Record{0}: {1}", (rec.TransactionCount == 1 ? "" : "s"), rec.TransactionCount));
                    // The second value of the Triple is read back as HIDEME_EmployeeNo, so the
                    // employee number travels with the row without being part of its text. A null
                    // EmployeeNo becomes an empty string.
                    return new Triple<string, string>(record1, rec.EmployeeNo.NullToEmptyString());
                });

                var employeeItem = await DesktopClient.ShowLookupAsync<Triple<string, string>>("In Process", "Choose record to display or Cancel to back up one screen.",
                            itemsTransaction.ToSortedBindingList(), null, null, new LookupButtons(LookupButtons.Config.OKCancel));

                // A null result means Cancel was pressed; the drill-down then goes back to the
                // per-code totals.
                if (employeeItem != null)
                {
                    // The transaction code is passed down so that every deeper screen can come
                    // back to this level.
                    await GetTransactionInProcessByEmployeeAsync(employeeItem.HIDEME_EmployeeNo, tranCode);
                    return;
                }

                await GetTotalTransactionInProcessAsync();
            }
            catch (Exception ex)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", ex.Message);
                await Task.Delay(300);
                DesktopClient.CloseCurrentApplication();
            }
        }

        /// <summary>   Retrieves the 'In Process' transaction by employee and
        ///             displays them in a lookup selection.
        ///             Server API result object should have at least one record, otherwise
        ///             does not display the selection lookup. </summary>
        /// <param name="employeeNo">   Employee No. </param>
        /// <param name="tranCode">     Transaction Code. </param>
        private async Task GetTransactionInProcessByEmployeeAsync(string employeeNo, int tranCode)
        {
            try
            {
                // The integer code is cast to the enum without a range check; a code matching none
                // of the cases below shows nothing and ends the method with no return to the
                // previous screen.
                var transactionCode = (ExtensionMethod.TransactionCode)tranCode;
                var result = await DesktopClient.GetJsonAsync<Lookup<DelItemLookupFull>>(string.Format("Utilities/GetMFTransactionInProcessByEmployee?companyCode={0}&tranCode={1}&employeeNo={2}&appModule={3}",
                                 DeviceSettings.CurrentCompanyCode, tranCode, employeeNo, DeviceSettings.CurrentCompany.ApplicationModule), "Please wait.. Searching transactions in process.");

                if (result != null && !result.ErrorDescription.IsNullOrEmpty())
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", result.ErrorDescription);
                    // On an error at the employee level, the employee list for the same code is
                    // shown again.
                    await GetTransactionInProcessByCodeAsync(tranCode); //To back up screen.
                    return;
                }

                if (result != null && result.RecordList.Count == 0)
                {
                    await DesktopClient.ShowMessageBoxAsync("Warning", "There are no transactions in process.");
                    await GetTransactionInProcessByCodeAsync(tranCode); //To back up screen.
                    return;
                }

                switch (transactionCode)
                {
                    case ExtensionMethod.TransactionCode.PartsUsage:
                        await DisplayPartsUsageTransaction(result, tranCode, employeeNo);
                        break;
                    case ExtensionMethod.TransactionCode.LaborTracking:
                        await DisplayLaborTrackingTransaction(result, tranCode, employeeNo);
                        break;
                    case ExtensionMethod.TransactionCode.TimeCard:
                        await DisplayTimeCardTransaction(result, tranCode, employeeNo);
                        break;
                    // Make To Stock and Parts Receipt share one display layout.
                    case ExtensionMethod.TransactionCode.MakeToStock:
                    case ExtensionMethod.TransactionCode.PartsReceipt:
                        await DisplayMakeToStockTransaction(result, tranCode, employeeNo);
                        break;
                }
            }
            catch (Exception ex)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", ex.Message);
                await Task.Delay(300);
                DesktopClient.CloseCurrentApplication();
            }
        }
        #endregion

        #region Display Transaction by code

        /// <summary>   Displays the 'Parts Usage' transaction. Choosing a record with OK asks whether
        ///             to go back to the main screen; otherwise navigates back to the previous screen. </summary>
        /// <param name="lookup">   The lookup. </param>
        /// <param name="tranCode"> Transaction Code. </param>
        /// <param name="employeeNo">   Employee No. </param>
        private async Task DisplayPartsUsageTransaction(Lookup<DelItemLookupFull> lookup, int tranCode, string employeeNo)
        {
            // DateTime.Parse throws on a null or unparsable TransactionDate. The Select is lazy,
            // so the exception surfaces when ToSortedBindingList builds the list and reaches the
            // caller's catch; no detail screen is shown.
            var itemsRecord = lookup.RecordList.Select(t =>
            {
                // In the JobOps module the sales order number is prefixed, giving
                // "SalesOrder-WorkTicket-Step". Otherwise the text is "WorkTicket-Step".
                var record1 = string.Format("Work Ticket: {0}\nItems: {1}\nDate: {2}",
                                            (DeviceSettings.CurrentCompany.ApplicationModule == AppModule.JobOps ?
                                                t.SalesOrderNo + "-" + t.WorkTicketNo + "-" + t.WorkTicketStep : t.WorkTicketNo + "-" + t.WorkTicketStep), t.TransactionCount,
                                            DateTime.Parse(t.TransactionDate).ToShortDateString());
                // The key fields ride along in the tuple, but below only whether a row was chosen
                // is used.
                return new Quadruple<string, string, string, string>(record1, t.SalesOrderNo, t.WorkTicketNo, t.WorkTicketStep);

            });

            var partRecord = await DesktopClient.ShowLookupAsync<Quadruple<string, string, string, string>>("In Process", "Choose record to display or Cancel to back up one screen.",
                             itemsRecord.ToSortedBindingList(), null, null, new LookupButtons(LookupButtons.Config.OKCancel));

            // A record chosen with OK leads to the prompt: Yes closes the screen, No falls through
            // to the employee list.
            if (partRecord != null)
            {
                if (await DesktopClient.ShowMessageBoxAsync("In Process", "Are you sure you want back to main screen ?\nPress <Yes> to back to main screen, <No> to back to previous screen.",
                              true, false, false) == DialogResult.Yes)
                {
                    await Task.Delay(300);
                    DesktopClient.CloseCurrentApplication();
                    return;
                }
            }

            // Cancel on the detail list, or No on the prompt, both land here and rebuild the
            // employee list for the same transaction code. Going back is a fresh server request
            // made as a nested call, not a return to the earlier screen.
            await GetTransactionInProcessByCodeAsync(tranCode); //To back up screen.
        }

        /// <summary>   Displays the 'Labor Tracking' transaction. Choosing a record with OK asks whether
        ///             to go back to the main screen; otherwise navigates back to the previous screen. </summary>
        /// <param name="lookup">   The lookup. </param>
        /// <param name="tranCode"> Transaction Code. </param>
        /// <param name="employeeNo">   Employee No. </param>
        private async Task DisplayLaborTrackingTransaction(Lookup<DelItemLookupFull> lookup, int tranCode, string employeeNo)
        {
            var itemsRecord = lookup.RecordList.Select(t =>
            {
                // UDF_1 and UDF_2 hold the start and end dates as strings. An end date that is
                // empty or parses to DateTime.MinValue is shown blank.
                var record1 = string.Format("Work Ticket: {0}\nDepartment: {1}\nActivity Code: {2}\nStatus Code: {3}\n{4}Start Date: {5}\nEnd Date:{6}\nHours:{7}\nQuantity: {8}{9}",
                                            (DeviceSettings.CurrentCompany.ApplicationModule == AppModule.JobOps ?
                                                t.SalesOrderNo + "-" + t.WorkTicketNo + "-" + t.WorkTicketStep : t.WorkTicketNo + "-" + t.WorkTicketStep), t.DepartmentWorkedIn, t.ActivityCode, t.StatusCode,
                                                (t.WorkCenter.IsNullOrEmpty() ? "" : "Work Center: " + t.WorkCenter + "\n"),
                                                t.UDF_1, (t.UDF_2.IsNullOrEmpty() || DateTime.Parse(t.UDF_2).Equals(DateTime.MinValue) ? "" : t.UDF_2), ComputeTotalHours(t), t.TransactionQuantity.ToString(DeviceSettings.DigitPattern),
                                                (t.Comment.IsNullOrEmpty() ? "" : "\nComment: " + t.Comment)
                                             );
                return new Single<string>(record1);
            });

            var partRecord = await DesktopClient.ShowLookupAsync<Single<string>>("In Process", "Choose record to display or Cancel to back up one screen.",
                             itemsRecord.ToSortedBindingList(), null, null, new LookupButtons(LookupButtons.Config.OKCancel));

            if (partRecord != null)
            {
                if (await DesktopClient.ShowMessageBoxAsync("In Process", "Are you sure you want back to main screen ?\nPress <Yes> to back to main screen, <No> to back to previous screen.",
                              true, false, false) == DialogResult.Yes)
                {
                    await Task.Delay(300);
                    DesktopClient.CloseCurrentApplication();
                    return;
                }
            }

            await GetTransactionInProcessByCodeAsync(tranCode); //To back up screen.
        }

        /// <summary>   Displays the 'Time Card' transaction. Choosing a record with OK asks whether
        ///             to go back to the main screen; otherwise navigates back to the previous screen. </summary>
        /// <param name="lookup">   The lookup. </param>
        /// <param name="tranCode"> Transaction Code. </param>
        /// <param name="employeeNo">   Employee No. </param>
        private async Task DisplayTimeCardTransaction(Lookup<DelItemLookupFull> lookup, int tranCode, string employeeNo)
        {
            var itemsRecord = lookup.RecordList.Select(t =>
            {
                // Time card rows show only the start date, the end date (blank when it is empty or
                // equals DateTime.MinValue) and the elapsed hours.
                var record1 = string.Format("Start Date: {0}\nEnd Date:{1}\nHours:{2}",
                                            t.UDF_1, (t.UDF_2.IsNullOrEmpty() || DateTime.Parse(t.UDF_2).Equals(DateTime.MinValue) ? "" : t.UDF_2), ComputeTotalHours(t)
                                             );
                return new Single<string>(record1);
            });

            var partRecord = await DesktopClient.ShowLookupAsync<Single<string>>("In Process", "Choose record to display or Cancel to back up one screen.",
                             itemsRecord.ToSortedBindingList(), null, null, new LookupButtons(LookupButtons.Config.OKCancel));

            if (partRecord != null)
            {
                if (await DesktopClient.ShowMessageBoxAsync("In Process", "Are you sure you want back to main screen ?\nPress <Yes> to back to main screen, <No> to back to previous screen.",
                              true, false, false) == DialogResult.Yes)
                {
                    await Task.Delay(300);
                    DesktopClient.CloseCurrentApplication();
                    return;
                }
            }

            await GetTransactionInProcessByCodeAsync(tranCode); //To back up screen.
        }

        /// <summary>   Displays the 'Make To Stock'/'Parts Receipt' transaction. Choosing a record with OK asks whether
        ///             to go back to the main screen; otherwise navigates back to the previous screen. </summary>
        /// <param name="lookup">   The lookup. </param>
        /// <param name="tranCode"> Transaction Code. </param>
        /// <param name="employeeNo">   Employee. </param>
        private async Task DisplayMakeToStockTransaction(Lookup<DelItemLookupFull> lookup, int tranCode, string employeeNo)
        {
            var itemsRecord = lookup.RecordList.Select(t =>
                {
                    // Here the work ticket has no step part, and only the date portion of
                    // TransactionDate is shown.
                    var record1 = string.Format("Work Ticket: {0}\nItem: {1}\nUOM: {2}\nQuantity: {3}\nIs Complete: {4}\nCosting Method: {5}\nDate: {6}",
                                                (DeviceSettings.CurrentCompany.ApplicationModule == AppModule.JobOps ?
                                                    t.SalesOrderNo + "-" + t.WorkTicketNo : t.WorkTicketNo), t.ItemCode, t.TransactionUnitOfMeasure, t.TransactionQuantity.ToString(DeviceSettings.DigitPattern),
                                                    t.UDF_1, t.UDF_2, DateTime.Parse(t.TransactionDate).ToShortDateString());
                    return new Triple<string, string, string>(record1, t.SalesOrderNo, t.WorkTicketNo);
                });

            var partRecord = await DesktopClient.ShowLookupAsync<Triple<string, string, string>>("In Process", "Choose record to display or Cancel to back up one screen.",
                             itemsRecord.ToSortedBindingList(), null, null, new LookupButtons(LookupButtons.Config.OKCancel));

            if (partRecord != null)
            {
                if (await DesktopClient.ShowMessageBoxAsync("In Process", "Are you sure you want back to main screen ?\nPress <Yes> to back to main screen, <No> to back to previous screen.",
                              true, false, false) == DialogResult.Yes)
                {
                    await Task.Delay(300);
                    DesktopClient.CloseCurrentApplication();
                    return;
                }
            }

            await GetTransactionInProcessByCodeAsync(tranCode); //To back up screen.
        }
        #endregion

        #region Compute Total Hours

        /// <summary>   Calculates the total hours. </summary>
        /// <param name="workTicket">   . </param>
        /// <returns>   The 'in process' total hours. </returns>
        private string ComputeTotalHours(DelItemLookupFull workTicket)
        {
            var hours = string.Empty;
            var hasEndDate = false;
            // With no end date, or an end equal to DateTime.MinValue, the hours text stays empty.
            if (!workTicket.UDF_2.IsNullOrEmpty())
            {
                var endDate = DateTime.Parse(workTicket.UDF_2);
                hasEndDate = endDate.CompareTo(DateTime.MinValue) != 0;
            }

            if (hasEndDate)
            {
                var startDate = DateTime.Parse(workTicket.UDF_1);
                // The span is rebuilt from TotalHours, so the end date must not be earlier than
                // the start. For start 08:00 and end 10:30:15 the next day, Days is 1 and the text
                // is "1 d. 2 hr. 30 min. 15 sec.".
                var totalHours = TimeSpan.FromHours(DateTime.Parse(workTicket.UDF_2).Subtract(startDate).TotalHours);
                // Below one whole day, or with a negative span, the shorter format is used. An end
                // before the start prints negative hour, minute and second parts.
                if (totalHours.Days > 0)
                {
                    hours = string.Format("{0} d. {1} hr. {2} min. {3} sec.", totalHours.Days, totalHours.Hours, totalHours.Minutes, totalHours.Seconds);
                }
                else
                {
                    hours = string.Format("{0} hr. {1} min. {2} sec.", totalHours.Hours, totalHours.Minutes, totalHours.Seconds);
                }
            }
            return hours;
        }
        #endregion
    }
}
