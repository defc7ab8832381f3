using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Views;
using Android.Widget;
using Evtetro.WMS.Desktop.Services;
using Evtetro.WMS.Desktop.DataAccess;
using Xamarin.Forms;


namespace Evtetro.WMS.Desktop
{
    public  class PrintFactory
    {
        /// <summary>
        /// Member names are matched as strings against label TranType values from the server
        /// ("INV", "PO", "SO", "PLT", "ANY") via ToString(). Renaming a member breaks label
        /// matching.
        /// </summary>
        public enum PrintTransType
        {
            PO = 1,
            SO = 2,
            INV = 3,
            PLT = 4,
            ANY = 5
        }
        
        protected PrintConfig printerConfig;
        public PrintConfig PrinterConfig => printerConfig;

        /// <summary>
        /// This is a public field, not an event, so any holder can replace or invoke it.
        /// </summary>
        public EventHandler PrintingComplete;

        #region Properties

        /// <summary>
        /// Transaction types.
        /// </summary>
        protected List<PrintTransType> PrintTranQueue;
        /// <summary>
        /// Dto for print data coming from transactions
        /// </summary>
        public POPrintData POPrintData;
        public SOPrintData SOPrintData;
        public ITPrintData ITPrintData;
        public PalletPrintData PltPrintData;

        /// <summary>
        /// This will auto print whenever we hit the line item the first time
        /// once the prompt show up, it will stop it from auto printing.
        /// </summary>
        public bool AutoApproved => Label != null && !Label.PromptSubstitutions.Any();

        private bool _autoApproved;
        
        /// <summary>
        /// This is a warehouse code for printing labels from the transaction.
        /// Majority labels will print for any warehouse.
        /// </summary>
        protected string WarehouseCode = string.Empty;
        /// <summary>
        /// Number of labels to print.
        /// </summary>
        private int _numberOfLabels;
        public int NumberOfLabels
        {
            get { return _numberOfLabels; }
            set { _numberOfLabels = value; }
        }

        /// <summary>
        /// This will indicate if at least one printer is defined and its labels.
        /// </summary>
        public bool PrintSetupSuccess { get; set; }

        public PrintDirector PrintDirector { get; set; }

        public Printer Printer { get; set; }

        public PrintLabel Label { get; set; }

        public PrintTransType TranType { get; set; }

        #endregion

        #region Constructors

        public PrintFactory()
        {
            PrintDirector = new PrintDirector();
            printerConfig = new PrintConfig();
            Printer = new Printer();
            Init();
        }

        public async Task Init()
        {
            // The result decides whether SetPrintData needs to reload the setup. False means no
            // config record was received, or reading it failed.
            PrintSetupSuccess = await GetPrintOptionsAsync(false);

        }
        #endregion
        #region DataMethods

        /// <summary>
        /// Whenever the transaciton is performed, we need to call this passing desired print data
        /// so we can either pick up print setup from the last used labels or pull the print setup
        /// from the server.
        /// </summary>
        /// <param name="numberOfLabels"></param>
        /// <param name="itLabelData"></param>
        /// <param name="poLabelData"></param>
        /// <param name="soLabelData"></param>
        /// <param name="pltLabelData"></param>
        /// <returns></returns>
        public async Task<bool> SetPrintData(int numberOfLabels, ITPrintData itLabelData, POPrintData poLabelData = null, SOPrintData soLabelData = null, PalletPrintData pltLabelData = null)
        {
            // The constructor starts Init without awaiting it, so the first load may still be
            // running or may have failed when this is called. This retry passes warn = true so the
            // user sees why setup is missing.
            if (!PrintSetupSuccess)
            {
                PrintSetupSuccess = await GetPrintOptionsAsync(true);
            }

            if (!PrintSetupSuccess)
                return false;


            //Check if we have any  necessary data
            if(itLabelData == null && poLabelData == null
                && soLabelData == null && pltLabelData == null)
                return false;

            // The queue is rebuilt on each call. Its order (INV, SO, PO, PLT) is the order
            // RunPrintJobs prints in.
            PrintTranQueue = new List<PrintTransType>();

            NumberOfLabels = numberOfLabels;
            ITPrintData = itLabelData;
            POPrintData = poLabelData;
            SOPrintData = soLabelData;
            PltPrintData = pltLabelData;

            // TranType and WarehouseCode are overwritten by each non-null data set, in the order
            // INV, SO, PO, PLT, so the last one wins. For example, with IT and PO data, TranType
            // is PO and the queue is [INV, PO]. The label and printer are resolved here for that
            // final type. RunPrintJobs resolves them again for each other queued type.
            if (ITPrintData != null)
            {
                TranType = PrintTransType.INV;
                WarehouseCode = ITPrintData.WarehouseCode;
                PrintTranQueue.Add(PrintTransType.INV);
            }

            if (SOPrintData != null)
            {
                TranType = PrintTransType.SO;
                WarehouseCode = SOPrintData.WarehouseCode;
                PrintTranQueue.Add(PrintTransType.SO);
            }

            if (POPrintData != null)
            {
                TranType = PrintTransType.PO;
                WarehouseCode = POPrintData.WarehouseCode;
                PrintTranQueue.Add(PrintTransType.PO);
            }

            if (PltPrintData != null)
            {
                TranType = PrintTransType.PLT;
                WarehouseCode = PltPrintData.WarehouseCode;
                PrintTranQueue.Add(PrintTransType.PLT);
            }

            // ReadPrintSetup is not awaited. The check on the next line still works because Label
            // is assigned before the method's only await, the message box. An await added earlier
            // in ReadPrintSetup would make this return value unreliable.
            ReadPrintSetup();

            return Label != null;
        }

        /// <summary>
        /// Runs the queued print jobs and raises PrintingComplete when done.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> PrintExecute()
        {
            bool printed = await RunPrintJobs();

            // PrintingComplete is raised whether or not printing succeeded. Subscribers must check
            // the returned value.
            PrintingComplete?.Invoke(this, EventArgs.Empty);

            return printed;
        }

        /// <summary>
        /// This method will gather desired print data and create necessary print jobs
        /// and send it to the server.
        /// </summary>
        /// <returns></returns>
        public virtual async Task<bool> RunPrintJobs()
        {
            bool sucess = true;
            var resolvedType = TranType;
            var resolvedDirector = PrintDirector;
            var resolvedPrinter = Printer;
            var resolvedLabel = Label;

            // Call this only after SetPrintData returned true. Otherwise PrintTranQueue may be
            // null or left over from an earlier call. An empty queue returns true.
            foreach (var trantype in PrintTranQueue)
            {
                TranType = trantype;

                if (TranType == resolvedType)
                {
                    PrintDirector = resolvedDirector;
                    Printer = resolvedPrinter;
                    Label = resolvedLabel;
                }
                else
                {
                    await ReadPrintSetup();
                }

                // PrintTransType.ANY has no case, so an ANY entry prints nothing and leaves the
                // result unchanged.
                switch (TranType)
                {
                    case PrintTransType.INV :
                        // Because && short-circuits, once one job fails the later Print* calls are
                        // not awaited, so those jobs are skipped.
                        sucess = sucess && await PrintITData();
                        break;
                    case PrintTransType.PO  :
                        sucess = sucess && await PrintPOData();
                        break;
                    case PrintTransType.SO  :
                        sucess = sucess && await PrintSOData();
                        break;
                    case PrintTransType.PLT :
                        sucess = sucess && await PrintPltData();
                        break;
                }
            }
          

            return sucess;
        }
		#endregion
        #region Implementation

        /// <summary>
        /// This is triggered when showing a print prompt popup. If there are no labels for any
        /// transaction specified, label or label pattern will be null.
        /// This is used for letting user know that a label is not defined for a any transaction
        /// at the full print prompt.
        /// </summary>
        /// <returns></returns>
        public PrintLabel GetDefaultLabelForPrinter()
        {
            // This only searches the current Printer, so Printer must already be set. The data
            // object for the current TranType must also be non-null. That is no longer true after
            // a successful print, because each Print* method clears its data.
            PrintLabel label = null;

            // The priority matches the first four passes of GetPrintLabel: user default, user any,
            // warehouse default, warehouse any. The "ALL" and "ANY" fallbacks are not used here,
            // so this can return null even when GetPrintLabel found a label.
            if (TranType == PrintTransType.INV)
            {
                label = Printer.Labels.FirstOrDefault(l => l.UserID == ITPrintData.UserID &&
                                                                  l.TranType == PrintTransType.INV.ToString() &&
                                                                  l.IsDefault) ??
                        Printer.Labels.FirstOrDefault(
                            l => l.UserID == ITPrintData.UserID && l.TranType == PrintTransType.INV.ToString()) ??
                        Printer.Labels.FirstOrDefault(l => l.WarehouseCode == ITPrintData.WarehouseCode &&
                                                                  l.TranType == PrintTransType.INV.ToString() &&
                                                                  l.IsDefault) ??
                        Printer.Labels.FirstOrDefault(l => l.WarehouseCode == ITPrintData.WarehouseCode &&
                                                                  l.TranType == PrintTransType.INV.ToString());
            }


            if (TranType == PrintTransType.PO)
            {
                label = Printer.Labels.FirstOrDefault(l => l.UserID == POPrintData.UserID &&
                                                                  l.TranType == PrintTransType.PO.ToString() &&
                                                                  l.IsDefault) ??
                        Printer.Labels.FirstOrDefault(
                            l => l.UserID == POPrintData.UserID && l.TranType == PrintTransType.PO.ToString()) ??
                        Printer.Labels.FirstOrDefault(l => l.WarehouseCode == POPrintData.WarehouseCode &&
                                                                  l.TranType == PrintTransType.PO.ToString() &&
                                                                  l.IsDefault) ??
                        Printer.Labels.FirstOrDefault(l => l.WarehouseCode == POPrintData.WarehouseCode &&
                                                                  l.TranType == PrintTransType.PO.ToString());
            }

            if (TranType == PrintTransType.SO)
            {
                label = Printer.Labels.FirstOrDefault(l => l.UserID == SOPrintData.UserID &&
                                                                  l.TranType == PrintTransType.SO.ToString() &&
                                                                  l.IsDefault) ??
                        Printer.Labels.FirstOrDefault(
                            l => l.UserID == SOPrintData.UserID && l.TranType == PrintTransType.SO.ToString()) ??
                        Printer.Labels.FirstOrDefault(l => l.WarehouseCode == SOPrintData.WarehouseCode &&
                                                                  l.TranType == PrintTransType.SO.ToString() &&
                                                                  l.IsDefault) ??
                        Printer.Labels.FirstOrDefault(l => l.WarehouseCode == SOPrintData.WarehouseCode &&
                                                                  l.TranType == PrintTransType.SO.ToString());
            }

            if (TranType == PrintTransType.PLT)
            {
                label = Printer.Labels.FirstOrDefault(l => l.UserID == PltPrintData.UserID &&
                                                                  l.TranType == PrintTransType.PLT.ToString() &&
                                                                  l.IsDefault) ??
                        Printer.Labels.FirstOrDefault(
                            l => l.UserID == PltPrintData.UserID && l.TranType == PrintTransType.PLT.ToString()) ??
                        Printer.Labels.FirstOrDefault(l => l.WarehouseCode == PltPrintData.WarehouseCode &&
                                                                  l.TranType == PrintTransType.PLT.ToString() &&
                                                                  l.IsDefault) ??
                        Printer.Labels.FirstOrDefault(l => l.WarehouseCode == PltPrintData.WarehouseCode &&
                                                                  l.TranType == PrintTransType.PLT.ToString());
            }

            return label;
        }

        /// <summary>
        /// This will try to find the Last used label for the printer by grabbing the data stored
        /// on local storage. It will hit the print option button whenever receive, inventory, etc.
        /// are triggered. 
        /// If a remember printer option is set then it will look to see if the last used is here.
        /// If not, the program will look for the printer-label matching the transaction type, WH, etc.
        /// </summary>
        /// <returns></returns>
        protected async Task ReadPrintSetup()
        {
            try
            {
                // The last-used shortcut applies only when remembering is on and no label anywhere
                // has TranType "ALL". GetLasUsedLabel runs only when both hold. If it finds no
                // complete director, printer and label, the full search below runs.
                if (PrinterConfig.RememberLastUsed & !IsAllTranTypeExists() && GetLasUsedLabel())
                {
                    return;
                }

                // These are cleared because the constructor set PrintDirector and Printer to new
                // objects. GetPrintLabel stops scanning directors once both are non-null, so a
                // leftover value would end the scan after the first director.
                PrintDirector = null;
                Printer = null;
                Label = null;

                if (TranType == PrintTransType.INV)
                {
                    Label = GetPrintLabel(ITPrintData);
                }

                if (TranType == PrintTransType.PO)
                {
                    Label = GetPrintLabel(POPrintData);
                }

                if (TranType == PrintTransType.SO)
                {
                    Label = GetPrintLabel(SOPrintData);
                }

                if (TranType == PrintTransType.PLT)
                {
                    Label = GetPrintLabel(PltPrintData);
                }

                if (Label == null)
                {
                    // The message is shown only when the full search finds no label. The caller
                    // still sees false from SetPrintData.
                    await DesktopClient.ShowMessageBoxAsync(
                        "Print Error",
                        string.Format("There are no label specified for printing."), false, false, false);
                }
            }
            catch (Exception )
            {
                
            }

        }

        /// <summary>
        /// Any existing director, printer and label are cleared first. On failure the method
        /// returns false with all three null.
        /// </summary>
        private bool GetLasUsedLabel()
        {
            PrintDirector = null;
            Printer = null;
            Label = null;

            try
            {
                if (TranType == PrintTransType.INV)
                {
                    var lastUseITLabel = printerConfig.LastUsedLabels.FirstOrDefault(l => l.TranType == "INV");
                    if (lastUseITLabel != null)
                    {
                        // If the stored director or printer ID no longer exists, FirstOrDefault
                        // gives null and the next line throws. The catch swallows it, leaving the
                        // fields null so the caller falls back to the full search.
                        PrintDirector =
                            printerConfig.PrintDirectors.FirstOrDefault(pd => pd.ID == lastUseITLabel.PrintDirectorID);
                        Printer = PrintDirector.Printers.FirstOrDefault(prn => prn.ID == lastUseITLabel.PrinterID);
                        // The label must match both the transaction type and the stored pattern.
                        // If the label was removed from that printer, Label stays null and the
                        // shortcut is not used.
                        Label = Printer.Labels.Find((l) => l.TranType == "INV" &&
                                                                  l.LabelPattern == lastUseITLabel.LastUseLabelPattern);
                    }
                }

                if (TranType == PrintTransType.SO)
                {
                    var lastUseSOLabel = printerConfig.LastUsedLabels.FirstOrDefault(l => l.TranType == "SO");
                    if (lastUseSOLabel != null)
                    {
                        PrintDirector =
                            printerConfig.PrintDirectors.FirstOrDefault(pd => pd.ID == lastUseSOLabel.PrintDirectorID);
                        Printer = PrintDirector.Printers.FirstOrDefault(prn => prn.ID == lastUseSOLabel.PrinterID);
                        Label = Printer.Labels.Find((l) => l.TranType == "SO" &&
                                                                  l.LabelPattern == lastUseSOLabel.LastUseLabelPattern);
                    }
                }

                if (TranType == PrintTransType.PO)
                {
                    var lastUsePOLabel = printerConfig.LastUsedLabels.FirstOrDefault(l => l.TranType == "PO");
                    if (lastUsePOLabel != null)
                    {
                        PrintDirector =
                            printerConfig.PrintDirectors.FirstOrDefault(
                                pd => pd.ID == lastUsePOLabel.PrintDirectorID);
                        Printer = PrintDirector.Printers.FirstOrDefault(prn => prn.ID == lastUsePOLabel.PrinterID);
                        Label = Printer.Labels.Find((l) => l.TranType == "PO" &&
                                                                  l.LabelPattern == lastUsePOLabel.LastUseLabelPattern);
                    }
                }

                if (TranType == PrintTransType.PLT)
                {
                    var lastUsePltLabel = printerConfig.LastUsedLabels.FirstOrDefault(l => l.TranType == "PLT");
                    if (lastUsePltLabel != null)
                    {
                        PrintDirector =
                            printerConfig.PrintDirectors.FirstOrDefault(pd =>
                                pd.ID == lastUsePltLabel.PrintDirectorID);
                        Printer = PrintDirector.Printers.FirstOrDefault(prn => prn.ID == lastUsePltLabel.PrinterID);
                        Label = Printer.Labels.Find((l) => l.TranType == "PLT" &&
                                                                  l.LabelPattern == lastUsePltLabel.LastUseLabelPattern);
                    }
                }
            }
            catch (Exception)
            {
            }

            return Label != null && Printer != null && PrintDirector != null;
        }

        /// <summary>
        /// This will check if any labels has a tran type of ALL. This is used to
        /// prevent remember printer method to be used since in this case, everything
        /// should print.
        /// </summary>
        /// <returns></returns>
        private bool IsAllTranTypeExists()
        {
            // A single "ALL" label on any printer of any director is enough to turn off the
            // last-used shortcut for every transaction.
            return printerConfig.PrintDirectors.Exists(
                (d) => d.Printers.Exists((p) => p.Labels.Exists((l) => l.TranType == "ALL")));
        }
        /// <summary>
        /// This will grab the label from printer-label based on filters:
        /// Tran Type, User Id, Warehouse Code. These filters will be applied 
        /// drilling the object tree.
        /// </summary>
        /// <param name="prnData"></param>
        /// <returns></returns>
        private PrintLabel GetPrintLabel(PrintData prnData)
        {
            PrintLabel label = null;

            // Directors are tried in server order. Within each director the passes run from most
            // to least specific: user with default, user without default, warehouse with default,
            // warehouse without default, then warehouse with "ALL" type or user, then any "ALL"
            // type or user, then type or "ANY" matched with warehouse or "ANY". The first director
            // that yields a label ends the search.
            foreach (PrintDirector pd in printerConfig.PrintDirectors)
            {
                // by user and default
                if (label == null)
                {
                    foreach (Printer p in pd.Printers)
                    {
                        label = p.Labels.Find(
                            (l) =>
                                l.TranType == TranType.ToString() && l.UserID == prnData.UserID && l.IsDefault);
                        if (label != null)
                        {
                            Printer = p;
                            PrintDirector = pd;
                            break;
                        }
                    }
                }
                // by user by non default
                if (label == null)
                {
                    foreach (Printer p in pd.Printers)
                    {
                        label = p.Labels.Find((l) => l.TranType == TranType.ToString() && l.UserID == prnData.UserID && !l.IsDefault);
                        if (label != null)
                        {
                            Printer = p;
                            PrintDirector = pd;
                            break;
                        }
                    }
                }
                // by WH by default
                if (label == null)
                {
                    foreach (Printer p in pd.Printers)
                    {
                        label = p.Labels.Find((l) => l.TranType == TranType.ToString() && l.WarehouseCode == prnData.WarehouseCode && l.IsDefault);
                        if (label != null)
                        {
                            Printer = p;
                            PrintDirector = pd;
                            break;
                        }

                    }
                }
                // by WH by non default
                if (label == null)
                {
                    foreach (Printer p in pd.Printers)
                    {
                        label = p.Labels.Find((l) => l.TranType == TranType.ToString() && l.WarehouseCode == prnData.WarehouseCode && !l.IsDefault);
                        if (label != null)
                        {
                            Printer = p;
                            PrintDirector = pd;
                            break;
                        }
                    }
                }
                // by wh
                if (label == null)
                {
                    foreach (Printer p in pd.Printers)
                    {
                        // Unlike the passes above, this one and the next ignore the transaction
                        // type. A label marked "ALL" for user or type can match any transaction.
                        label = p.Labels.Find((l) =>
                            l.WarehouseCode == prnData.WarehouseCode &&
                            (l.TranType == "ALL" || l.UserID == "ALL"));
                        if (label != null)
                        {
                            Printer = p;
                            PrintDirector = pd;
                            break;
                        }
                    }
                }
                // by user
                if (label == null)
                {
                    foreach (Printer p in pd.Printers)
                    {
                        label = p.Labels.Find((l) =>
                            l.TranType == "ALL" || l.UserID == "ALL");
                        if (label != null)
                        {
                            Printer = p;
                            PrintDirector = pd;
                            break;
                        }

                    }
                }
                // by type or wh
                if (label == null)
                {
                    foreach (Printer p in pd.Printers)
                    {
                        label = p.Labels.Find((l) => (
                                  l.TranType == PrintTransType.ANY.ToString() ||
                                  l.TranType == TranType.ToString()) &&
                                  (l.WarehouseCode == prnData.WarehouseCode || 
                                  l.WarehouseCode == "ANY"));
                        if (label != null)
                        {
                            Printer = p;
                            PrintDirector = pd;
                            break;
                        }
                    }
                }

                // Printer and PrintDirector are set only when a label is found. This check relies
                // on ReadPrintSetup having nulled them first.
                if (PrintDirector != null && Printer != null)
                    break;
            }

            // The result is null when no pass matches in any director. Printer and PrintDirector
            // then stay null.
            return label;
        }

        /// <summary>
        /// This will build the URL for printing inventory label in the API.
        /// It will package the print labels request and send the URL
        /// registered in API (PostPrintMFLabel).
        /// </summary>
        /// <returns></returns>
        protected async Task<bool> PrintITData()
        {
            try
            {
                string url = GetITPrintUrl();

                // PrintDirector, Printer and Label must all be non-null here. A null one throws
                // and goes to the catch below.
                ITPrintData.PrintDirector = PrintDirector.ID;
                ITPrintData.PrinterID = Printer.ID;
                ITPrintData.LabelFileName = Label.LabelPattern;
                ITPrintData.RememberLastUsedLabel = printerConfig.RememberLastUsed;

                // The quantity is worked out after the label is chosen, from this object's
                // Quantity or from NumberOfLabels (see CalculateLabelsQty).
                ITPrintData.LabelsQty = CalculateLabelsQty(ITPrintData);

                // This appends to the list on the data object, so each call adds the label's
                // substitutions again. Pass a fresh data object for each print.
                ITPrintData.PromptSubstitutions.AddRange(Label.PromptSubstitutions);


                // This will post the print request to the API and wait for response. 
                var responseSet = await DesktopClient.PostJsonResponseSetAsync(
                    url, ITPrintData, "Please wait. Printing in progress...", true,
                    45,CompressionRequestMode.None);

                // Response will handle the errors.
                if (responseSet == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error",
                        "Error has occured while print inventory label.",
                        false, false, false);
                    return false;
                }

                // Failure is reported only when the server's result is false and it supplied a
                // description. That description is shown to the user as-is.
                if (!responseSet.BooleanValue && !string.IsNullOrEmpty(responseSet.ErrorDescription))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error",
                        responseSet.ErrorDescription, false, false, false);
                    return false;
                }

                // The data is cleared only after a successful post. SetPrintData must be called
                // again before another print of this type.
                ITPrintData = null;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error has occured in PrintITData. {ex.Message}.");
                await DesktopClient.ShowMessageBoxAsync("Error",
                    "Error has occured while print inventory label.",
                    false, false, false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// This will build the URL for printing Purchase order label in the API.
        /// It will package the print labels request and send the URL
        /// registered in API (PostPrintPOLabelExt).
        /// </summary>
        /// <returns></returns>
        protected async Task<bool> PrintPOData()
        {
            try
            {
                POPrintData.PrintDirector = PrintDirector.ID;
                POPrintData.PrinterID = Printer.ID;
                POPrintData.LabelFileName = Label.LabelPattern;
                POPrintData.RememberLastUsedLabel = printerConfig.RememberLastUsed;

                POPrintData.LabelsQty = CalculateLabelsQty(POPrintData);

                POPrintData.PromptSubstitutions.AddRange(Label.PromptSubstitutions);


                // This will post the print request to the API and wait for response. 
                var responseSet = await DesktopClient.PostJsonResponseSetAsync(
                    GetPOPrintUrl(), POPrintData,
                    "Please wait. Printing in progress...", 
                    true,45,
                    CompressionRequestMode.None);

                // Response will handle the errors.
                if (responseSet == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error",
                        "Error has occured while print purchase order label.",
                        false, false, false);
                    return false;
                }


                if (!responseSet.BooleanValue && !string.IsNullOrEmpty(responseSet.ErrorDescription))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error",
                        responseSet.ErrorDescription, false, false, false);
                    return false;
                }

                POPrintData = null;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error has occured in PrintPOData. {ex.Message}.");
            }

            return true;
        }

        /// <summary>
        /// This will build the URL for printing sales order label in the API.
        /// It will package the print labels request and send the URL
        /// registered in API (PostPrintSOLabelExt).
        /// </summary>
        /// <returns></returns>
        protected async Task<bool> PrintSOData()
        {
            try
            {
                SOPrintData.PrintDirector = PrintDirector.ID;
                SOPrintData.PrinterID = Printer.ID;
                SOPrintData.LabelFileName = Label.LabelPattern;
                SOPrintData.RememberLastUsedLabel = printerConfig.RememberLastUsed;

                SOPrintData.LabelsQty = CalculateLabelsQty(SOPrintData);

                SOPrintData.PromptSubstitutions.AddRange(Label.PromptSubstitutions);


                // This will post the print request to the API and wait for response. 
                var responseSet = await DesktopClient.PostJsonResponseSetAsync(
                    GetSOPrintUrl(), SOPrintData,
                    "Please wait. Printing in progress...",
                    true, 45,
                    CompressionRequestMode.None);

                // Response will handle the errors.
                if (responseSet == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error",
                        "Error has occured while print sales order label.",
                        false, false, false);
                    return false;
                }


                if (!responseSet.BooleanValue && !string.IsNullOrEmpty(responseSet.ErrorDescription))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error",
                        responseSet.ErrorDescription, false, false, false);
                    return false;
                }

                SOPrintData = null;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error has occured in PrintSOData. {ex.Message}.");
            }

            return true;
        }

        /// <summary>
        /// This will build the URL for printing Pallet label in the API.
        /// It will package the print labels request and send the URL
        /// registered in API (PostPrintPltLabelExt).
        /// </summary>
        /// <returns></returns>
        protected async Task<bool> PrintPltData()
        {
            try
            {
                PltPrintData.PrintDirector = PrintDirector.ID;
                PltPrintData.PrinterID = Printer.ID;
                PltPrintData.LabelFileName = Label.LabelPattern;
                PltPrintData.RememberLastUsedLabel = printerConfig.RememberLastUsed;

                PltPrintData.LabelsQty = CalculateLabelsQty(PltPrintData);

                PltPrintData.PromptSubstitutions.AddRange(Label.PromptSubstitutions);


                // This will post the print request to the API and wait for response. 
                var responseSet = await DesktopClient.PostJsonResponseSetAsync(
                    GetPLTPrintUrl(), PltPrintData,
                    "Please wait. Printing in progress...",
                    true, 45,
                    CompressionRequestMode.None);

                // Response will handle the errors.
                if (responseSet == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error",
                        "Error has occured while print pallet label.",
                        false, false, false);
                    return false;
                }


                if (!responseSet.BooleanValue && !string.IsNullOrEmpty(responseSet.ErrorDescription))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error",
                        responseSet.ErrorDescription, false, false, false);
                    return false;
                }

                PltPrintData = null;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error has occured in PrintPltData. {ex.Message}.");
            }

            return true;
        }

        /// <summary>
        /// This will get printer configuration for the printer devices user selected
        /// to the local storage which is local memory.
        /// </summary>
        /// <returns></returns>
        protected async Task<bool> GetPrintOptionsAsync(bool warn)
        {
            bool bResult = false;
            // clears in case of error during reading config data
            printerConfig = new PrintConfig(); 
            try
            {
                PrintSetupService printSetupService = new PrintSetupService(DeviceSettings.DeviceId, DeviceSettings.CurrentUser.UserCode);
                // Every call builds a new service for the current device and user and fetches from
                // the server again. Nothing is cached between calls.
                var lookupObject = await printSetupService.GetPrintConfigAsync(90000);

                if (lookupObject != null && lookupObject.RecordList.Count > 0)
                {
                    // only have one printer config
                    printerConfig = lookupObject.RecordList[0];
                    // The print method is a local device choice. It is copied over from the
                    // current device settings before the server config replaces them, so a refresh
                    // keeps the user's selection.
                    printerConfig.PrintMethod = DeviceSettings.PrinterConfig.PrintMethod;
                    DeviceSettings.PrinterConfig = printerConfig;
                }
                else
                {
                    // Init passes warn = false, so a failure at construction is silent. Later
                    // calls from SetPrintData pass true and show the reason.
                    if (warn)
                    {
                        await DesktopClient.ShowMessageBoxAsync("Server Error",
                            $"The server reported this message when trying to get the print config:\n{lookupObject.ErrorDescription}",
                            false, false, false);
                    }
                    return bResult;
                }

                // The screen is unlocked only on the path where a config record was received.
                DesktopClient.UnlockScreen();

                if (printerConfig == null)
                {
                    if (warn)
                    {
                        await DesktopClient.ShowMessageBoxAsync(
                            "Print Setup Error",
                            $"There is no setup defined for printing. Printing is unavailable.",
                            false, false, false);
                    }
                    return bResult;
                }

                bResult = true;
            }
            catch (Exception )
            {
            }
            return bResult;
        }

        /// <summary>
        /// This one of the important methods from this class. We will calculate
        /// label qty whenever we prompt for printing and establish what the quantity
        /// will be based on the print method selected from the options:
        /// single, half or print config.
        /// </summary>
        /// <param name="prnData"></param>
        /// <returns></returns>
        protected short CalculateLabelsQty(PrintData prnData)
        {
            // NumberOfLabels is used unless the device's print method is Auto. In that case the
            // count comes from the transaction quantity.
            int labelsQty = NumberOfLabels;

            // means that print config option from the server was selected
            if (DeviceSettings.PrinterConfig.PrintMethod == PrintConfig.LabelPrintMethod.Auto)
            {
                // The cast truncates. A fractional quantity prints one label. For example, 3.0
                // gives 3, 2.5 gives 1 (not 2), and 0 gives 0.
                labelsQty = (int)prnData.Quantity;
                // fractional quantity for first print must be zero but the label must print once
                if (labelsQty - prnData.Quantity != 0)
                    labelsQty = 1;
            }
            // The cast to short is unchecked, so counts above 32767 wrap to negative values. For
            // example, 40000 becomes -25536.
            return (short)labelsQty;
        }

        /// <summary>
        /// This will generate URL for PO label print to the server.
        /// </summary>
        /// <returns></returns>
        private string GetPOPrintUrl()
        {
            // The route names the server endpoint for PO labels. The request body is the PO data
            // object posted with it.
            return string.Format($"Print/PostPrintPOLabelExt"); 
        }

        /// <summary>
        /// This will generate URL for SO label print to the server.
        /// </summary>
        /// <returns></returns>
        private string GetSOPrintUrl()
        {
            return string.Format($"Print/PostPrintSOLabelExt");
        }

        /// <summary>
        /// This will generate URL for IT label print to the server.
        /// </summary>
        /// <returns></returns>
        private string GetITPrintUrl()
        {
            // Inventory labels go to the MF label endpoint, not an "Ext" route like the other
            // types.
            return string.Format($"Print/PostPrintMFLabel");
        }
        /// <summary>
        /// This will generate URL for PLT label print to the server.
        /// </summary>
        /// <returns></returns>
        private string GetPLTPrintUrl()
        {
            return string.Format($"Print/PostPrintPltLabelExt");
        }
        #endregion
    }
}
