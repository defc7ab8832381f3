// Stands in for the app's web service: Time Entry / Time Card punches (TimeCard/*), their review (Delete/{co}/DeleteEmployeeLookup, DeleteMFRecord) and Send (tran code 75).
using System.Globalization;
using System.Text.Json.Nodes;

namespace Server
{
    public static partial class Routes
    {
        const int TimeCardCode = 75;
        static readonly CultureInfo TimeCulture = new CultureInfo("en-US");

        static partial void MapTime(ServerData data)
        {
            // employeeNo is "DD-NNNN" or "DDNNNN"; StartDate carries the employee's open punch, if any.
            GetForUser("/api/TimeCard/ValidateEmployeeNumber", (r, user) =>
            {
                var companyCode = Q(r, "companyCode");
                if (!data.ProfileHasCompany(user, companyCode))
                {
                    return Ok(Lookup(Array.Empty<JsonNode>(), $"Company {companyCode} is not available to user {ServerData.Str(user, "UserCode")}."));
                }
                if (Q(r, "employeeNo").Trim() == "")
                {
                    return Ok(Lookup(Array.Empty<JsonNode>(), "Please enter an employee number."));
                }
                var employee = FindEmployee(data, companyCode, Q(r, "employeeNo"));
                if (employee == null)
                {
                    return Ok(Lookup(Array.Empty<JsonNode>()));
                }
                var row = employee.DeepClone().AsObject();
                row["StartDate"] = OpenPunch(data, companyCode, employee);
                row["EndDate"] = "";
                return Ok(Lookup(new JsonNode[] { row }));
            });

            // A punch: no EndDate is a track in, which opens a punch; an EndDate is a track out of the open punch.
            PostForUser("/api/TimeCard/PostPopulateTimeCardTransaction", (r, body, user) =>
            {
                var companyCode = Q(r, "companyCode");
                var userCode = ServerData.Str(user, "UserCode");
                if (!data.ProfileHasCompany(user, companyCode))
                {
                    return Done(false, $"Company {companyCode} is not available to user {userCode}.");
                }
                var employee = data.Rows("Employees").FirstOrDefault(e => ServerData.Same(ServerData.Str(e, "CompanyCode"), companyCode)
                    && ServerData.Same(ServerData.Str(e, "EmployeeNumber"), ServerData.Str(body, "EmployeeNumber"))
                    && ServerData.Same(ServerData.Str(e, "DepartmentNumber"), ServerData.Str(body, "DepartmentNumber")));
                if (employee == null)
                {
                    return Done(false, $"Employee {ServerData.Str(body, "DepartmentNumber")}-{ServerData.Str(body, "EmployeeNumber")} was not found in company {companyCode}.");
                }
                var name = $"{ServerData.Str(employee, "DepartmentNumber")}-{ServerData.Str(employee, "EmployeeNumber")}";
                var start = ServerData.Str(body, "StartDate");
                var end = ServerData.Str(body, "EndDate");
                var open = OpenPunch(data, companyCode, employee);
                if (!TryTime(start, out var startTime))
                {
                    return Done(false, $"The start time '{start}' is not a date and time.");
                }
                StoredPost post;
                if (end == "")
                {
                    if (open != "")
                    {
                        return Done(false, $"Employee {name} is already punched in since {open}.");
                    }
                    post = AddTimeCard(data, companyCode, userCode, TimeCardHeader(employee, userCode, body, start, ""));
                }
                else
                {
                    if (open == "" || open != start)
                    {
                        return Done(false, $"Employee {name} has no open punch from {start}.");
                    }
                    if (!TryTime(end, out var endTime) || endTime < startTime)
                    {
                        return Done(false, $"The end time '{end}' is not a date and time after the start {start}.");
                    }
                    // The user's own waiting track in is completed; otherwise the track out is a post of its own.
                    post = TimePosts(data, companyCode).FirstOrDefault(p => ServerData.Same(p.UserCode, userCode) && SameEmployee(p.Header, employee)
                        && ServerData.Str(p.Header, "StartDateTime") == start && ServerData.Str(p.Header, "EndDateTime") == "");
                    if (post == null)
                    {
                        post = AddTimeCard(data, companyCode, userCode, TimeCardHeader(employee, userCode, body, start, end));
                    }
                    post.Header["EndDateTime"] = end;
                    post.Header["HoursWorked"] = Math.Round((decimal)(endTime - startTime).TotalHours, 4);
                }
                if ((bool?)body?["EnableAutoSend"] == true)
                {
                    RecordTimeCard(data, post);
                }
                return Done(true);
            });

            // The user's waiting punches, as DelEmployeeLookup rows (HeaderKey is the post's id).
            GetForUser("/api/Delete/{companyCode}/DeleteEmployeeLookup", (r, user) =>
            {
                if (!int.TryParse(Q(r, "tranCode"), out var tranCode) || tranCode != TimeCardCode)
                {
                    return Ok(Lookup(Array.Empty<JsonNode>(), $"Unknown transaction code {Q(r, "tranCode")}."));
                }
                var rows = data.Posts.For(r.RouteValues["companyCode"]?.ToString(), Q(r, "userID"), tranCode: tranCode)
                    .OrderBy(p => p.Id)
                    .Select(p => (JsonNode)p.Header.DeepClone());
                return Ok(Lookup(rows));
            });

            // A review's corrected start and end of one waiting punch.
            GetForUser("/api/TimeCard/UpdateEmployeeDateTime", (r, user) =>
            {
                var post = WaitingTimeCard(data, Q(r, "companyCode"), Q(r, "userID"), Q(r, "headerKey"));
                if (post == null)
                {
                    return Done(false, $"Time card {Q(r, "headerKey")} was not found for review.");
                }
                var start = Q(r, "startDate");
                var end = Q(r, "endDate");
                if (!TryTime(start, out var startTime))
                {
                    return Done(false, $"The start time '{start}' is not a date and time.");
                }
                if (end != "" && (!TryTime(end, out var endTime) || endTime < startTime))
                {
                    return Done(false, $"The end time '{end}' is not a date and time after the start {start}.");
                }
                post.Header["StartDateTime"] = start;
                post.Header["EndDateTime"] = end;
                post.Header["HoursWorked"] = end == "" ? 0 : Math.Round((decimal)(DateTime.Parse(end, TimeCulture) - startTime).TotalHours, 4);
                return Done(true);
            });

            DeleteRecords[TimeCardCode] = (r, user) =>
            {
                var post = WaitingTimeCard(data, r.RouteValues["companyCode"]?.ToString(), Q(r, "userID"), Q(r, "headerKey"));
                if (post == null)
                {
                    return Done(false, $"Time card {Q(r, "headerKey")} was not found for review.");
                }
                data.Posts.Remove(post.Id);
                return Done(true);
            };

            // Send: every waiting punch of the user is recorded on the employee's time cards.
            Proceeds[TimeCardCode] = (r, user) =>
            {
                var posts = data.Posts.For(Q(r, "companyCode"), ServerData.Str(user, "UserCode"), tranCode: TimeCardCode).OrderBy(p => p.Id).ToList();
                foreach (var post in posts)
                {
                    RecordTimeCard(data, post);
                }
                return Ok(new ResponseSet { BooleanValue = true, Int32Value = posts.Count });
            };
        }

        static JsonObject FindEmployee(ServerData data, string companyCode, string employeeNo)
        {
            employeeNo = employeeNo.Trim();
            var dash = employeeNo.IndexOf('-');
            var department = dash >= 0 ? employeeNo.Substring(0, dash) : employeeNo.Substring(0, Math.Min(2, employeeNo.Length));
            var number = dash >= 0 ? employeeNo.Substring(dash + 1) : employeeNo.Substring(department.Length);
            return data.Rows("Employees").FirstOrDefault(e => ServerData.Same(ServerData.Str(e, "CompanyCode"), companyCode)
                && ServerData.Same(ServerData.Str(e, "DepartmentNumber"), department)
                && ServerData.Same(ServerData.Str(e, "EmployeeNumber"), number));
        }

        static bool SameEmployee(JsonNode row, JsonObject employee) =>
            ServerData.Same(ServerData.Str(row, "EmployeeNumber"), ServerData.Str(employee, "EmployeeNumber"))
            && ServerData.Same(ServerData.Str(row, "DepartmentNumber"), ServerData.Str(employee, "DepartmentNumber"));

        static bool TryTime(string text, out DateTime time) => DateTime.TryParse(text, TimeCulture, DateTimeStyles.None, out time);

        // Every user's waiting punches in the company.
        static IEnumerable<StoredPost> TimePosts(ServerData data, string companyCode) =>
            data.Rows("Users").SelectMany(u => data.Posts.For(companyCode, ServerData.Str(u, "UserCode"), tranCode: TimeCardCode));

        static StoredPost WaitingTimeCard(ServerData data, string companyCode, string userCode, string headerKey)
        {
            return int.TryParse(headerKey, out var id) ? data.Posts.For(companyCode, userCode, tranCode: TimeCardCode).FirstOrDefault(p => p.Id == id) : null;
        }

        // The start of the employee's punch that has no end yet, among the recorded time cards and the waiting punches; "" when none.
        static string OpenPunch(ServerData data, string companyCode, JsonObject employee)
        {
            var punches = data.Rows("TimeCards").Where(t => ServerData.Same(ServerData.Str(t, "CompanyCode"), companyCode) && SameEmployee(t, employee))
                .Select(t => (Start: ServerData.Str(t, "StartDate"), End: ServerData.Str(t, "EndDate")))
                .Concat(TimePosts(data, companyCode).Where(p => SameEmployee(p.Header, employee))
                    .Select(p => (Start: ServerData.Str(p.Header, "StartDateTime"), End: ServerData.Str(p.Header, "EndDateTime"))))
                .ToList();
            return punches.Where(p => p.End == "" && !punches.Any(q => q.Start == p.Start && q.End != ""))
                .Select(p => p.Start)
                .OrderByDescending(s => TryTime(s, out var t) ? t : DateTime.MinValue)
                .FirstOrDefault() ?? "";
        }

        static StoredPost AddTimeCard(ServerData data, string companyCode, string userCode, JsonObject header)
        {
            var post = data.Posts.Add(companyCode, userCode, TimeCardCode, header);
            header["HeaderKey"] = post.Id.ToString();
            return post;
        }

        // A waiting punch in the app's review shape (DelEmployeeLookup).
        static JsonObject TimeCardHeader(JsonObject employee, string userCode, JsonNode body, string start, string end)
        {
            return new JsonObject
            {
                ["UserId"] = userCode,
                ["DetailKey"] = "1",
                ["EmployeeNo"] = ServerData.Str(employee, "EmployeeNumber"),
                ["DepartmentNumber"] = ServerData.Str(employee, "DepartmentNumber"),
                ["EmployeeNumber"] = ServerData.Str(employee, "EmployeeNumber"),
                ["EmployeeFirstName"] = ServerData.Str(employee, "EmployeeFirstName"),
                ["EmployeeLastName"] = ServerData.Str(employee, "EmployeeLastName"),
                ["StartDateTime"] = start,
                ["EndDateTime"] = end,
                ["HoursWorked"] = 0,
                ["DeviceID"] = ServerData.Str(body, "DeviceID"),
                ["TransactionDate"] = DateTime.Now.ToString("s"),
            };
        }

        // Sends one punch: a track out closes the employee's recorded open card with the same start, anything else adds a card.
        static void RecordTimeCard(ServerData data, StoredPost post)
        {
            var start = ServerData.Str(post.Header, "StartDateTime");
            var end = ServerData.Str(post.Header, "EndDateTime");
            var card = data.Rows("TimeCards").FirstOrDefault(t => ServerData.Same(ServerData.Str(t, "CompanyCode"), post.CompanyCode)
                && SameEmployee(t, post.Header) && ServerData.Str(t, "StartDate") == start);
            if (card == null)
            {
                card = new JsonObject
                {
                    ["CompanyCode"] = post.CompanyCode,
                    ["DepartmentNumber"] = ServerData.Str(post.Header, "DepartmentNumber"),
                    ["EmployeeNumber"] = ServerData.Str(post.Header, "EmployeeNumber"),
                    ["StartDate"] = start,
                    ["EndDate"] = "",
                    ["Hours"] = 0,
                };
                data.AddRow("TimeCards", card);
            }
            if (end != "")
            {
                card["EndDate"] = end;
                card["Hours"] = post.Header["HoursWorked"]?.DeepClone();
            }
            card["SentBy"] = post.UserCode;
            post.Status = "Sent";
        }
    }
}
