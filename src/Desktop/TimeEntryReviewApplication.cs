using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evtetro.Common;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Repositories;
using Evtetro.WMS.Desktop.Services;
using Evtetro.WMS.Desktop.Services.ReviewItemsService;

namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// Review screen for employee hours. It selects one employee from the review list, by number or
    /// lookup, then shows date, time and total hours.
    /// </summary>
    public class TimeEntryReviewApplication : TimeCardReviewApplication
    {
        public TimeEntryReviewApplication()
            : base("Time Entry Review", "TimeEntryReview", ApplicationMode.OneByOne)
        {
            this._service = new ReviewEmployeeService();
            this._deleteService = new DeleteService();
            ShowsScanEach = false;
            this.Actions = new List<FieldAction>();
        }

        // Valida o funcionario entrado. Procura pelo funcionario na lista ou abre a lookup.
        public async override Task EmployeeNoProceedAsync()
        {
            DesktopClient.Announce(true);

            //Recebe o codido de funcionário da tela
            string empNum = DesktopClient.activeTextBox.Text.Trim().ToUpper();

            //Se já não conectado com um funcionário faz uma pesquisa no banco de dados do número informado.
            if (CurrentDeleteEmployee == null || CurrentDeleteEmployee.ToString() != empNum)
            {
                // Search only when no employee is held or the typed number differs from the held
                // one. Otherwise the held employee is shown as it is.
                try
                {
                    Employee employee = new Employee(empNum, true);

                    List<DelEmployeeLookup> employees = (from i in ReviewEmployeeRepository.Employees
                                                         where i.EmployeeNumber.ToUpper() == employee.EmployeeNumber
                                                         select i).ToList();

                    //Se não encontrar nenhum funcionário para a pesquisa exibe uma mensagem para o usuário e reposiciona o cursor.
                    if (employees.Count == 0)
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", String.Format("Employee {0} not found for review.\n  Enter another employee code or use the lookup function.", DesktopClient.activeTextBox.Text), false, false, false);
                        DesktopClient.ActivateInputFor("EmployeeNo", "");   //passando vazio como segundo parâmetro mantém a posição do cursor mas seleciona o texto inteiro.
                        return;
                    }
                    //Se existir mais de um regsitro abre a lista de funcionários
                    else if (employees.Count > 1)
                    {
                        // Contains-or-starts-with over all employees can offer more rows than the
                        // exact matches. Only a pick among the exact matches is accepted below.
                        var list = (from s in ReviewEmployeeRepository.Employees.ToList()
                                    where s.EmployeeNumber.ToUpper().ContainsOrStartsWith(employee.EmployeeNumber.ToUpper())
                                    select new { HIDEME_EmployeeNo = s.IsEmpty ? s.ToString() : s.EmployeeLastName + ", " + s.EmployeeFirstName, HIDEME_Details = ComposeRawDetails(s), ID = s.ID, HIDEME_EmployeeNo1 = s.ToString() });

                        var selected = await DesktopClient.ShowLookupAsync("Employee Lookup", null, list.ToSortedBindingList());
                        if (selected != null)
                        {
                            // The input shows the display name before the pick is checked against
                            // the exact matches.
                            DesktopClient.SetInputText(selected.HIDEME_EmployeeNo);
                            var found = employees.FirstOrDefault(i => i.ID == selected.ID);
                            // A pick outside the exact matches keeps the previous employee and
                            // returns with the input reselected.
                            if (found != null)
                                CurrentDeleteEmployee = found;
                            else
                            {
                                DesktopClient.ActivateInputFor(CurrentField.Name, "");
                                return;
                            }
                        }
                        else
                        {
                            DesktopClient.ActivateInputFor(CurrentField.Name, "");  //passando vazio como segundo parâmetro mantém a posição do cursor mas seleciona o texto inteiro.
                            return;
                        }
                    }
                    else
                    {
                        CurrentDeleteEmployee = employees.First();
                    }

                }
                catch (ArgumentException)
                {
                    //Employee not found.
                    await DesktopClient.ShowMessageBoxAsync("Error", "Employee not found.", false, false, false);
                    // An ArgumentException from building the employee or querying the list is
                    // reported as not found. Other exceptions leave this method uncaught.
                    DesktopClient.ActivateInputFor("EmployeeNo", "");   //passando vazio como segundo parâmetro mantém a posição do cursor mas seleciona o texto inteiro.
                    return;
                }

            }
            DesktopClient.PlaySuccess();

            CurrentField = GetField("EmployeeNo");
            // Same display rule as the lookup: ToString for an empty employee, otherwise "Last,
            // First".
            CurrentField.Value = (CurrentDeleteEmployee.IsEmpty ? CurrentDeleteEmployee.ToString() : CurrentDeleteEmployee.EmployeeLastName + ", " + CurrentDeleteEmployee.EmployeeFirstName);

            // Date and time are shown and total hours computed before focus moves to TotalHours.
            DisplayDateTime();
            await ComputeTotalHours();
            CurrentField = GetField("TotalHours");
            DesktopClient.ActivateInputFor(CurrentField.Name, "");  //passando vazio como segundo parâmetro mantém a posição do cursor mas seleciona o texto inteiro.

            return;
        }

        // Executa a lookup de funcionários.
        public async override Task EmployeeNoLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                // With no filter, every review employee is offered.
                var grouped = ReviewEmployeeRepository.Employees.ToList();

                string filter = DesktopClient.activeTextBox.FilterText.Trim();
                if (!String.IsNullOrEmpty(filter))
                {
                    grouped = (from s in ReviewEmployeeRepository.Employees.ToList() where s.EmployeeNumber.ToUpper().ContainsOrStartsWith(filter.ToUpper()) select s).ToList();
                }
                var list = grouped.Select(s => new { HIDEME_EmployeeNo = s.IsEmpty ? s.ToString() : s.EmployeeLastName + ", " + s.EmployeeFirstName, HIDEME_Details = ComposeRawDetails(s), ID = s.ID, HIDEME_EmployeeNo1 = s.ToString() });

                var selected = await DesktopClient.ShowLookupAsync("Employee Lookup", null, list.ToSortedBindingList());
                if (selected != null)
                {
                    DesktopClient.SetInputText(selected.HIDEME_EmployeeNo1);
                    // If the picked ID is not in the list, the previous employee stays, and
                    // proceed still runs.
                    var found = grouped.FirstOrDefault(i => i.ID == selected.ID);
                    if (found != null)
                        CurrentDeleteEmployee = found;
                    // Proceed reads the text box, which now holds the picked "DD-NNNN" number.
                    await EmployeeNoProceedAsync();
                }
                else
                {
                    DesktopClient.ActivateInputFor(CurrentField.Name, "");  //passando vazio como segundo parâmetro mantém a posição do cursor mas seleciona o texto inteiro.
                }
            }
            catch (Exception ex)
            {
                // Errors are shown after the try block, captioned only "Error".
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync("Error", strMsg, false, false, false);
        }
    }
}
