/*
 * One booth call: the JSON body of its parameters (or the fields of a form post, with its file),
 * read by name without regard to case, and the operator the session's user name and token belong
 * to. Replies are the {status, message, data} envelope the booth client reads.
 */
using System.Text.Json;
using CarParking.DAL.Entity;
using CarParking.Service.Manager;

namespace CarParking.Web.Service
{
    public class ApiCall
    {
        private readonly Dictionary<string, JsonElement> _fields = new(StringComparer.OrdinalIgnoreCase);

        public ApiCall(JsonElement body)
        {
            if (body.ValueKind == JsonValueKind.Object)
                foreach (var p in body.EnumerateObject())
                    _fields[p.Name] = p.Value;
        }

        /// <summary>会话所属的操作员；用户名与令牌不符时为 null</summary>
        public User? Operator { get; private set; }

        public string OperatorName => Operator?.UserName ?? "";

        /// <summary>表单提交时上传的文件</summary>
        public IFormFile? File { get; init; }

        public string Str(string name) =>
            _fields.TryGetValue(name, out var v) && v.ValueKind != JsonValueKind.Null ? (v.ValueKind == JsonValueKind.String ? v.GetString()! : v.ToString()) : "";

        public int Int(string name, int fallback = 0) => int.TryParse(Str(name), out var i) ? i : fallback;

        public decimal Dec(string name) => decimal.TryParse(Str(name), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : 0;

        public bool Bool(string name) => bool.TryParse(Str(name), out var b) ? b : Int(name) != 0;

        public DateTime? Date(string name) => DateTime.TryParse(Str(name), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var d) ? d : null;

        /// <summary>
        /// 校验会话：user/token 须与登录时签发给该操作员的令牌一致
        /// </summary>
        public bool Authenticate()
        {
            var token = Str("token");
            if (string.IsNullOrEmpty(token)) return false;
            var user = new UserManager().GetByUsername(Str("user"));
            Operator = user != null && user.Token == token ? user : null;
            return Operator != null;
        }

        public static object Ok(object? data = null, string message = "ok") => new { status = true, message, data };

        public static object Fail(string message) => new { status = false, message };
    }
}
