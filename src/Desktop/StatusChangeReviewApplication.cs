/*
 * Runs a one-at-a-time review of work tickets. GetWorkTicketsForReview loads the review list and
 * closes the application when it is empty; otherwise it builds the input fields and opens the
 * lookup. Choosing a ticket in the lookup sets _CurrentWorkTicket and _IsWTValidated, then calls
 * WorkTicketProceedAsync, which fills the read-only Status, QtyCompleted and Comment fields. A
 * typed ticket goes straight to WorkTicketProceedAsync instead, which matches it against the list
 * and falls back to the lookup when several tickets match. Exceptions are caught and shown in a
 * message box once the try block ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evtetro.Common;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Repositories;
using Evtetro.WMS.Desktop.Services;

namespace Evtetro.WMS.Desktop
{
    public class StatusChangeReviewApplication : StatusUpdateReviewApplication
    {
        public StatusChangeReviewApplication()
            : base("Status Change Review", "StatusChangeReview", ApplicationMode.OneByOne)
        {
            _deleteService = new DeleteService();
            ShowsScanEach = false;
            this.Actions = new List<FieldAction>();
        }

        public override async Task WorkTicketProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                DesktopClient.Announce(true);
                // Only WorkTicketLookupAsync sets this flag, and it has already chosen
                // _CurrentWorkTicket, so matching the typed text is skipped on that path.
                if (!this._IsWTValidated)
                {
                    string sWorkTicket = DesktopClient.activeTextBox.Text.Trim().ToUpper();
                    WorkTicketLookup enteredWT = new WorkTicketLookup(sWorkTicket, true, DeviceSettings.CurrentCompany.ApplicationModule);
                    // The list values are upper-cased, but enteredWT's number, step and sales
                    // order are compared as they stand, so a match depends on how WorkTicketLookup
                    // formats its parts.
                    var lst = _WorkTicketList.Where(wt => wt.WTNumber.ToUpper() == enteredWT.WTNumber && wt.WTStep.ToUpper() == enteredWT.WTStep && wt.SalesOrderNo.ToUpper() == enteredWT.SalesOrderNo).ToList();
                    if (lst.Count == 0)
                    {
                        //No rows with the entered work ticket number
                        await DesktopClient.ShowMessageBoxAsync("Error", string.Format("{0} {1} not found for review.\n  Enter another Work Ticket or use the lookup function.", DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel, DesktopClient.activeTextBox.Text), false, false, false);
                        DesktopClient.ActivateInputFor("WorkTicket", "");
                        return;
                    }
                    else if (lst.Count == 1)
                    {
                        _CurrentWorkTicket = lst[0];
                    }
                    else
                    {
                        // Several rows match, so the lookup opens with the current filter text. A
                        // selection there calls back into this method with the flag set.
                        await this.WorkTicketLookupAsync();
                        return;
                    }
                }

                DesktopClient.PlaySuccess();
                // The flag is reset so the next typed ticket is matched again rather than reusing
                // an earlier lookup choice.
                this._IsWTValidated = false;
                CurrentField.Value = _CurrentWorkTicket.ToString();

                GetField("Status").Value = _CurrentWorkTicket.StatusCode.NullToEmptyString();
                GetField("Status").Visible = true;
                GetField("Status").ReadOnly = true;

                // decimal.MinValue marks a missing quantity and is shown as an empty field rather
                // than as a huge negative number.
                GetField("QtyCompleted").Value = _CurrentWorkTicket.QtyCompleted.Equals(decimal.MinValue) ? string.Empty : _CurrentWorkTicket.QtyCompleted.ToString(DeviceSettings.DigitPattern);
                GetField("QtyCompleted").Visible = true;
                GetField("QtyCompleted").ReadOnly = true;

                GetField("Comment").Value = _CurrentWorkTicket.Comment.NullToEmptyString();
                GetField("Comment").Visible = true;
                GetField("Comment").ReadOnly = true;
                this.CurrentField = GetField("Comment");
                DesktopClient.ActivateInputFor(this.CurrentField);
                // The application leaves OneByOne mode once a ticket's details are on screen.
                DesktopClient.CurrentApplication.Mode = ApplicationMode.All;
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("StatusChangeReviewApplication.WorkTicketProceedAsync", String.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg, false, false, false);
        }

        public override async Task WorkTicketLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                string filter = DesktopClient.activeTextBox.FilterText.Trim();
                List<DelWorkTicketLookup> lst = _WorkTicketList;
                if (!string.IsNullOrEmpty(filter))
                {
                    // The filter is matched against "number-step". For example, WTNumber "A1" and
                    // WTStep "2" give "A1-2", which a filter of "A1-" would match.
                    lst = _WorkTicketList.Where(s => (s.WTNumber + "-" + s.WTStep).ContainsOrStartsWith(filter.ToUpper())).ToList();
                }
                // HIDEME_ID carries the ticket ID so the chosen row can be mapped back to its list
                // entry.
                var workTickets = lst.Select(w => new { HIDEME_WorkTicket = w.WTNumber + "-" + w.WTStep, HIDEME_Details = ComposeRawDetails(w), HIDEME_ID = w.ID});
                var selected = await DesktopClient.ShowLookupAsync("WorkTicket Lookup", null, workTickets.ToSortedBindingList());

                if (selected != null)
                {
                    // The selection is resolved against the full list, not the filtered one, using
                    // the ID taken from the lookup row.
                    _CurrentWorkTicket = _WorkTicketList.FirstOrDefault(wt => wt.ID == selected.HIDEME_ID);

                    DesktopClient.SetInputText(_CurrentWorkTicket.ToString());

                    // Setting the flag before proceeding makes WorkTicketProceedAsync use
                    // _CurrentWorkTicket directly instead of parsing the text box again.
                    _IsWTValidated = true;
                    await WorkTicketProceedAsync();
                }
                else
                {
                    DesktopClient.ActivateInputFor(this.CurrentField.Name, "");
                }
            }
            catch (Exception ex)
            {
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync("Error", strMsg, false, false, false);
        }

        protected override async Task<bool> GetWorkTicketsForReview()
        {
            await GetWorkTicketForReviewAsync();

            //Se a lista estiver vazia então significa que não existe Work Ticket para revisão.
            if (_WorkTicketList == null || _WorkTicketList.Count == 0)
            {
                //No items to review
                await DesktopClient.ShowMessageBoxAsync("Review Empty", String.Format("There are no {0}(s) for review.", DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel), false, false, false);
                DesktopClient.CloseCurrentApplication();
            }
            else
            {
                CreateInputFields();

                //Preenche o campo funcionário com o BadgeNumber conectado
                if (DeviceSettings.CurrentProfile.HasStatusUpdatePromptEmployee)
                {
                    // An employee whose IsEmpty is true is shown by ToString; any other employee
                    // is shown as "Last, First".
                    GetField("EmployeeNo").Value = (this.CurrentEmployee.IsEmpty ? this.CurrentEmployee.ToString() : this.CurrentEmployee.EmployeeLastName + ", " + this.CurrentEmployee.EmployeeFirstName);
                }
                CurrentField = GetField("WorkTicket");
                DesktopClient.activeTextBox.FilterText = string.Empty;
                // Clearing the filter text and the current ticket makes the lookup below start
                // from the full list with nothing preselected.
                _CurrentWorkTicket = null;
                AdjustVisibleFields(CurrentField);
                DesktopClient.ActivateInputFor(CurrentField);
                await WorkTicketLookupAsync();
            }
            // True is returned in both branches, including the one that closes the application.
            return true;
        }
    }
}
