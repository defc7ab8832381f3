/*
 * Identifies an employee by department and employee number, either set directly or split from a
 * single Sage record string, with optional names, dates and batch number.
 */
using System;
										   
namespace Evtetro.WMS.Desktop.DataAccess
{
	public sealed class Employee
	{
		public Employee() { }

		/// <summary> Employee initialized from record retrieved from Sage.
		/// </summary>
		public Employee(string employeeRecord, bool sage2019 = false)
		{
			// Null or empty input throws ArgumentNullException. Any string that fits neither
			// accepted shape below throws ArgumentException.
			if (employeeRecord.IsNullOrEmpty()) { throw new ArgumentNullException("employeeRecord"); }

			var dashIdx = employeeRecord.Split('-');
			if (sage2019)// in 2019, employee number is 2 + (1~7)
			{
				// Sage 2019 accepts dashed forms from "01-123" to "01-1234567", or an undashed 3
				// to 9 characters whose first two are the department, so "01A" gives department
				// "01" and employee "A".
				if (dashIdx.Length == 2 && dashIdx[0].Length == 2 && (dashIdx[1].Length >= 3 && dashIdx[1].Length <= 7))
				{
					DepartmentNumber = dashIdx[0];
					EmployeeNumber = dashIdx[1];
				}
				else if (dashIdx.Length == 1 && (employeeRecord.Length >= 3 && employeeRecord.Length <= 9))
				{
					DepartmentNumber = employeeRecord.Substring(0, 2);
					EmployeeNumber = employeeRecord.Substring(2, employeeRecord.Length - 2);
				}
				else
				{
					throw new ArgumentException("Employee information is not correct", "employeeRecord");
				}
			}
			else
			{
				// Older records must be exactly two plus seven characters: "01-1234567" and
				// "011234567" both give department "01" and employee "1234567". More than one dash
				// always throws.
				if (dashIdx.Length == 2 && dashIdx[0].Length == 2 && dashIdx[1].Length == 7)
				{
					DepartmentNumber = dashIdx[0];
					EmployeeNumber = dashIdx[1];
				}
				else if (dashIdx.Length == 1 && employeeRecord.Length == 9)
				{
					DepartmentNumber = employeeRecord.Substring(0, 2);
					EmployeeNumber = employeeRecord.Substring(2, 7);
				}
				else
				{
					throw new ArgumentException("Employee information is not correct", "employeeRecord");
				}
			}
		}

		public string DepartmentNumber { get; set; }
		public string EmployeeNumber { get; set; }
		public string EmployeeFirstName { get; set; }
		public string EmployeeLastName { get; set; }
		public string StartDate { get; set; }
		public string EndDate { get; set; }
		public string BatchNo { get; set; }

		public bool IsEmpty
		{
			get { return EmployeeFirstName.IsNullOrEmpty() && EmployeeLastName.IsNullOrEmpty(); }
		}

		public override string ToString()
		{
			return DepartmentNumber + "-" + EmployeeNumber;
		}
	}
}
