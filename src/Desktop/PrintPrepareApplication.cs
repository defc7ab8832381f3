/*
 * Runs the label-printing step of the desktop client: it loads the printer setup from the server,
 * asks for a label quantity, and can take the user through choosing a print director, printer and
 * label. It then posts one print request for each transaction data set it was given. The
 * constructor queues the non-null data sets. Init loads the config with GetPrintOptionsAsync,
 * builds the fields and picks a label with ReadPrintSetupAsync. Field actions then chain
 * LabelQtyProceed, the optional substitution prompts and RunPrintJobs. The shared fields
 * _PrintDirector, _Printer, _Label and _TranType carry the current selection between these steps,
 * and the print methods read it.
 */
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evtetro.WMS.Desktop.Properties;

namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// A one-by-one input application whose fields are all built in code, and whose print flow
    /// starts from Init.
    /// </summary>
    public class PrintPrepareApplication : EvtetroApplication
    {
        /// <summary>
        /// Filled by GetPrintOptionsAsync. CreateInputFields reads its Select flags, so Init must
        /// load it before the fields are built.
        /// </summary>
        protected PrintConfig _printerConfig = null;
        /// <summary>
        /// Starts as the quantity passed in and is replaced by the quantity the user enters.
        /// CalculateLabelsQty uses it unless the device print method is Auto.
        /// </summary>
        public Int16 NumberOfLabels = 0;

        /// <summary>
        /// When true, RunPrintJobs picks the director, printer and label again for each queued
        /// transaction type. Init sets it, and a manual label pick in LabelLookupAsync clears it so
        /// that the picked label is kept for every job.
        /// </summary>
        public bool _ReReadPrintSetup = false;

        /// <summary>
        /// Result of GetPrintOptionsAsync. Without it the Options action is removed and Auto
        /// printing is not started.
        /// </summary>
        protected bool _PrintSetupSuccess = false;

        /// <summary>
        /// The current director, printer and label selection. LabelQtyProceedAsync refuses to print
        /// unless all three are set, and the Print* methods send their IDs and pattern.
        /// </summary>
        protected PrintDirector _PrintDirector = null;
        protected Printer _Printer = null;
        protected PrintLabel _Label = null;
        /// <summary>
        /// Set in the constructor to the warehouse of the last non-null data set, in the same order
        /// as the queue.
        /// </summary>
        protected string _WarehouseCode = null;
        /// <summary>
        /// Each name is compared, through ToString, with a label's TranType string ("INV", "PO",
        /// "SO", "PLT"). GetPrintLabel's last pass uses ANY as a wildcard.
        /// </summary>
        public enum PrintTranType
        {
            PO = 1,
            SO = 2,
            INV = 3,
            PLT = 4,
            ANY = 5,
        }
        /// <summary>
        /// Chooses which print data set and which label TranType the setup and print methods work
        /// on. RunPrintJobs changes it for each queued job.
        /// </summary>
        protected PrintTranType _TranType;

        /// <summary>
        /// The order in which RunPrintJobs prints: INV, SO, PO, then PLT, holding only the types
        /// whose data was given.
        /// </summary>
        protected List<PrintTranType> _PrintTranQueue = null;

        public PrintConfig PrinterConfig { get { return _printerConfig; } }

        /// <summary>
        /// Only passes through to the base. No print data or print queue is set here.
        /// </summary>
        public PrintPrepareApplication(string title, string key, ApplicationMode mode)
            : base(title, key, mode)
        {
        }

        /// <summary>
        /// Each non-null data argument queues one print job. Passing the IT and PO data, for
        /// example, gives the queue [INV, PO], with _TranType PO and _WarehouseCode taken from the
        /// PO data.
        /// </summary>
        public PrintPrepareApplication(Int16 numberOfLabels,
            ITPrintData itLabelData,
            POPrintData poLabelData,
            SOPrintData soLabelData,
            PalletPrintData pltLabelData)
            : base("Number of Labels", "PrintPrepare", ApplicationMode.OneByOne)
        {
            // Created before the checks below so that the Add calls have a list to add to.
            _PrintTranQueue = new List<PrintTranType>();
            NumberOfLabels = numberOfLabels;
            ITPrintData = itLabelData;
            POPrintData = poLabelData;
            SOPrintData = soLabelData;
            PltPrintData = pltLabelData;

            // The checks run in a fixed order, so a later non-null set overwrites _TranType and
            // _WarehouseCode. The setup first read in Init is therefore for the last type in the
            // queue.
            if (ITPrintData != null)
            {
                _TranType = PrintTranType.INV;
                _WarehouseCode = ITPrintData.WarehouseCode;
                _PrintTranQueue.Add(PrintTranType.INV);
            }

            if (SOPrintData != null)
            {
                _TranType = PrintTranType.SO;
                _WarehouseCode = SOPrintData.WarehouseCode;
                _PrintTranQueue.Add(PrintTranType.SO);
            }

            if (POPrintData != null)
            {
                _TranType = PrintTranType.PO;
                _WarehouseCode = POPrintData.WarehouseCode;
                _PrintTranQueue.Add(PrintTranType.PO);
            }

            if (PltPrintData != null)
            {
                _TranType = PrintTranType.PLT;
                _WarehouseCode = PltPrintData.WarehouseCode;
                _PrintTranQueue.Add(PrintTranType.PLT);
            }

            // Starts the application with an empty action list. The working actions are attached
            // to each field in CreateInputFields.
            Actions = new List<FieldAction>();
        }

        /* Description: Create input field, allowing input depending printer setup options it may have
         * 1) Label Qty
         * if;   1)     SelectServer=1  - Print Director
         * 2)   SelectPrinter=1 - Printer
         * 3)   SelectLabel =1  - Label
         * 4)   PrintMethod =Ask - Label Qty (fields#2)
         */
        public virtual void CreateInputFields()
        {
            // Replaces the whole field list, so any substitution fields added earlier are dropped
            // as well.
            Fields.Clear();
            // The field order matters. Fields[0] is LabelName, and the LabelQty actions are
            // reached by index below. PrintDirector, Printer, Label and LabelQty1 start hidden and
            // are shown step by step by the SetInputTo* methods. Each lookup field is read-only
            // unless the config allows choosing that item.
            Fields = new List<Field>()
            {
                new Field() {Name = "LabelName", Visible = true, ReadOnly = true, Label = "Label Name" },
                new Field() { Name = "LabelQty", ReadOnly = false, Visible = true, Label="Label Qty", Actions = new List<FieldAction>()
                {
                    new FieldAction("Enter", Resources.Tool_Enter, LabelQtyProceed, ""),
                    DesktopClient.CreateKeyboardAction(),
                    new FieldAction("Options", Resources.Tool_Settings, SetInputToPrintDirector, "")}},
                new Field() { Name = "PrintDirector", ReadOnly = !_printerConfig.SelectServer, Visible=false, Label="Director", Actions = new List<FieldAction>()
                { DesktopClient.CreateLookupAction(true, new DoAction(PrintDirectorLookup))}},
                new Field() { Name = "Printer", ReadOnly = !_printerConfig.SelectPrinter, Visible=false, Label="Printer", Actions = new List<FieldAction>()
                { DesktopClient.CreateLookupAction(true, new DoAction(PrinterLookup))}},
                new Field() { Name = "Label", ReadOnly = !_printerConfig.SelectLabel, Visible=false, Label="Label", Actions = new List<FieldAction>()
                { DesktopClient.CreateLookupAction(true, new DoAction(LabelLookup))}},
                new Field() { Name = "LabelQty1", ReadOnly = false, Visible=false, Label="Label Qty", Actions = new List<FieldAction>()
                {
                    new FieldAction("Enter", Resources.Tool_Enter, LabelQtyProceed, ""),
                    DesktopClient.CreateKeyboardAction()}}
            };

            // Starts on the read-only label name. Init moves the focus to LabelQty afterwards.
            CurrentField = Fields[0];

            // Index 2 of the LabelQty actions is Options. Removing it when the setup failed hides
            // the director, printer and label selection steps.
            if (!_PrintSetupSuccess)
            {
                GetField("LabelQty").Actions.RemoveAt(2);
            }
        }

        /* Description: This procedure will setup the print environment before executing request */
        public async override Task Init(string firstField = null, string firstFieldValue = null)
        {
            await Task.Delay(100);

            // Must run before CreateInputFields, which reads _printerConfig's Select flags.
            // GetPrintOptionsAsync always leaves that field non-null.
            _PrintSetupSuccess = await GetPrintOptionsAsync();

            CreateInputFields();
            CurrentField = GetField("LabelQty");
            CurrentField.Visible = true;
            // Shows the quantity passed to the constructor both in the field and in the active
            // text box, so that LabelQtyProceedAsync, which reads the text box, sees it unchanged.
            DesktopClient.activeTextBox.Text = CurrentField.Value = NumberOfLabels.ToString();

            await Task.Delay(100);

            // Set before the setup is read, so that RunPrintJobs reselects the label for each
            // queued type unless the user later picks one by hand.
            _ReReadPrintSetup = true;

            // Picks a director, printer and label for the current _TranType, either from the last
            // used entry or by searching the config.
            await ReadPrintSetupAsync();
            if (_Label != null)
            {
                GetField("LabelName").Value = _Label.LabelPattern;
            }

            // Builds the hidden SUB and SUBDESC fields now. LabelQtyProceedAsync shows them after
            // a valid quantity is entered.
            if (_Label != null && _Label.PromptSubstitutions.Any())
            {
                await PromptForSubstitutionsAsync();
            }

            // Both operands are always evaluated because of the non-short-circuit &. In Auto mode
            // with a loaded setup, printing starts at once with the quantity already shown.
            // Otherwise the user is asked for the quantity.
            if ((DeviceSettings.PrinterConfig.PrintMethod == Desktop.DataAccess.PrintConfig.LabelPrintMethod.Auto) & _PrintSetupSuccess)
            {
                LabelQtyProceed();                
            }
            else
            {
                // Waits briefly and then focuses LabelQty again, since the substitution step may
                // have moved CurrentField.
                await Task.Delay(500);
                CurrentField = GetField("LabelQty");

                DesktopClient.ActivateInputFor(CurrentField);
            }
        }

        /* Decription: This procedure checks to see if the label has a substitutions prompts to display. */
        public async virtual Task PromptForSubstitutionsAsync()
        {
            // Captured before the loop, which changes nextAction for each substitution.
            string nextField = CurrentField.Name;
            DoAction nextAction = () => { GetQtyOrProceed(nextField); };

            // StartsWith("SUB") also matches the SUBDESC fields, so both kinds from an earlier
            // call are removed. This keeps repeated calls from LabelLookupAsync and
            // LabelQtyProceedAsync from adding duplicates.
            Fields.RemoveAll(f => f.Name.StartsWith("SUB"));

            List<Field> newFields = new List<Field>();
            // For each substitution, adds a hidden input field "SUB"+ID that may be left empty,
            // followed by its description field "SUBDESC"+ID. The ID links each field pair back to
            // its substitution.
            foreach (var sub in _Label.PromptSubstitutions)
            {
                Field newSub = new Field("SUB" + sub.ID, sub.PromptMessage, false, false);
                newSub.AllowsEmpty = true;

                // Each Enter action is bound to its own substitution, so SubNextAction knows which
                // prompt was just answered.
                var subcopy = sub;
                nextAction = () => { SubNextAction(subcopy); };

                newSub.Actions = new List<FieldAction>()
                {
                    new FieldAction("Enter", Resources.Tool_Enter, nextAction, ""),
                    DesktopClient.CreateKeyboardAction()
                };
                // A description field shown under the prompt. Its value is the substitution's
                // description text.
                Field newSubDesc = new Field("SUBDESC" + sub.ID, "", true, false, false);

                newSubDesc.Value = sub.Description;

                newFields.Add(newSub);
                newFields.Add(newSubDesc);
            }

            // Added after the fixed fields, so GetField finds them by the names built above.
            Fields.AddRange(newFields);
        }

        /// <summary>
        /// Handles Enter on a substitution prompt. It stores the typed text on the substitution,
        /// which the Print* methods send with the request, then moves to the next prompt or prints
        /// after the last one.
        /// </summary>
        private void SubNextAction(PrintPromptSubstitution sub)
        {
            // The text is stored both in the field and in the substitution's ReplacementText. An
            // empty answer is allowed because AllowsEmpty is set on the field.
            CurrentField.Value = sub.ReplacementText = DesktopClient.activeTextBox.Text;
            // Finds the answered substitution by comparing with ==. With three prompts, for
            // example, Enter on the second (i=1) shows the third, and Enter on the third (i+1 ==
            // 3) runs the print jobs.
            for (int i = 0; i < _Label.PromptSubstitutions.Count; i++)
            {
                if (_Label.PromptSubstitutions[i] == sub)
                {
                    if (i + 1 == _Label.PromptSubstitutions.Count)
                    {
                        RunPrintJobs();
                        return;
                    }
                    // The next prompt's pair was created hidden, so both fields are made visible
                    // before the input is moved there.
                    CurrentField = GetField("SUB" + _Label.PromptSubstitutions[i + 1].ID);
                    CurrentField.Visible = true;
                    GetField("SUBDESC" + _Label.PromptSubstitutions[i + 1].ID).Visible = true;
                    DesktopClient.ActivateInputFor(CurrentField.Name);
                    return;
                }
            }
        }

        /* Description: Determine how to proceed when the last prompt substitution is empty depending on the print method. */
        public virtual void GetQtyOrProceed(string fieldName)
        {
            // Auto mode with a loaded setup prints straight away. Otherwise focus returns to the
            // named field so that a quantity can be entered.
            if ((DeviceSettings.PrinterConfig.PrintMethod == PrintConfig.LabelPrintMethod.Auto) & _PrintSetupSuccess)
            {
                LabelQtyProceed();               
            }
            else
            {
                DesktopClient.ActivateInputFor(fieldName);
            }
        }

        // Description: Determines how to proceed after entering a quantity to print.
        public void LabelQtyProceed()
        {
            // Starts the async work and returns without waiting for it, so that it can serve as a
            // field Enter action.
            LabelQtyProceedAsync();
        }

        /// <summary>
        /// Handles Enter on either quantity field. It checks the quantity and the selection, then
        /// moves to the substitution prompts or runs the print jobs.
        /// </summary>
        public async virtual Task LabelQtyProceedAsync()
        {
            try
            {
                // The value comes from the active text box, because the field's own value is not
                // yet updated when Enter is pressed.
                CurrentField.Value = DesktopClient.activeTextBox.Text.Trim();
                short nNumOfLabels = 0;

                // Text outside 1..32767, such as "0" or "40000", ends in "Not valid quantity".
                if (Int16.TryParse(CurrentField.Value, out nNumOfLabels) && nNumOfLabels > 0)
                {
                    //Check to make sure that printing is available, if not display error.
                    if (_PrintDirector == null || _Printer == null || _Label == null)
                    {
                        // Any of the three may be missing, for example after a cancelled lookup, a
                        // failed setup read, or a config without matching labels.
                        await DesktopClient.ShowMessageBoxAsync("Error", "Printing is not available. Check your printing configuration.",
                            false, false, false);
                        return;
                    }

                    // Both quantity fields are kept equal, so either one shows the number that
                    // will be printed.
                    GetField("LabelQty1").ValueAsInt16 = GetField("LabelQty").ValueAsInt16 = nNumOfLabels;


                    // CalculateLabelsQty reads this for every job that is not in Auto mode.
                    NumberOfLabels = nNumOfLabels;

                    //Check prompt Substitution
                    if (_Label.PromptSubstitutions.Any())
                    {
                        // Only the first prompt is shown here. SubNextAction moves through the
                        // rest, and printing starts after the last one.
                        PrintPromptSubstitution subldl = _Label.PromptSubstitutions[0];

                        // When the looked-up SUBDESC field has an empty name, the substitution
                        // fields are built before they are shown.
                        if (GetField("SUBDESC" + subldl.ID).Name.IsNullOrEmpty())
                        {
                            await PromptForSubstitutionsAsync();
                        }

                        // Shows the first prompt and its description, which were created hidden.
                        GetField("SUB" + subldl.ID).Visible = GetField("SUBDESC" + subldl.ID).Visible = true;
                        GetField("SUBDESC" + subldl.ID).Value = subldl.Description.NullToEmptyString();
                        CurrentField = GetField("SUB" + subldl.ID);

                        DesktopClient.ActivateInputFor(CurrentField.Name);

                        return;
                    }

                    // Reached only when the label has no prompts.
                    RunPrintJobs();
                }
                else
                {
                    // Shown for text that does not parse as a 16-bit integer or for a quantity of
                    // zero or less. Focus goes back to LabelQty, even if the entry was typed in
                    // LabelQty1.
                    await DesktopClient.ShowMessageBoxAsync("Error", "Not valid quantity.", false, false, false);
                    DesktopClient.ActivateInputFor("LabelQty");
                }
            }
            catch (System.Exception ex)
            {
                // Any exception in this flow only shows its message. The application stays open.
                await DesktopClient.ShowMessageBoxAsync("Error", ex.Message, false, false, false);
            }
        }

        /// <summary>
        /// Prints each queued transaction type in order, then closes the application whatever the
        /// print methods returned.
        /// </summary>
        public async virtual Task RunPrintJobs()
        {
            // _TranType is changed for each job, so the setup read and the print method below both
            // work on that type's data.
            foreach (PrintTranType trantype in _PrintTranQueue)
            {
                _TranType = trantype;
                // With automatic selection still active, each type gets its own director, printer
                // and label. After a manual pick, the picked selection is used for every type.
                if (_ReReadPrintSetup)
                    ReadPrintSetupAsync();
                if (_TranType == PrintTranType.INV)
                {
                    await PrintITData();
                }
                else if (_TranType == PrintTranType.PO)
                {
                    await PrintPOData();
                }
                else if (_TranType == PrintTranType.SO)
                {
                    await PrintSOData();
                }
                else if (_TranType == PrintTranType.PLT)
                {
                    await PrintPltData();
                }
            }

            // Reached after the loop, whether or not any job failed.
            DesktopClient.CloseCurrentApplication();
        }


        /*
            Function: SetInputToPrintDirector
            Description: Process when entering options defined in the input control options, allowing the user
            go through steps to select which Print Director, printer, label to use for printing, also entering the desired
            label quantity for printing
        */
        protected virtual void SetInputToPrintDirector()
        {
            // Starts the Options flow: director, then printer, then label, then the LabelQty1
            // quantity. Each step fills itself from the current selection and moves on when the
            // config does not let the user choose that item.
            GetField("LabelQty").Visible = false;
            CurrentField = GetField("PrintDirector");
            CurrentField.Visible = true;

            AdjustVisibleFields("PrintDirector");

            // A selectable director opens the lookup, and its result continues to
            // SetInputToPrinter.
            if (_printerConfig.SelectServer) //User had option to select server
            {
                AdjustVisibleFields("PrintDirector");
                DesktopClient.ActivateInputFor(CurrentField);

                PrintDirectorLookup();
            }
            else
            {
                // Shows the director already selected, or an empty text when there is none, before
                // moving on.
                CurrentField.Value = CurrentField.Text = (_PrintDirector == null) ? String.Empty : _PrintDirector.Name;
                SetInputToPrinter();  //call SetInput To Printer automatically
            }
        }

        /*
        Function: SetInputToPrinter
        Description: Process when entering options defined in the input control options, allowing the user
        go through steps to select which Print Director, printer, label to use for printing, also entering the desired
        label quantity for printing
        */
        protected void SetInputToPrinter()
        {
            // Second step of the Options flow. It either opens the printer lookup or keeps the
            // current printer and moves on to the label.
            CurrentField = GetField("Printer");
            CurrentField.Visible = true;

            // When choosing is allowed, PrinterLookupAsync continues to SetInputToLabel after a
            // selection.
            if (_printerConfig.SelectPrinter)
            {
                AdjustVisibleFields("Printer");
                DesktopClient.ActivateInputFor(CurrentField);

                PrinterLookup();
            }
            else
            {
                // Keeps the printer chosen by the setup read and shows its name, or an empty text
                // when there is none.
                CurrentField.Value = CurrentField.Text = (_Printer == null) ? String.Empty : _Printer.Name;

                //Automatecally apply label or next printer.
                SetInputToLabel();
            }
        }

        /// <summary>
        /// Picks a label for the current type from the current printer only. The first match wins,
        /// in this order: user and default, user, warehouse and default, warehouse. For example,
        /// when no label has the user's ID, a default label for the warehouse is taken before a
        /// non-default one. Returns null when nothing matches, or when _TranType is ANY.
        /// </summary>
        private PrintLabel GetDefaultLabelForPrinter()
        {
            PrintLabel defLabel = null;

            if (_TranType == PrintTranType.INV)
            {
                //INVENTORY ADJUSTMENT - Find first label that has user id match and is default
                //Then find first lable that contains user id match
                //Then find first label that has warehouse match and is default
                //Then find first label that contains label warehouse match
                defLabel = _Printer.Labels.FirstOrDefault(l => l.UserID == ITPrintData.UserID && l.TranType == "INV" && l.IsDefault)
                    ?? _Printer.Labels.FirstOrDefault(l => l.UserID == ITPrintData.UserID && l.TranType == "INV")
                    ?? _Printer.Labels.FirstOrDefault(l => l.WarehouseCode == ITPrintData.WarehouseCode && l.TranType == "INV" && l.IsDefault)
                    ?? _Printer.Labels.FirstOrDefault(l => l.WarehouseCode == ITPrintData.WarehouseCode && l.TranType == "INV");
            }
            else if (_TranType == PrintTranType.PO)
            {
                //PURCHASE ORDER - Find first label that has user id match and is default
                //Then find first lable that contains user id match
                //Then find first label that has warehouse match and is default
                //Then find first label that contains label warehouse match
                defLabel = _Printer.Labels.FirstOrDefault(l => l.UserID == POPrintData.UserID && l.TranType == "PO" && l.IsDefault)
                    ?? _Printer.Labels.FirstOrDefault(l => l.UserID == POPrintData.UserID && l.TranType == "PO")
                    ?? _Printer.Labels.FirstOrDefault(l => l.WarehouseCode == POPrintData.WarehouseCode && l.TranType == "PO" && l.IsDefault)
                    ?? _Printer.Labels.FirstOrDefault(l => l.WarehouseCode == POPrintData.WarehouseCode && l.TranType == "PO");
            }
            else if (_TranType == PrintTranType.SO)
            {
                //SALES ORDER - Find first label that has user id match and is default
                //Then find first lable that contains user id match
                //Then find first label that has warehouse match and is default
                //Then find first label that contains label warehouse match
                defLabel = _Printer.Labels.FirstOrDefault(l => l.UserID == SOPrintData.UserID && l.TranType == "SO" && l.IsDefault)
                    ?? _Printer.Labels.FirstOrDefault(l => l.UserID == SOPrintData.UserID && l.TranType == "SO")
                    ?? _Printer.Labels.FirstOrDefault(l => l.WarehouseCode == SOPrintData.WarehouseCode && l.TranType == "SO" && l.IsDefault)
                    ?? _Printer.Labels.FirstOrDefault(l => l.WarehouseCode == SOPrintData.WarehouseCode && l.TranType == "SO");
            }
            else if (_TranType == PrintTranType.PLT)
            {
                //PALLET - Find first label that has user id match and is default
                //Then find first lable that contains user id match
                //Then find first label that has warehouse match and is default
                //Then find first label that contains label warehouse match
                defLabel = _Printer.Labels.FirstOrDefault(l => l.UserID == PltPrintData.UserID && l.TranType == "PLT" && l.IsDefault)
                    ?? _Printer.Labels.FirstOrDefault(l => l.UserID == PltPrintData.UserID && l.TranType == "PLT")
                    ?? _Printer.Labels.FirstOrDefault(l => l.WarehouseCode == PltPrintData.WarehouseCode && l.TranType == "PLT" && l.IsDefault)
                    ?? _Printer.Labels.FirstOrDefault(l => l.WarehouseCode == PltPrintData.WarehouseCode && l.TranType == "PLT");
            }

            // Null means no label on this printer matched the current type.
            return defLabel;
        }

        /// <summary>
        /// Last step of the Options flow. It shows the second quantity field, whose Enter action is
        /// LabelQtyProceed.
        /// </summary>
        protected virtual void SetInputToLabelQty()
        {
            CurrentField = GetField("LabelQty1");
            CurrentField.Visible = true;
            AdjustVisibleFields("LabelQty1");
            DesktopClient.ActivateInputFor(CurrentField);
        }

        //  Set right control for input depending on the print config.
        private void SetInputToLabel()
        {
            // Third step of the Options flow. The value is cleared first so that a previous label
            // name is not left showing.
            CurrentField = GetField("Label");
            CurrentField.Visible = true;
            CurrentField.Value = string.Empty;

            // When choosing is allowed, LabelLookupAsync picks the label and moves on to the
            // quantity.
            if (_printerConfig.SelectLabel)
            {
                AdjustVisibleFields("Label");
                DesktopClient.ActivateInputFor(CurrentField);

                LabelLookup();
            }
            else
            {
                // Removes the lookup action, because the label here is set automatically.
                CurrentField.Actions.Clear();

                // Without a printer the existing _Label is left as it is.
                if (_Printer != null)
                {
                    _Label = GetDefaultLabelForPrinter();
                }

                // The field stays empty when no default label was found.
                if (_Label != null)
                    CurrentField.Value = CurrentField.Text = _Label.LabelPattern;

                SetInputToLabelQty();
            }
        }

        /// <summary>
        /// Starts the lookup without waiting, so that it can serve as a DoAction.
        /// </summary>
        protected void PrintDirectorLookup()
        {
            PrintDirectorLookupAsync();
        }
        /// <summary>
        /// Lets the user pick a print director from the config and continues to the printer step.
        /// </summary>
        protected async Task PrintDirectorLookupAsync()
        {
            try
            {
                // Cleared first, so a cancelled or failed lookup leaves no director and
                // LabelQtyProceedAsync reports that printing is not available.
                _PrintDirector = null;

                // The text typed in the lookup box narrows the list. Both sides are upper-cased,
                // so the match ignores case.
                string strFilter = DesktopClient.activeTextBox.FilterText.Trim();

                // The list holds copies that carry only ID and Name. The full director, with its
                // printers, is found again by ID after the selection.
                var filtered = from d in _printerConfig.PrintDirectors
                               select new PrintDirector { ID = d.ID, Name = d.Name } into d
                               where d.Name.ToUpper().ContainsOrStartsWith(strFilter.ToUpper())
                               select d;

                // A null result means nothing was chosen, and the flow stops here.
                PrintDirector selected = await DesktopClient.ShowLookupAsync<PrintDirector>("Print Director Lookup", "Select Print Director", filtered.ToSortedBindingList());

                if (selected != null)
                {
                    DesktopClient.SetInputText(selected.Name);
                    CurrentField.Value = CurrentField.Text = selected.Name;
                    // Resolves the chosen copy back to the configured director, whose Printers the
                    // next step reads.
                    _PrintDirector = _printerConfig.PrintDirectors.FirstOrDefault(pd => pd.ID == selected.ID);

                    SetInputToPrinter();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Starts the printer lookup without waiting, so that it can serve as a DoAction.
        /// </summary>
        protected void PrinterLookup()
        {
            PrinterLookupAsync();
        }
        /// <summary>
        /// Lets the user pick one of the current director's printers and continues to the label
        /// step. It needs _PrintDirector to be set.
        /// </summary>
        protected async Task PrinterLookupAsync()
        {
            try
            {
                _Printer = null;

                //Allow user to also select filtered printers from lookup table
                string strFilter = DesktopClient.activeTextBox.FilterText.Trim();

                // Lists ID and Name copies of the printers, filtered by the typed text with case
                // ignored, as in the director lookup.
                var filtered = from p in _PrintDirector.Printers
                               select new Printer { ID = p.ID, Name = p.Name } into p
                               where p.Name.ToUpper().ContainsOrStartsWith(strFilter.ToUpper())
                               select p;

                Printer selected = await DesktopClient.ShowLookupAsync<Printer>("Printer Lookup", "Select Printer", filtered.ToSortedBindingList());

                if (selected != null)
                {
                    DesktopClient.SetInputText(selected.Name);
                    CurrentField.Value = CurrentField.Text = selected.Name;
                    // Resolves the chosen copy back to the configured printer, whose Labels the
                    // label step reads.
                    _Printer = _PrintDirector.Printers.FirstOrDefault(p => p.ID == selected.ID);

                    SetInputToLabel();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Starts the label lookup without waiting, so that it can serve as a DoAction.
        /// </summary>
        protected void LabelLookup()
        {
            LabelLookupAsync();
        }
        /// <summary>
        /// Builds a candidate list of labels for the current transaction type, lets the user pick
        /// one, then rebuilds the substitution prompts and moves to the quantity step.
        /// </summary>
        protected async Task LabelLookupAsync()
        {
            try
            {
                // Collects labels from every printer of the current director, not only from the
                // selected printer.
                List<PrintLabel> oLabelsList = new List<PrintLabel>();

                // Cleared first, so a cancelled lookup leaves no label.
                _Label = null;
                PrintData oPrintData = null;
                // Each type block adds the labels of that type whose user matches or is "ALL",
                // then those whose warehouse matches or is "ALL". oPrintData remembers the data
                // set for the checks that follow.
                if (_TranType == PrintTranType.INV)
                {
                    oPrintData = ITPrintData;

                    _PrintDirector.Printers.ForEach(prn =>
                    {
                        //Get labels where the user matches or is set to ALL
                        oLabelsList.AddRange(
                            prn.Labels.Where(l => (l.UserID == ITPrintData.UserID || l.UserID == "ALL") && l.TranType == "INV")
                            .ToList());

                        //Get labels where the warehouse matches or is set to ALL
                        oLabelsList.AddRange(
                            prn.Labels.Where(l => (l.WarehouseCode == ITPrintData.WarehouseCode || l.WarehouseCode == "ALL") && l.TranType == "INV")
                            .ToList());
                    });
                }
                if (_TranType == PrintTranType.PO)
                {
                    oPrintData = POPrintData;

                    _PrintDirector.Printers.ForEach(prn =>
                    {
                        //Get labels where the user matches or is set to ALL
                        oLabelsList.AddRange(
                            prn.Labels.Where(l => (l.UserID == POPrintData.UserID || l.UserID == "ALL") && l.TranType == "PO")
                            .ToList());

                        //Get labels where the warehouse matches or is set to ALL
                        oLabelsList.AddRange(
                            prn.Labels.Where(l => (l.WarehouseCode == POPrintData.WarehouseCode || l.WarehouseCode == "ALL") && l.TranType == "PO")
                            .ToList());
                    });
                }
                if (_TranType == PrintTranType.SO)
                {
                    oPrintData = SOPrintData;

                    _PrintDirector.Printers.ForEach(prn =>
                    {
                        //Get labels where the user matches or is set to ALL
                        oLabelsList.AddRange(
                            prn.Labels.Where(l => (l.UserID == SOPrintData.UserID || l.UserID == "ALL") && l.TranType == "SO")
                            .ToList());

                        //Get labels where the warehouse matches or is set to ALL
                        oLabelsList.AddRange(
                            prn.Labels.Where(l => (l.WarehouseCode == SOPrintData.WarehouseCode || l.WarehouseCode == "ALL") && l.TranType == "SO")
                            .ToList());
                    });
                }
                if (_TranType == PrintTranType.PLT)
                {
                    oPrintData = PltPrintData;

                    _PrintDirector.Printers.ForEach(prn =>
                    {
                        //Get labels where the user matches or is set to ALL
                        oLabelsList.AddRange(
                            prn.Labels.Where(l => (l.UserID == PltPrintData.UserID || l.UserID == "ALL") && l.TranType == "PLT")
                            .ToList());

                        //Get labels where the warehouse matches or is set to ALL
                        oLabelsList.AddRange(
                            prn.Labels.Where(l => (l.WarehouseCode == PltPrintData.WarehouseCode || l.WarehouseCode == "ALL") && l.TranType == "PLT")
                            .ToList());
                    });
                }

                // Adds the selected printer's labels with TranType "ALL", found by user and by
                // warehouse in the same way as above.
                var rUser = _Printer.Labels.Where(l => (l.UserID == oPrintData.UserID || l.UserID == "ALL") && l.TranType == "ALL").ToList();
                var rWarehouse = _Printer.Labels.Where(l => (l.WarehouseCode == oPrintData.WarehouseCode || l.WarehouseCode == "ALL") && l.TranType == "ALL").ToList();

                // A TranType "ALL" label is added only if no label with the same pattern and user
                // is already listed.
                rUser.ForEach(ul =>
                {
                    if (!oLabelsList.Any(l => l.LabelPattern == ul.LabelPattern && l.UserID == ul.UserID))
                        oLabelsList.Add(ul);
                });

                // The same check for the warehouse list, comparing pattern and warehouse code.
                rWarehouse.ForEach(wl =>
                {
                    if (!oLabelsList.Any(l => l.LabelPattern == wl.LabelPattern && l.WarehouseCode == wl.WarehouseCode))
                        oLabelsList.Add(wl);
                });

                //Select all labels and fill in a binding list
                var labelsFiltered = from l in oLabelsList
                                     select new { ID = l.ID, LabelPattern = l.LabelPattern, WarehouseCode = l.WarehouseCode };


                // The lookup shows only ID, pattern and warehouse. A null result leaves _Label
                // cleared.
                var selected = await DesktopClient.ShowLookupAsync("Label Lookup", "Select Label", labelsFiltered.ToSortedBindingList());

                if (selected != null)
                {
                    GetField("LabelName").Value = selected.LabelPattern ?? "";
                    DesktopClient.SetInputText(selected.LabelPattern);
                    CurrentField.Value = CurrentField.Text = selected.LabelPattern;
                    // The picked label may belong to another printer of the director. The search
                    // first tries the selected printer, then each printer in turn, and stops at
                    // the first ID match.
                    _Label = _Printer.Labels.FirstOrDefault(l => l.ID == selected.ID);
                    if (_Label == null)
                    {
                        foreach (Printer pn in _PrintDirector.Printers)
                        {
                            _Label = pn.Labels.FirstOrDefault(l => l.ID == selected.ID);
                            if (_Label != null)
                            {
                                break;
                            }
                        }
                    }
                    // Keeps this manual choice for every queued job, instead of letting
                    // RunPrintJobs pick again.
                    _ReReadPrintSetup = false;
                    // The chosen label may have different prompts, so the SUB and SUBDESC fields
                    // are rebuilt.
                    await PromptForSubstitutionsAsync();

                    SetInputToLabelQty();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /* Print label setup is saved in a cache, this function will try to get the print file that was last used.*/
        private bool GetLasUsedLabel()
        {
            // All three are cleared first, so a type without a remembered entry returns false. The
            // type's LastUsedLabels entry is resolved in a chain: the director by ID, the printer
            // by ID within that director, then the label by type and pattern on that printer.
            _PrintDirector = null;
            _Printer = null;
            _Label = null;

            try
            {
                // Only the block matching _TranType runs. If an ID is not found, the next lookup
                // throws, and the catch leaves the selection incomplete.
                if (_TranType == PrintTranType.INV)
                {
                    LastUsedLabel lastUseITLabel = _printerConfig.LastUsedLabels.FirstOrDefault(l => l.TranType == "INV");

                    if (lastUseITLabel != null)
                    {
                        _PrintDirector = _printerConfig.PrintDirectors.FirstOrDefault(pd => pd.ID == lastUseITLabel.PrintDirectorID);
                        _Printer = _PrintDirector.Printers.FirstOrDefault(prn => prn.ID == lastUseITLabel.PrinterID);
                        _Label = _Printer.Labels.Find(l => (l.TranType == "INV") && l.LabelPattern == lastUseITLabel.LastUseLabelPattern);
                    }
                }
                if (_TranType == PrintTranType.SO)
                {
                    LastUsedLabel lastUseSOLabel = _printerConfig.LastUsedLabels.FirstOrDefault(l => l.TranType == "SO");

                    if (lastUseSOLabel != null)
                    {
                        _PrintDirector = _printerConfig.PrintDirectors.FirstOrDefault(pd => pd.ID == lastUseSOLabel.PrintDirectorID);
                        _Printer = _PrintDirector.Printers.FirstOrDefault(prn => prn.ID == lastUseSOLabel.PrinterID);
                        _Label = _Printer.Labels.Find(l => (l.TranType == "SO") && l.LabelPattern == lastUseSOLabel.LastUseLabelPattern);
                    }
                }
                if (_TranType == PrintTranType.PO)
                {
                    LastUsedLabel lastUsePOLabel = _printerConfig.LastUsedLabels.FirstOrDefault(l => l.TranType == "PO");

                    if (lastUsePOLabel != null)
                    {
                        _PrintDirector = _printerConfig.PrintDirectors.FirstOrDefault(pd => pd.ID == lastUsePOLabel.PrintDirectorID);
                        _Printer = _PrintDirector.Printers.FirstOrDefault(prn => prn.ID == lastUsePOLabel.PrinterID);
                        _Label = _Printer.Labels.Find(l => (l.TranType == "PO") && l.LabelPattern == lastUsePOLabel.LastUseLabelPattern);
                    }
                }
                if (_TranType == PrintTranType.PLT)
                {
                    LastUsedLabel lastUsePltLabel = _printerConfig.LastUsedLabels.FirstOrDefault(l => l.TranType == "PLT");

                    if (lastUsePltLabel != null)
                    {
                        _PrintDirector = _printerConfig.PrintDirectors.FirstOrDefault(pd => pd.ID == lastUsePltLabel.PrintDirectorID);
                        _Printer = _PrintDirector.Printers.FirstOrDefault(prn => prn.ID == lastUsePltLabel.PrinterID);
                        _Label = _Printer.Labels.Find(l => (l.TranType == "PLT") && l.LabelPattern == lastUsePltLabel.LastUseLabelPattern);
                    }
                }
            }
            catch (Exception ex)
            {
            }

            // True only when all three were found. The non-short-circuit & evaluates every check.
            return _Label != null & _Printer != null & _PrintDirector != null;
        }

        /// <summary>
        /// True when any label of any printer under any director has TranType "ALL".
        /// ReadPrintSetupAsync then skips the remembered label.
        /// </summary>
        private bool IsAllTranTypeExists()
        {
            if (_printerConfig.PrintDirectors.Exists(d => d.Printers.Exists(p => p.Labels.Exists(l => l.TranType == "ALL"))))
                return true;
            return false;
        }

        /// <summary>
        /// Searches the directors in config order and, inside one director, tries up to seven
        /// passes over its printers before going on to the next director. The first printer with a
        /// match sets _Printer and _PrintDirector. Even the loosest pass in an earlier director
        /// therefore wins over an exact match in a later one.
        /// </summary>
        private PrintLabel GetPrintLabel(PrintData prnData)
        {
            PrintLabel oLabel = null;

            // The caller must clear _Printer and _PrintDirector beforehand, because the check at
            // the end of this loop reads them to decide when to stop.
            foreach (PrintDirector pd in _printerConfig.PrintDirectors)
            {
                if (oLabel == null)
                {
                    foreach (Printer pn in pd.Printers)
                    {
                        // Passes 1 and 2 look for a label of this type for the user, the default
                        // one first. _TranType.ToString() gives names such as "INV" or "PO".
                        oLabel = pn.Labels.Find(l => (l.TranType == _TranType.ToString()) && l.UserID == prnData.UserID && l.IsDefault);
                        if (oLabel != null)
                        {
                            _Printer = pn;
                            _PrintDirector = pd;
                            break;
                        }
                    }
                }
                if (oLabel == null)
                {
                    foreach (Printer pn in pd.Printers)
                    {
                        oLabel = pn.Labels.Find(l => (l.TranType == _TranType.ToString()) && l.UserID == prnData.UserID && !l.IsDefault);
                        if (oLabel != null)
                        {
                            _Printer = pn;
                            _PrintDirector = pd;
                            break;
                        }
                    }
                }
                if (oLabel == null)
                {
                    foreach (Printer pn in pd.Printers)
                    {
                        oLabel = pn.Labels.Find(l => (l.TranType == _TranType.ToString()) && l.WarehouseCode == prnData.WarehouseCode && l.IsDefault);
                        if (oLabel != null)
                        {
                            _Printer = pn;
                            _PrintDirector = pd;
                            break;
                        }
                    }
                }
                if (oLabel == null)
                {
                    foreach (Printer pn in pd.Printers)
                    {
                        oLabel = pn.Labels.Find(l => (l.TranType == _TranType.ToString()) && l.WarehouseCode == prnData.WarehouseCode && !l.IsDefault);
                        if (oLabel != null)
                        {
                            _Printer = pn;
                            _PrintDirector = pd;
                            break;
                        }
                    }
                }
                if (oLabel == null)
                {
                    foreach (Printer pn in pd.Printers)
                    {
                        // Pass 5 takes the first label for this warehouse whose TranType or UserID
                        // is "ALL". Unlike the earlier passes, it ignores the transaction type.
                        oLabel = pn.Labels.Find(l => ((l.WarehouseCode == prnData.WarehouseCode && (l.TranType == "ALL" || l.UserID == "ALL"))));
                        if (oLabel != null)
                        {
                            _Printer = pn;
                            _PrintDirector = pd;
                            break;
                        }
                    }
                }
                if (oLabel == null)
                {
                    foreach (Printer pn in pd.Printers)
                    {
                        // Pass 6 takes any label whose TranType or UserID is "ALL", with a default
                        // label preferred on each printer.
                        oLabel = pn.Labels.FirstOrDefault(l => ((l.TranType == "ALL" || l.UserID == "ALL") && l.IsDefault));
                        if (oLabel == null)
                            oLabel = pn.Labels.FirstOrDefault(l => ((l.TranType == "ALL" || l.UserID == "ALL")));
                        if (oLabel != null)
                        {
                            _Printer = pn;
                            _PrintDirector = pd;
                            break;
                        }
                    }
                }
                if (oLabel == null)
                {
                    foreach (Printer pn in pd.Printers)
                    {
                        // Pass 7 takes a label of type "ANY" or of this type, for this warehouse
                        // or for warehouse "ANY".
                        oLabel = pn.Labels.Find(l => (l.TranType == PrintTranType.ANY.ToString() || l.TranType == _TranType.ToString())
                        && (l.WarehouseCode == prnData.WarehouseCode || l.WarehouseCode == "ANY"));
                        if (oLabel != null)
                        {
                            _Printer = pn;
                            _PrintDirector = pd;
                            break;
                        }
                    }
                }

                // Stops at the first director where a match set both fields.
                if (_PrintDirector != null & _Printer != null)
                    break;
            }

            // Null when no pass matched in any director. _Printer and _PrintDirector then stay as
            // the caller left them.
            return oLabel;
        }

        /* Function: ReadPrintSetupAsync */
        protected async Task ReadPrintSetupAsync()
        {
            try
            {
                // A remembered label is used only when remembering is on and no label has TranType
                // "ALL". When it is found, the search below is skipped.
                if (_printerConfig.RememberLastUsed)
                {
                    //Use the last used label only when no label has tran type ALL
                    if (!IsAllTranTypeExists())
                    {
                        // Returns early only when the remembered director, printer and label were
                        // all found.
                        if (GetLasUsedLabel())
                            return;
                    }
                }

                // Cleared because GetPrintLabel relies on empty fields for its stop check, and
                // because a failed last-used lookup may have left some of them set.
                _PrintDirector = null;
                _Printer = null;
                _Label = null;
                if (_TranType == PrintTranType.INV)
                {
                    _Label = GetPrintLabel(ITPrintData);
                }
                if (_TranType == PrintTranType.PO)
                {
                    _Label = GetPrintLabel(POPrintData);
                }
                if (_TranType == PrintTranType.SO)
                {
                    _Label = GetPrintLabel(SOPrintData);
                }
                if (_TranType == PrintTranType.PLT)
                {
                    _Label = GetPrintLabel(PltPrintData);
                }

                // Shown once per failed read. Init and each RunPrintJobs pass can therefore show
                // it.
                if (_Label == null)
                    await DesktopClient.ShowMessageBoxAsync("Print Error", string.Format(
                        "There are no label specified for printing."), false, false, false);
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Sends the inventory print request with the current selection. It returns false on a
        /// missing response, on a reported error or on an exception, each after a message.
        /// </summary>
        protected async Task<bool> PrintITData()
        {
            try
            {
                // Resolves the print endpoint path before the data set is filled in.
                string printUrl = GetITPrintUrl();

                ITPrintData.PrintDirector = _PrintDirector.ID;
                ITPrintData.PrinterID = _Printer.ID;
                ITPrintData.LabelFileName = _Label.LabelPattern;
                ITPrintData.RememberLastUsedLabel = _printerConfig.RememberLastUsed;
                // Uses the quantity entered by the user, or the item quantity in Auto mode.
                ITPrintData.LabelsQty = (Int32)CalculateLabelsQty(ITPrintData);
                // Appends the label's prompts, including the ReplacementText typed in the SUB
                // fields.
                ITPrintData.PromptSubstitutions.AddRange(_Label.PromptSubstitutions);

                // Sends the data set as JSON, with a wait message on screen.
                ResponseSet rs = await DesktopClient.PostJsonResponseSetAsync(printUrl, ITPrintData,
                    "Please wait. Printing in progress...", true, 45, CompressionRequestMode.None);

                // A null response is treated as a failure of the whole request.
                if (rs == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Error has occured while print inventory label.",
                        false, false, false);
                    return false;
                }

                // A failure counts only when BooleanValue is false and an error description is
                // given. A false result without a description is handled as success.
                if (!rs.BooleanValue && !String.IsNullOrEmpty(rs.ErrorDescription))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", rs.ErrorDescription, false, false, false);
                    return false;
                }
                else
                {
                    // Cleared after success so that the data set is not sent again.
                    ITPrintData = null;
                }
            }
            catch (Exception err)
            {
                // Writes the error to the console and shows a message, then returns false.
                System.Console.WriteLine(String.Format("Error has occured in PrintITData. {0}.", err.Message));
                await DesktopClient.ShowMessageBoxAsync("Error", "Error has occured while print inventory label.",
                    false, false, false);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same steps as PrintITData for the purchase order data. Unlike PrintITData, an exception
        /// here is only written to the console and the method still returns true.
        /// </summary>
        protected async Task<bool> PrintPOData()
        {
            try
            {
                POPrintData.PrintDirector = _PrintDirector.ID;
                POPrintData.PrinterID = _Printer.ID;
                POPrintData.LabelFileName = _Label.LabelPattern;
                POPrintData.RememberLastUsedLabel = _printerConfig.RememberLastUsed;
                POPrintData.LabelsQty = (Int32)CalculateLabelsQty(POPrintData);
                POPrintData.PromptSubstitutions.AddRange(_Label.PromptSubstitutions);

                ResponseSet rs = await DesktopClient.PostJsonResponseSetAsync(GetPOPrintUrl(), POPrintData,
                    "Please wait. Printing in progress...", true, 45, CompressionRequestMode.None);

                if (rs == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Error has occured while print purchase order label.",
                        false, false, false);
                    return false;
                }

                if (!rs.BooleanValue && !String.IsNullOrEmpty(rs.ErrorDescription))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", rs.ErrorDescription, false, false, false);
                    return false;
                }
                else
                {
                    POPrintData = null;
                }
            }
            catch (Exception err)
            {
                // No message is shown for an exception, and the method goes on to return true.
                System.Console.WriteLine(String.Format("Error has occured in PrintPOData. {0}.", err.Message));
            }
            return true;
        }

        /// <summary>
        /// Same steps as PrintPOData for the sales order data. An exception is also only written to
        /// the console, and the method returns true.
        /// </summary>
        protected async Task<bool> PrintSOData()
        {
            try
            {
                SOPrintData.PrintDirector = _PrintDirector.ID;
                SOPrintData.PrinterID = _Printer.ID;
                SOPrintData.LabelFileName = _Label.LabelPattern;
                SOPrintData.RememberLastUsedLabel = _printerConfig.RememberLastUsed;

                SOPrintData.LabelsQty = (Int32)CalculateLabelsQty(SOPrintData);
                SOPrintData.PromptSubstitutions.AddRange(_Label.PromptSubstitutions);

                ResponseSet rs = await DesktopClient.PostJsonResponseSetAsync(GetSOPrintUrl(), SOPrintData,
                    "Please wait. Printing in progress...", true, 45, CompressionRequestMode.None);

                if (rs == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Error has occured while print sales order label.",
                        false, false, false);
                    return false;
                }

                if (!rs.BooleanValue && !String.IsNullOrEmpty(rs.ErrorDescription))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", rs.ErrorDescription, false, false, false);
                    return false;
                }
                else
                {
                    SOPrintData = null;
                }
            }
            catch (Exception err)
            {
                System.Console.WriteLine(String.Format("Error has occured in PrintSOData. {0}.", err.Message));
            }
            return true;
        }

        /// <summary>
        /// Same steps as PrintPOData for the pallet data. An exception is also only written to the
        /// console, and the method returns true.
        /// </summary>
        protected async Task<bool> PrintPltData()
        {
            try
            {
                PltPrintData.PrintDirector = _PrintDirector.ID;
                PltPrintData.PrinterID = _Printer.ID;
                PltPrintData.LabelFileName = _Label.LabelPattern;
                PltPrintData.RememberLastUsedLabel = _printerConfig.RememberLastUsed;

                PltPrintData.LabelsQty = (Int32)CalculateLabelsQty(PltPrintData);
                PltPrintData.PromptSubstitutions.AddRange(_Label.PromptSubstitutions);

                ResponseSet rs = await DesktopClient.PostJsonResponseSetAsync(GetPLTPrintUrl(), PltPrintData,
                    "Please wait. Printing in progress...", true, 45, CompressionRequestMode.None);

                if (rs == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Error has occured while print pallet label.",
                        false, false, false);
                    return false;
                }

                if (!rs.BooleanValue && !String.IsNullOrEmpty(rs.ErrorDescription))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", rs.ErrorDescription, false, false, false);
                    return false;
                }
                else
                {
                    PltPrintData = null;
                }
            }
            catch (Exception err)
            {
                System.Console.WriteLine(String.Format("Error has occured in PrintPltData. {0}.", err.Message));
            }
            return true;
        }

        /// <summary>
        /// Loads the print setup for this device and user from the server. It stores the setup in
        /// _printerConfig and in DeviceSettings.PrinterConfig, and returns true only when a setup
        /// was received.
        /// </summary>
        protected async Task<bool> GetPrintOptionsAsync()
        {
            bool bResult = false;
            //Load print configuration
            _printerConfig = new PrintConfig();
            // _printerConfig is already replaced with an empty config at this point, so
            // CreateInputFields has an object to read even when loading fails.
            try
            {
                DesktopClient.LockScreen("Please wait. Loading print config...", true);

                // The service is created for the current device ID and the current user's code.
                var ps = new PrintSetupService(DeviceSettings.DeviceId, DeviceSettings.CurrentUser.UserCode);

                var lookup = await ps.GetPrintConfigAsync(90000);

                // Only the first record is used. No response, or an empty list, shows the server's
                // error description, which is empty when the response itself is null.
                if (lookup != null && lookup.RecordList.Count > 0)
                {
                    _printerConfig = lookup.RecordList[0];
                    // The device's own print method is kept over the one in the loaded record.
                    // Auto checks elsewhere read it through DeviceSettings.PrinterConfig.
                    _printerConfig.PrintMethod = DeviceSettings.PrinterConfig.PrintMethod;
                    DeviceSettings.PrinterConfig = _printerConfig;
                }
                else
                {
                    // The screen is unlocked before returning, because the unlock below is skipped
                    // on this path.
                    await DesktopClient.ShowMessageBoxAsync("Server Error",
                        string.Format("The server reported this message when trying to get the print config:\n{0}", lookup?.ErrorDescription), false, false, false);
                    DesktopClient.UnlockScreen();
                    return bResult;
                }

                DesktopClient.UnlockScreen();

                // Covers a null first record, which leaves no setup to print with.
                if (_printerConfig == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Print Setup Error", string.Format(
                        "There is no setup defined for printing. Printing is unavailable."), false, false, false);
                    return bResult;
                }
                bResult = true;
            }
            catch (Exception ex)
            {
                // Any exception only unlocks the screen, and the method returns false.
                DesktopClient.UnlockScreen();
            }
            return bResult;
        }

        /// <summary>
        /// Works out how many labels to print for one data set.
        /// </summary>
        protected int CalculateLabelsQty(PrintData prnData)
        {
            // Outside Auto mode the entered quantity is used as it is.
            int iLabelsQty = NumberOfLabels;
            // In Auto mode the data set's own quantity decides. A whole quantity of 12 gives 12
            // labels. A quantity of 12.5 truncates to 12, leaves a remainder of 0.5 and so gives 1
            // label. A quantity of 0 gives 0.
            if (DeviceSettings.PrinterConfig.PrintMethod == PrintConfig.LabelPrintMethod.Auto)
            {
                iLabelsQty = (int)prnData.Quantity;
                if ((prnData.Quantity - (decimal)iLabelsQty) != 0)
                    iLabelsQty = 1;
            }
            return iLabelsQty;
        }

        /// <summary>
        /// Returns the relative endpoint path for purchase order prints. The path returned is the
        /// last one assigned in the try block.
        /// </summary>
        private string GetPOPrintUrl()
        {
            string printUrl = string.Format("Print/PostPrintPOLabelExt");
            try
            {
                printUrl = string.Format("Print/PostRebornPrintPOLabelExt");
                printUrl = string.Format("Print/PostNISPrintPOLabelExt");
            }
            catch (Exception ex)
            {
            }
            return printUrl;
        }

        /// <summary>
        /// Relative endpoint path for sales order prints.
        /// </summary>
        private string GetSOPrintUrl()
        {
            return string.Format("Print/PostPrintSOLabelExt");
        }

        /// <summary>
        /// Relative endpoint path for inventory prints, used by PrintITData.
        /// </summary>
        private string GetITPrintUrl()
        {
            return string.Format("Print/PostPrintMFLabel");
        }

        /// <summary>
        /// Relative endpoint path for pallet prints.
        /// </summary>
        private string GetPLTPrintUrl()
        {
            return string.Format("Print/PostPrintPltLabelExt");
        }
    }
}
