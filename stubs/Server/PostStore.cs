// Stands in for the app's web service: the transactions devices have posted, kept in memory per user and company until they are sent or deleted.
using System.Text.Json.Nodes;

namespace Server
{
    public class StoredPost
    {
        public int Id { get; set; }
        public string CompanyCode { get; set; }
        public string UserCode { get; set; }
        public int TranCode { get; set; }
        public string EmployeeNo { get; set; }
        // InProcess until sent; Rejected when sending failed (Error says why); Sent afterwards.
        public string Status { get; set; } = "InProcess";
        public string Error { get; set; }
        public DateTime Created { get; set; }
        // Header and detail rows use the app's own property names (DelItemLookupFull, Populate* classes).
        public JsonObject Header { get; set; }
        public List<JsonObject> Details { get; set; } = new List<JsonObject>();
    }

    public class PostStore
    {
        readonly List<StoredPost> _posts = new List<StoredPost>();
        int _lastId;

        public StoredPost Add(string companyCode, string userCode, int tranCode, JsonObject header, IEnumerable<JsonObject> details = null)
        {
            var post = new StoredPost
            {
                Id = ++_lastId,
                CompanyCode = companyCode.ToUpperInvariant(),
                UserCode = userCode.ToUpperInvariant(),
                TranCode = tranCode,
                EmployeeNo = ServerData.Str(header, "EmployeeNo"),
                Created = DateTime.Now,
                Header = header,
            };
            if (details != null)
            {
                post.Details.AddRange(details);
            }
            _posts.Add(post);
            return post;
        }

        public IEnumerable<StoredPost> For(string companyCode, string userCode, string status = "InProcess", int? tranCode = null)
        {
            return _posts.Where(p => ServerData.Same(p.CompanyCode, companyCode)
                && ServerData.Same(p.UserCode, userCode)
                && (status == null || p.Status == status)
                && (tranCode == null || p.TranCode == tranCode));
        }

        public StoredPost Find(int id) => _posts.FirstOrDefault(p => p.Id == id);

        public bool Remove(int id) => _posts.RemoveAll(p => p.Id == id) > 0;
    }
}
