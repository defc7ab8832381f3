/*
 * Holds label-printing configuration: the print directors with their printers and labels,
 * last-used labels, selection options and a print method. Four read-only properties, one per
 * transaction type, scan each director's printers and labels. Each reports whether any label
 * matches its type or the wildcard types "ANY" or "ALL". The scan runs afresh on every read.
 */
using System.Linq;
using System.Collections.Generic;

namespace Evtetro.WMS.Desktop.DataAccess
{
    public class PrintConfig
    {
        #region Getter Setters
        public List<PrintDirector> PrintDirectors { get; set; }
        public List<LastUsedLabel> LastUsedLabels { get; set; }

        /// <summary>
        /// Counts labels across all printers of all directors whose TranType is exactly "INV",
        /// "ANY" or "ALL", compared case-sensitively. For example, one printer with labels "PO" and
        /// "ALL" gives a count of 1, so this returns true. Any exception during the scan is
        /// swallowed and yields false, for instance a null PrintDirectors, Printers, Labels or
        /// TranType. This holds even if matches were counted first, because b is assigned only
        /// after the loops finish.
        /// </summary>
        public bool AllowINVPrint
        {
            get
            {
                var b = false;

                int iINVLabelsCount = 0;

                try
                {
                    if (!this.PrintDirectors.Any())
                        return b;

                    this.PrintDirectors.ForEach(pd =>
                        {
                            pd.Printers.ForEach(prn =>
                            {
                                iINVLabelsCount += prn.Labels.Where(lbl => lbl.TranType.Equals("INV") || lbl.TranType.Equals("ANY") || lbl.TranType.Equals("ALL")).Count();
                            });
                        });

                    b = (iINVLabelsCount > 0);
                }
                catch (System.Exception)
                {
                }
                
                return b;
            }
        }

        /// <summary>
        /// Same scan as AllowINVPrint with "PO" in place of "INV". The example printer with "PO"
        /// and "ALL" counts 2 here.
        /// </summary>
        public bool AllowPOPrint
        {
            get
            {
                var b = false;
                int iPOLabelsCount = 0;

                try
                {
                    if (!this.PrintDirectors.Any())
                        return b;

                    this.PrintDirectors.ForEach(pd =>
                    {
                        pd.Printers.ForEach(prn =>
                        {
                            iPOLabelsCount += prn.Labels.Where(lbl => lbl.TranType.Equals("PO") || lbl.TranType.Equals("ANY") || lbl.TranType.Equals("ALL")).Count();
                        });
                    });

                    b = (iPOLabelsCount > 0);
                }
                catch(System.Exception)
                {
                }

                return b;
            }
        }

        /// <summary>
        /// Same scan with "SO", including the same exception-to-false behavior.
        /// </summary>
        public bool AllowSOPrint
        {
            get
            {
                var b = false;
                int iSOLabelsCount = 0;

                try
                {
                    if (!this.PrintDirectors.Any())
                        return b;

                    this.PrintDirectors.ForEach(pd =>
                    {
                        pd.Printers.ForEach(prn =>
                        {
                            iSOLabelsCount += prn.Labels.Where(lbl => lbl.TranType.Equals("SO") || lbl.TranType.Equals("ANY") || lbl.TranType.Equals("ALL")).Count();
                        });
                    });

                    b = (iSOLabelsCount > 0);
                }
                catch (System.Exception)
                {
                }

                return b;
            }
        }

        /// <summary>
        /// Same scan with "PLT". An empty PrintDirectors list returns false before any scanning.
        /// </summary>
        public bool AllowPLTPrint
        {
            get
            {
                var b = false;
                int iPLTLabelsCount = 0;

                try
                {
                    if (!this.PrintDirectors.Any())
                        return b;

                    this.PrintDirectors.ForEach(pd =>
                    {
                        pd.Printers.ForEach(prn =>
                        {
                            iPLTLabelsCount += prn.Labels.Where(lbl => lbl.TranType.Equals("PLT") || lbl.TranType.Equals("ANY") || lbl.TranType.Equals("ALL")).Count();
                        });
                    });

                    b = (iPLTLabelsCount > 0);
                }
                catch (System.Exception)
                {
                }

                return b;
            }
        }

        public bool SelectServer { get; set; }

        public bool SelectPrinter { get; set; }

        public bool SelectLabel { get; set; }

        public bool RememberLastUsed { get; set; }
        #endregion
        #region Constructor
        public PrintConfig()
        {
            // NotDefined is the enum's first value, so this matches its default.
            PrintMethod = LabelPrintMethod.NotDefined;
        }
        #endregion

        #region PrintDirector Methods
        /// <summary>
        /// Nested in PrintConfig, so outside code refers to it as PrintConfig.LabelPrintMethod.
        /// </summary>
        public enum LabelPrintMethod
        {
            NotDefined,
            Auto,
            Prompt,
            Manual
        }

        public LabelPrintMethod PrintMethod { get; set; }
        #endregion

    }
}
