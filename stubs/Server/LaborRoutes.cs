// Stands in for the app's web service: the labor paths (Labor Tracking, Labor Entry and their reviews, tran code 73) and the LaborEntry area's code lookups and validations that the status and time jobs share.
using System.Globalization;
using System.Text.Json.Nodes;

namespace Server
{
    public static partial class Routes
    {
        const int LaborCode = 73;

        static partial void MapLabor(ServerData data)
        {
            string Co(HttpRequest r) => r.RouteValues["companyCode"]?.ToString() ?? "";
            bool Has(JsonObject row, string key, string filter) => filter == "" || ServerData.Str(row, key).Contains(filter, StringComparison.OrdinalIgnoreCase);
            IEnumerable<JsonObject> Of(string section, string companyCode) => data.Rows(section).Where(x => ServerData.Same(ServerData.Str(x, "CompanyCode"), companyCode));
            JsonNode Pick(JsonObject row, params string[] keys) => new JsonObject(keys.Select(k => KeyValuePair.Create(k, row[k]?.DeepClone())));

            #region Employees, work centres, activity, department and status codes (LaborEntry/{companyCode}/...)

            GetForUser("/api/LaborEntry/{companyCode}/ValidateEmployeeNumber", (r, user) =>
            {
                var record = Q(r, "employeeRecord").Trim();
                var employee = LaborEmployee(data, Co(r), record);
                if (employee == null)
                {
                    return Ok(Lookup(Array.Empty<JsonNode>(), $"Employee {record} was not found in company {Co(r)}."));
                }
                var row = employee.DeepClone().AsObject();
                // The employee's batch is the one of the labor still open for this user.
                row["BatchNo"] = LaborLines(data, Co(r), ServerData.Str(user, "UserCode"))
                    .Where(p => ServerData.Same(p.EmployeeNo, ServerData.Str(employee, "EmployeeNumber")))
                    .Select(p => ServerData.Str(p.Header, "BatchNo")).LastOrDefault(b => b != "") ?? "";
                return Ok(Lookup(new JsonNode[] { row }));
            });

            GetForUser("/api/LaborEntry/{companyCode}/WorkCenterLookup", (r, user) =>
                Ok(Lookup(Of("WorkCenters", Co(r)).Where(w => Has(w, "WorkCenter", Q(r, "filter").Trim()) || Has(w, "WorkCenterDescription", Q(r, "filter").Trim()))
                    .Select(w => Pick(w, "WorkCenter", "WorkCenterDescription")))));

            GetForUser("/api/LaborEntry/{companyCode}/ValidateWorkCenter", (r, user) =>
                Of("WorkCenters", Co(r)).Any(w => ServerData.Same(ServerData.Str(w, "WorkCenter"), Q(r, "workCenter")))
                    ? Done(true)
                    : Done(false, $"Work center '{Q(r, "workCenter")}' does not exist in company {Co(r)}."));

            // Activity codes belong to a work centre; without one every code of the company counts.
            IEnumerable<JsonObject> Activities(HttpRequest r) => Of("ActivityCodes", Co(r))
                .Where(a => Q(r, "workCenter") == "" || ServerData.Same(ServerData.Str(a, "WorkCenter"), Q(r, "workCenter")));

            GetForUser("/api/LaborEntry/{companyCode}/ActivityCodeLookup", (r, user) =>
                Ok(Lookup(Activities(r).Where(a => Has(a, "ActivityCode", Q(r, "filter").Trim()) || Has(a, "ActivityDescription", Q(r, "filter").Trim()))
                    .Select(a => Pick(a, "ActivityCode", "ActivityDescription")))));

            GetForUser("/api/LaborEntry/{companyCode}/ValidateActivityCode", (r, user) =>
                Activities(r).Any(a => ServerData.Same(ServerData.Str(a, "ActivityCode"), Q(r, "activityCode")))
                    ? Done(true)
                    : Done(false, Q(r, "workCenter") == ""
                        ? $"Activity code '{Q(r, "activityCode")}' does not exist in company {Co(r)}."
                        : $"Activity code '{Q(r, "activityCode")}' is not valid for work center {Q(r, "workCenter")}."));

            GetForUser("/api/LaborEntry/{companyCode}/DepartmentLookup", (r, user) =>
                Ok(Lookup(Of("Departments", Co(r)).Where(d => Has(d, "MiscellaneousCode", Q(r, "filter").Trim()) || Has(d, "Description", Q(r, "filter").Trim()))
                    .Select(d => Pick(d, "MiscellaneousCode", "Description")))));

            GetForUser("/api/LaborEntry/{companyCode}/ValidateDepartment", (r, user) =>
                Of("Departments", Co(r)).Any(d => ServerData.Same(ServerData.Str(d, "MiscellaneousCode"), Q(r, "miscellaneousCode")))
                    ? Done(true)
                    : Done(false, $"Department '{Q(r, "miscellaneousCode")}' does not exist in company {Co(r)}."));

            GetForUser("/api/LaborEntry/{companyCode}/StatusCodeLookup", (r, user) =>
                Ok(Lookup(Of("StatusCodes", Co(r)).Where(s => Has(s, "StatusCode", Q(r, "filter").Trim()) || Has(s, "StatusDescription", Q(r, "filter").Trim()))
                    .Select(s => Pick(s, "StatusCode", "StatusDescription")))));

            GetForUser("/api/LaborEntry/{companyCode}/ValidateStatusCode", (r, user) =>
                Of("StatusCodes", Co(r)).Any(s => ServerData.Same(ServerData.Str(s, "StatusCode"), Q(r, "statusCode")))
                    ? Done(true)
                    : Done(false, $"Status code '{Q(r, "statusCode")}' does not exist in company {Co(r)}."));

            #endregion

            #region Batches (LaborBatches)

            GetForUser("/api/LaborEntry/GetNextBatchNo", (r, user) =>
            {
                var companyCode = Q(r, "companyCode");
                if (data.Company(companyCode) == null)
                {
                    return Done(false, $"Company {companyCode} does not exist.");
                }
                var next = Of("LaborBatches", companyCode).Select(b => int.TryParse(ServerData.Str(b, "BatchNo"), out var n) ? n : 0).DefaultIfEmpty(0).Max() + 1;
                var batchNo = next.ToString("00000");
                data.AddRow("LaborBatches", new JsonObject
                {
                    ["CompanyCode"] = companyCode.ToUpperInvariant(),
                    ["BatchNo"] = batchNo,
                    ["Comment"] = $"Opened by {ServerData.Str(user, "UserCode")}",
                    ["Open"] = true,
                });
                return Done(true, "", batchNo);
            });

            GetForUser("/api/LaborEntry/ValidateBatchNumber", (r, user) =>
            {
                var batch = Of("LaborBatches", Q(r, "companyCode")).FirstOrDefault(b => ServerData.Same(ServerData.Str(b, "BatchNo"), Q(r, "batchNo")));
                if (batch == null)
                {
                    return Done(false, $"Batch {Q(r, "batchNo")} does not exist in company {Q(r, "companyCode")}.");
                }
                if (!((bool?)batch["Open"] ?? true))
                {
                    return Done(false, $"Batch {Q(r, "batchNo")} is closed.");
                }
                return Done(true);
            });

            GetForUser("/api/LaborEntry/GetBatchLookup", (r, user) =>
                Ok(Lookup(Of("LaborBatches", Q(r, "companyCode")).Where(b => (bool?)b["Open"] ?? true)
                    .Select(b => (JsonNode)new JsonObject
                    {
                        ["CompanyCode"] = ServerData.Str(b, "CompanyCode"),
                        ["BatchNo"] = ServerData.Str(b, "BatchNo"),
                        ["Comment"] = ServerData.Str(b, "Comment"),
                        ["EnableBatchEntry"] = true,
                    }))));

            #endregion

            #region Work ticket validation and the labor posts

            // Decides track in or out: an open line of this employee on the ticket step is tracked out.
            GetForUser("/api/LaborEntry/ValidateWorkTicket", (r, user) =>
            {
                var companyCode = Q(r, "companyCode");
                var (ticket, step) = ScannedTicketStep(data, companyCode, Q(r, "workTicket").Trim());
                if (step == null)
                {
                    return Ok(Lookup(Array.Empty<JsonNode>(), $"Work ticket {Q(r, "workTicket")} does not exist in company {companyCode}."));
                }
                if (ServerData.Same(ServerData.Str(ticket, "StatusCode"), "DONE"))
                {
                    return Ok(Lookup(Array.Empty<JsonNode>(), $"Work ticket {ServerData.Str(ticket, "WTNumber")} is complete."));
                }
                var open = OpenLaborLine(data, companyCode, ServerData.Str(user, "UserCode"), Q(r, "employeeNum"), ServerData.Str(ticket, "WTNumber"), ServerData.Str(step, "WTStep"));
                return Ok(Lookup(new JsonNode[]
                {
                    new JsonObject
                    {
                        ["ActivityCode"] = ServerData.Str(step, "ActivityCode"),
                        ["WorkCenter"] = ServerData.Str(step, "WorkCenter"),
                        ["DepartmentNo"] = ServerData.Str(step, "DepartmentNo"),
                        ["StatusCode"] = ServerData.Str(step, "StatusCode"),
                        ["StatusHold"] = ServerData.Str(step, "StatusHold"),
                        ["IsTrackIn"] = open == null,
                        ["UsedCostMethod"] = "",
                        ["TrackInDate"] = open == null ? "" : ServerData.Str(open.Header, "StartDateTime"),
                    },
                }));
            });

            // Track-time entries: a line without an end date tracks in, one with an end date closes the open line.
            PostForUser("/api/Populate/PostPopulateLaborTransactionSplitted", (r, body, user) => PostLabor(data, r, body as JsonObject, user, true));
            // Hours-worked entries come with both dates and make a closed line at once.
            PostForUser("/api/Populate/PostPopulateTrackedLaborTransaction", (r, body, user) => PostLabor(data, r, body as JsonObject, user, false));

            // Closes the employee's other open lines (after a track-in, or after a track-out with SplitAutoOut).
            PostForUser("/api/LaborEntry/PerformAutoTrackOut", (r, body, user) =>
            {
                var item = body as JsonObject;
                if (item == null)
                {
                    return Done(false, "No labor entry was sent.");
                }
                var closed = LaborLines(data, Q(r, "companyCode"), ServerData.Str(user, "UserCode"))
                    .Where(p => ServerData.Str(p.Header, "EndDateTime") == "" && ServerData.Same(p.EmployeeNo, ServerData.Str(item, "EmpCrewNum")))
                    .Where(p => !(ServerData.Same(ServerData.Str(p.Header, "WTNumber"), ServerData.Str(item, "WTNumber")) && ServerData.Same(ServerData.Str(p.Header, "WTStep"), ServerData.Str(item, "WTStep"))))
                    .ToList();
                foreach (var line in closed)
                {
                    line.Header["EndDateTime"] = DateTime.Now.ToString("s");
                    line.Header["Comment"] = "Auto track out";
                }
                return Done(true, "", closed.Count.ToString());
            });

            // Send, step 1: the hours of this device's closed lines, less break times, and divided among lines
            // that ran at the same time when the line's labor time dilution is on (per batch for Batch).
            GetForUser("/api/Populate/PerformSplitLaborTime", (r, user) =>
            {
                var lines = LaborLines(data, Q(r, "companyCode"), ServerData.Str(user, "UserCode"))
                    .Where(p => ServerData.Str(p.Header, "EndDateTime") != "" && ServerData.Same(ServerData.Str(p.Header, "DeviceID"), Q(r, "deviceID")))
                    .ToList();
                foreach (var group in lines.GroupBy(p => (p.EmployeeNo, LaborDilution(p) == 1 ? ServerData.Str(p.Header, "BatchNo") : "")))
                {
                    var spans = group.Select(p => (Line: p, Start: LaborDate(ServerData.Str(p.Header, "StartDateTime")), End: LaborDate(ServerData.Str(p.Header, "EndDateTime")))).ToList();
                    var breaks = group.SelectMany(p => p.Header["BreakTimeList"]?.AsArray() ?? new JsonArray())
                        .Select(b => (Begin: LaborDate(ServerData.Str(b, "BeginTime")), End: LaborDate(ServerData.Str(b, "EndTime")))).ToList();
                    var points = spans.SelectMany(s => new[] { s.Start, s.End }).Concat(breaks.SelectMany(b => new[] { b.Begin, b.End })).Distinct().OrderBy(t => t).ToList();
                    var hours = spans.ToDictionary(s => s.Line, s => 0.0);
                    for (int i = 0; i + 1 < points.Count; i++)
                    {
                        DateTime from = points[i], to = points[i + 1];
                        if (breaks.Any(b => b.Begin <= from && to <= b.End))
                        {
                            continue;
                        }
                        var running = spans.Where(s => s.Start <= from && to <= s.End).ToList();
                        foreach (var s in running)
                        {
                            hours[s.Line] += (to - from).TotalHours / (LaborDilution(s.Line) == 0 ? 1 : running.Count);
                        }
                    }
                    foreach (var (line, value) in hours)
                    {
                        line.Header["HoursWorked"] = Math.Round((decimal)value, 4);
                    }
                }
                return Done(true, "", lines.Count.ToString());
            });

            // Send, step 2: the user's closed lines are posted to their tickets; lines still tracked in stay open.
            Proceeds[LaborCode] = (r, user) =>
            {
                var lines = LaborLines(data, Q(r, "companyCode"), ServerData.Str(user, "UserCode"))
                    .Where(p => ServerData.Str(p.Header, "EndDateTime") != "").ToList();
                foreach (var line in lines)
                {
                    SendLabor(data, line);
                }
                return Ok(new ResponseSet { BooleanValue = true, Int32Value = lines.Count });
            };

            #endregion

            #region Review: the user's labor lines, edits and deletes

            GetForUser("/api/Delete/DeleteLaborWorkTicketLookup", (r, user) =>
                Ok(Lookup(LaborLines(data, Q(r, "companyCode"), Q(r, "userID"))
                    .Where(p => Q(r, "employeeNo") == "" || ServerData.Same(p.EmployeeNo, Q(r, "employeeNo")))
                    .OrderBy(p => p.Id)
                    .Select(p => p.Header.DeepClone()))));

            // Shared with the status review: the whole line comes back with its edits.
            PostForUser("/api/LaborEntry/UpdateWorkTicketInfo", (r, body, user) =>
            {
                var companyCode = Q(r, "companyCode");
                var edit = body as JsonObject;
                var post = int.TryParse(ServerData.Str(edit, "HeaderKey"), out var id) ? data.Posts.Find(id) : null;
                if (post == null || post.Status != "InProcess" || !ServerData.Same(post.CompanyCode, companyCode) || !ServerData.Same(post.UserCode, ServerData.Str(user, "UserCode")))
                {
                    return Done(false, $"The record {ServerData.Str(edit, "HeaderKey")} is not waiting to be sent for user {ServerData.Str(user, "UserCode")} in company {companyCode}.");
                }
                var workCenter = ServerData.Str(edit, "WorkCenter");
                if (workCenter != "" && !Of("WorkCenters", companyCode).Any(w => ServerData.Same(ServerData.Str(w, "WorkCenter"), workCenter)))
                {
                    return Done(false, $"Work center '{workCenter}' does not exist in company {companyCode}.");
                }
                var activity = ServerData.Str(edit, "ActivityCode");
                if (activity != "" && !Of("ActivityCodes", companyCode).Any(a => ServerData.Same(ServerData.Str(a, "ActivityCode"), activity) && (workCenter == "" || ServerData.Same(ServerData.Str(a, "WorkCenter"), workCenter))))
                {
                    return Done(false, $"Activity code '{activity}' is not valid for work center {workCenter}.");
                }
                var department = ServerData.Str(edit, "DepartmentNumber");
                if (department != "" && !Of("Departments", companyCode).Any(d => ServerData.Same(ServerData.Str(d, "MiscellaneousCode"), department)))
                {
                    return Done(false, $"Department '{department}' does not exist in company {companyCode}.");
                }
                var status = ServerData.Str(edit, "StatusCode");
                if (status != "" && !Of("StatusCodes", companyCode).Any(s => ServerData.Same(ServerData.Str(s, "StatusCode"), status)))
                {
                    return Done(false, $"Status code '{status}' does not exist in company {companyCode}.");
                }
                if (!decimal.TryParse(ServerData.Str(edit, "QtyCompleted"), NumberStyles.Number, CultureInfo.InvariantCulture, out var qty) || qty < 0)
                {
                    return Done(false, "Negative quantities are not allowed.");
                }
                foreach (var key in new[] { "WorkCenter", "ActivityCode", "DepartmentNumber", "StatusCode", "Comment" })
                {
                    post.Header[key] = ServerData.Str(edit, key);
                }
                post.Header["QtyCompleted"] = qty;
                return Done(true);
            });

            DeleteRecords[LaborCode] = (r, user) =>
            {
                var companyCode = r.RouteValues["companyCode"]?.ToString() ?? "";
                var post = int.TryParse(Q(r, "headerKey"), out var id) ? data.Posts.Find(id) : null;
                if (post == null || post.TranCode != LaborCode || post.Status != "InProcess" || !ServerData.Same(post.CompanyCode, companyCode) || !ServerData.Same(post.UserCode, Q(r, "userID")))
                {
                    return Done(false, $"Labor record {Q(r, "headerKey")} is not waiting to be sent for user {Q(r, "userID")} in company {companyCode}.");
                }
                data.Posts.Remove(id);
                return Done(true);
            };

            #endregion
        }

        static IEnumerable<StoredPost> LaborLines(ServerData data, string companyCode, string userCode) => data.Posts.For(companyCode, userCode, tranCode: LaborCode);

        // The app's LaborTimeDilutions, sent as its number or its name.
        static int LaborDilution(StoredPost line)
        {
            var text = ServerData.Str(line.Header, "LaborTimeDilution");
            return int.TryParse(text, out var d) ? d : Math.Max(0, Array.FindIndex(new[] { "None", "Batch", "Split", "SplitAutoOut" }, n => ServerData.Same(n, text)));
        }

        // Dates come from the app in en-US form ("6/15/2020 2:30:00 PM") and are kept sortable ("2020-06-15T14:30:00").
        static DateTime LaborDate(string text) => DateTime.Parse(text, new CultureInfo("en-US"));

        static StoredPost OpenLaborLine(ServerData data, string companyCode, string userCode, string employeeNo, string wtNumber, string wtStep) =>
            LaborLines(data, companyCode, userCode).FirstOrDefault(p => ServerData.Str(p.Header, "EndDateTime") == ""
                && ServerData.Same(p.EmployeeNo, employeeNo)
                && ServerData.Same(ServerData.Str(p.Header, "WTNumber"), wtNumber)
                && ServerData.Same(ServerData.Str(p.Header, "WTStep"), wtStep));

        // "DD-NNNN" or "DDNNNN" (department first).
        static JsonObject LaborEmployee(ServerData data, string companyCode, string record)
        {
            var parts = record.Split('-');
            string department = parts.Length == 2 ? parts[0] : record.Length > 2 ? record.Substring(0, 2) : "";
            string number = parts.Length == 2 ? parts[1] : record.Length > 2 ? record.Substring(2) : "";
            return data.Rows("Employees").FirstOrDefault(e => ServerData.Same(ServerData.Str(e, "CompanyCode"), companyCode)
                && ServerData.Same(ServerData.Str(e, "DepartmentNumber"), department)
                && ServerData.Same(ServerData.Str(e, "EmployeeNumber"), number));
        }

        // A ticket step as the app scans it: "WT-STEP", "SO-WT-STEP", or the ticket followed by its six-character step.
        static (JsonObject Ticket, JsonObject Step) ScannedTicketStep(ServerData data, string companyCode, string text)
        {
            foreach (var ticket in data.Rows("WorkTickets").Where(t => ServerData.Same(ServerData.Str(t, "CompanyCode"), companyCode)))
            {
                foreach (var step in ticket["Steps"]?.AsArray().OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>())
                {
                    string wt = ServerData.Str(ticket, "WTNumber"), so = ServerData.Str(ticket, "SalesOrderNo"), st = ServerData.Str(step, "WTStep");
                    if (new[] { $"{wt}-{st}", $"{so}-{wt}-{st}", wt + st.PadLeft(6, '0') }.Any(c => ServerData.Same(c, text)))
                    {
                        return (ticket, step);
                    }
                }
            }
            return (null, null);
        }

        static IResult PostLabor(ServerData data, HttpRequest r, JsonObject item, JsonObject user, bool trackTime)
        {
            var companyCode = Q(r, "companyCode");
            var userCode = ServerData.Str(user, "UserCode");
            if (item == null)
            {
                return Done(false, "No labor entry was sent.");
            }
            if (!ServerData.Same(ServerData.Str(item, "CompanyCode"), companyCode))
            {
                return Done(false, $"The entry is for company {ServerData.Str(item, "CompanyCode")}, not {companyCode}.");
            }
            var employeeNo = ServerData.Str(item, "EmpCrewNum");
            if (LaborEmployee(data, companyCode, $"{ServerData.Str(item, "EmpDepartmentNo")}-{employeeNo}") == null)
            {
                return Done(false, $"Employee {ServerData.Str(item, "EmpDepartmentNo")}-{employeeNo} was not found in company {companyCode}.");
            }
            var (ticket, step) = ScannedTicketStep(data, companyCode, $"{ServerData.Str(item, "WTNumber")}-{ServerData.Str(item, "WTStep")}");
            if (step == null)
            {
                return Done(false, $"Work ticket {ServerData.Str(item, "WTNumber")}-{ServerData.Str(item, "WTStep")} does not exist in company {companyCode}.");
            }
            if (!decimal.TryParse(ServerData.Str(item, "QtyCompleted"), NumberStyles.Number, CultureInfo.InvariantCulture, out var qty) || qty < 0)
            {
                return Done(false, "Negative quantities are not allowed.");
            }
            DateTime start, end = default;
            try
            {
                start = LaborDate(ServerData.Str(item, "StartDate"));
                if (ServerData.Str(item, "EndDate") != "")
                {
                    end = LaborDate(ServerData.Str(item, "EndDate"));
                }
            }
            catch (FormatException)
            {
                return Done(false, $"The dates '{ServerData.Str(item, "StartDate")}' / '{ServerData.Str(item, "EndDate")}' are not valid.");
            }
            if (end != default && end < start)
            {
                return Done(false, "The end time is before the start time.");
            }

            var open = OpenLaborLine(data, companyCode, userCode, employeeNo, ServerData.Str(ticket, "WTNumber"), ServerData.Str(step, "WTStep"));
            StoredPost line;
            if (trackTime && end != default)
            {
                if (open == null)
                {
                    return Done(false, $"Track In for employee {employeeNo} on {ServerData.Str(ticket, "WTNumber")}-{ServerData.Str(step, "WTStep")} has not been performed.");
                }
                line = open;
            }
            else
            {
                if (open != null && end == default)
                {
                    return Done(false, $"Employee {employeeNo} is already tracked in on {ServerData.Str(ticket, "WTNumber")}-{ServerData.Str(step, "WTStep")}.");
                }
                line = data.Posts.Add(companyCode, userCode, LaborCode, new JsonObject());
                var header = line.Header;
                header["ID"] = line.Id.ToString();
                header["UserID"] = userCode.ToUpperInvariant();
                header["HeaderKey"] = line.Id.ToString();
                header["DetailKey"] = "";
                header["EmployeeNo"] = employeeNo;
                header["EmpDepartmentNo"] = ServerData.Str(item, "EmpDepartmentNo");
                header["SalesOrderNo"] = ServerData.Str(ticket, "SalesOrderNo");
                header["WTNumber"] = ServerData.Str(ticket, "WTNumber");
                header["WTStep"] = ServerData.Str(step, "WTStep");
                header["StartDateTime"] = start.ToString("s");
                header["EndDateTime"] = "";
                header["HoursWorked"] = 0;
                header["BatchNo"] = ServerData.Str(item, "BatchNo");
                header["DeviceID"] = ServerData.Str(item, "DeviceID");
                header["LaborTimeDilution"] = item["LaborTimeDilution"]?.DeepClone();
                header["TransactionDate"] = DateTime.Now.ToString("s");
                line.EmployeeNo = employeeNo;
            }
            line.Header["DepartmentNumber"] = ServerData.Str(item, "DepartmentNo");
            line.Header["ActivityCode"] = ServerData.Str(item, "ActivityCode");
            line.Header["WorkCenter"] = ServerData.Str(item, "WorkCenter");
            line.Header["StatusCode"] = ServerData.Str(item, "StatusCode");
            line.Header["QtyCompleted"] = qty;
            line.Header["Comment"] = ServerData.Str(item, "Comment");
            line.Header["BreakTimeList"] = item["BreakTimeList"]?.DeepClone() ?? new JsonArray();
            if (end != default)
            {
                line.Header["EndDateTime"] = end.ToString("s");
                if ((bool?)item["EnableAutoSend"] == true)
                {
                    SendLabor(data, line);
                }
            }
            return Done(true);
        }

        // Posting a closed line: the ticket gets its completed quantity, the step its status and labor hours.
        static void SendLabor(ServerData data, StoredPost line)
        {
            var (ticket, step) = ScannedTicketStep(data, line.CompanyCode, $"{ServerData.Str(line.Header, "WTNumber")}-{ServerData.Str(line.Header, "WTStep")}");
            if (step == null)
            {
                line.Status = "Rejected";
                line.Error = "The work ticket no longer exists.";
                return;
            }
            var hours = decimal.TryParse(ServerData.Str(line.Header, "HoursWorked"), NumberStyles.Number, CultureInfo.InvariantCulture, out var h) && h > 0
                ? h
                : (decimal)(LaborDate(ServerData.Str(line.Header, "EndDateTime")) - LaborDate(ServerData.Str(line.Header, "StartDateTime"))).TotalHours;
            line.Header["HoursWorked"] = Math.Round(hours, 4);
            ticket["QuantityCompleted"] = ((decimal?)ticket["QuantityCompleted"] ?? 0) + ((decimal?)line.Header["QtyCompleted"] ?? 0);
            step["LaborHours"] = Math.Round(((decimal?)step["LaborHours"] ?? 0) + hours, 4);
            if (ServerData.Str(line.Header, "StatusCode") != "")
            {
                step["StatusCode"] = ServerData.Str(line.Header, "StatusCode");
            }
            line.Status = "Sent";
        }
    }
}
