// Stands in for the app's web service: Status Change / Status Update (StatusUpdate/ValidateWorkTicket, the status posts, tran code 78), their review (Delete/DeleteStatusUpdateWorkTicketLookup, DeleteMFRecord) and Send.
using System.Globalization;
using System.Text.Json.Nodes;

namespace Server
{
    public static partial class Routes
    {
        const int StatusUpdateCode = 78;

        static partial void MapStatus(ServerData data)
        {
            GetForUser("/api/StatusUpdate/ValidateWorkTicket", (r, user) =>
            {
                var companyCode = Q(r, "companyCode");
                var (ticket, step) = ScannedTicketStep(data, companyCode, Q(r, "workTicket").Trim());
                if (step == null)
                {
                    return Ok(Lookup(Array.Empty<JsonNode>(), $"Work ticket {Q(r, "workTicket")} does not exist in company {companyCode}."));
                }
                return Ok(Lookup(new JsonNode[]
                {
                    new JsonObject
                    {
                        ["ActivityCode"] = ServerData.Str(step, "ActivityCode"),
                        ["WorkCenter"] = ServerData.Str(step, "WorkCenter"),
                        ["DepartmentNo"] = ServerData.Str(step, "DepartmentNo"),
                        ["StatusCode"] = ServerData.Str(step, "StatusCode"),
                        ["StatusHold"] = ServerData.Str(step, "StatusHold"),
                        ["IsTrackIn"] = false,
                        ["UsedCostMethod"] = "",
                        ["TrackInDate"] = "",
                    },
                }));
            });

            // One status change (PopulateLaborEntryItem), kept for the user until Send; a blank quantity comes as decimal.MinValue.
            PostForUser("/api/Populate/PostPopulateStatusUpdateTransaction", (r, body, user) =>
            {
                var companyCode = Q(r, "companyCode");
                var userCode = ServerData.Str(user, "UserCode");
                var item = body as JsonObject;
                if (item == null)
                {
                    return Done(false, "No status change was sent.");
                }
                if (!data.ProfileHasCompany(user, companyCode) || !ServerData.Same(ServerData.Str(item, "CompanyCode"), companyCode))
                {
                    return Done(false, $"Company {ServerData.Str(item, "CompanyCode")} is not available to user {userCode}.");
                }
                var (ticket, step) = StatusTicketStep(data, companyCode, ServerData.Str(item, "WTNumber"), ServerData.Str(item, "WTStep"));
                if (step == null)
                {
                    return Done(false, $"Work ticket {ServerData.Str(item, "WTNumber")}-{ServerData.Str(item, "WTStep")} does not exist in company {companyCode}.");
                }
                var status = ServerData.Str(item, "StatusCode");
                if (!data.Rows("StatusCodes").Any(s => ServerData.Same(ServerData.Str(s, "CompanyCode"), companyCode) && ServerData.Same(ServerData.Str(s, "StatusCode"), status)))
                {
                    return Done(false, $"Status code '{status}' does not exist in company {companyCode}.");
                }
                var employeeNo = ServerData.Str(item, "EmpCrewNum");
                if (employeeNo != "" && !data.Rows("Employees").Any(e => ServerData.Same(ServerData.Str(e, "CompanyCode"), companyCode)
                    && ServerData.Same(ServerData.Str(e, "DepartmentNumber"), ServerData.Str(item, "EmpDepartmentNo"))
                    && ServerData.Same(ServerData.Str(e, "EmployeeNumber"), employeeNo)))
                {
                    return Done(false, $"Employee {ServerData.Str(item, "EmpDepartmentNo")}-{employeeNo} was not found in company {companyCode}.");
                }
                if (!decimal.TryParse(ServerData.Str(item, "QtyCompleted"), NumberStyles.Number, CultureInfo.InvariantCulture, out var qty) || (qty < 0 && qty != decimal.MinValue))
                {
                    return Done(false, "Negative quantities are not allowed.");
                }
                var post = data.Posts.Add(companyCode, userCode, StatusUpdateCode, new JsonObject());
                post.EmployeeNo = employeeNo;
                post.Header = new JsonObject
                {
                    ["ID"] = post.Id.ToString(),
                    ["UserID"] = userCode.ToUpperInvariant(),
                    ["HeaderKey"] = post.Id.ToString(),
                    ["DetailKey"] = "",
                    ["EmployeeNo"] = employeeNo,
                    ["EmpDepartmentNo"] = ServerData.Str(item, "EmpDepartmentNo"),
                    ["DepartmentNumber"] = "",
                    ["SalesOrderNo"] = ServerData.Str(item, "SONumber"),
                    ["WTNumber"] = ServerData.Str(item, "WTNumber"),
                    ["WTStep"] = ServerData.Str(item, "WTStep"),
                    ["ActivityCode"] = "",
                    ["WorkCenter"] = "",
                    ["StatusCode"] = status.ToUpperInvariant(),
                    ["QtyCompleted"] = qty,
                    ["Comment"] = ServerData.Str(item, "Comment"),
                    ["StartDateTime"] = "",
                    ["EndDateTime"] = "",
                    ["HoursWorked"] = 0,
                    ["DeviceID"] = ServerData.Str(item, "DeviceID"),
                    ["TransactionDate"] = DateTime.Now.ToString("s"),
                };
                if ((bool?)item["EnableAutoSend"] == true)
                {
                    SendStatus(data, post);
                }
                return Done(true);
            });

            // The review list: the user's changes waiting to be sent, of one employee when one is named.
            GetForUser("/api/Delete/DeleteStatusUpdateWorkTicketLookup", (r, user) =>
                Ok(Lookup(data.Posts.For(Q(r, "companyCode"), Q(r, "userID"), tranCode: StatusUpdateCode)
                    .Where(p => Q(r, "employeeNo") == "" || ServerData.Same(p.EmployeeNo, Q(r, "employeeNo")))
                    .OrderBy(p => p.Id)
                    .Select(p => p.Header.DeepClone()))));

            DeleteRecords[StatusUpdateCode] = (r, user) =>
            {
                var companyCode = r.RouteValues["companyCode"]?.ToString() ?? "";
                var post = int.TryParse(Q(r, "headerKey"), out var id) ? data.Posts.Find(id) : null;
                if (post == null || post.TranCode != StatusUpdateCode || post.Status != "InProcess" || !ServerData.Same(post.CompanyCode, companyCode) || !ServerData.Same(post.UserCode, Q(r, "userID")))
                {
                    return Done(false, $"Status record {Q(r, "headerKey")} is not waiting to be sent for user {Q(r, "userID")} in company {companyCode}.");
                }
                data.Posts.Remove(id);
                return Done(true);
            };

            // Send: every waiting change of the user is posted to its ticket step.
            Proceeds[StatusUpdateCode] = (r, user) =>
            {
                var posts = data.Posts.For(Q(r, "companyCode"), ServerData.Str(user, "UserCode"), tranCode: StatusUpdateCode).OrderBy(p => p.Id).ToList();
                foreach (var post in posts)
                {
                    SendStatus(data, post);
                }
                return Ok(new ResponseSet { BooleanValue = true, Int32Value = posts.Count });
            };
        }

        // The app sends the step as it parsed the scan: the data's step ("010") or its six-character form ("000010").
        static (JsonObject Ticket, JsonObject Step) StatusTicketStep(ServerData data, string companyCode, string wtNumber, string wtStep)
        {
            var found = ScannedTicketStep(data, companyCode, $"{wtNumber}-{wtStep}");
            return found.Step != null ? found : ScannedTicketStep(data, companyCode, wtNumber + wtStep);
        }

        // Posting a change: the step takes the new status (the ticket too once all its steps have it), and a quantity counts as completed.
        static void SendStatus(ServerData data, StoredPost post)
        {
            var (ticket, step) = StatusTicketStep(data, post.CompanyCode, ServerData.Str(post.Header, "WTNumber"), ServerData.Str(post.Header, "WTStep"));
            if (step == null)
            {
                post.Status = "Rejected";
                post.Error = "The work ticket no longer exists.";
                return;
            }
            var before = ServerData.Str(step, "StatusCode");
            var status = ServerData.Str(post.Header, "StatusCode");
            step["StatusCode"] = status;
            if (ticket["Steps"].AsArray().All(s => ServerData.Same(ServerData.Str(s, "StatusCode"), status)))
            {
                ticket["StatusCode"] = status;
            }
            var qty = (decimal?)post.Header["QtyCompleted"] ?? 0;
            if (qty > 0)
            {
                ticket["QuantityCompleted"] = ((decimal?)ticket["QuantityCompleted"] ?? 0) + qty;
            }
            post.Status = "Sent";
            Console.WriteLine($"Work ticket {ServerData.Str(ticket, "WTNumber")} step {ServerData.Str(step, "WTStep")} ({post.CompanyCode}): status {before} -> {status}, ticket {ServerData.Str(ticket, "StatusCode")}, completed {ticket["QuantityCompleted"]}");
        }
    }
}
