
/*
 * Reports the outcome of an operation as a success flag, error text and execution-time text.
 */
namespace Evtetro.WMS.Desktop.DataAccess
{
    public class Status
    {
        public bool IsSuccess = false;
        private string _errorStringValue;
        /// <summary>
        /// errorString and ErrorDescription share _errorStringValue, so setting either one changes
        /// what both return.
        /// </summary>
        public string errorString
        {
            get { return _errorStringValue; }
            set { _errorStringValue = value; }
        }
        /// <summary>
        /// Starts as an empty string, while the error text starts as null.
        /// </summary>
        private string _executeTime = "";
        public string ExecuteTime
        {
            get { return _executeTime; }
            set { _executeTime = value; }
        }
        #region Constructor
        public Status()
        {
        }

        public string ErrorDescription
        {
            get { return _errorStringValue; }
            set { _errorStringValue = value; }
        }
        #endregion
    }
}
