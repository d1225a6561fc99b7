// Stands in for the outside property-management OAuth API (J71) that BelleRia.Service.DoPostHttps calls
// (System_ParamValue 10000102/2 = address; /3 user, /4 password, /5 app_key, /6 client_secret).
//   POST /OAuth/authorize?user_name&user_password(SHA1 hex)&response_type=code&client_id  -> {"code"}  (one-time code)
//   POST /OAuth/accessToken?grant_type=authorization_code&code&client_id&client_secret   -> {"access_token","expires_in",...}
//   POST /property/acceptMaintainOrder|cancelMaintainOrder|accomplishMaintainOrder?param_json={"vendor_order_sn":..}&app_key&access_token&timestamp
//        -> {"code":0,"msg":"success","data":{"vendor_order_sn","status"}} or {"code":4xx,"msg":..}
//        an order is accepted first; only an accepted order can be cancelled or accomplished.
//   GET /orders/<vendor_order_sn> : the order as the API holds it (JSON).
// Usage: PropertyApi <port> <user> <password> <app_key> <client_secret>   (prints "ready" once listening)
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

string user = args[1], sha1 = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(args[2]))).ToLower(), appKey = args[3], secret = args[4];
var codes = new HashSet<string>(); var tokens = new Dictionary<string, DateTime>(); var orders = new Dictionary<string, JsonObject>();
var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/");
listener.Start();
if (int.TryParse(Environment.GetEnvironmentVariable("STANDIN_PARENT_PID"), out int parent))   // started by a test run: stop with it
    new Thread(() => { try { System.Diagnostics.Process.GetProcessById(parent).WaitForExit(); } finally { Environment.Exit(0); } }) { IsBackground = true }.Start();
Console.WriteLine($"Property API stand-in ready on 127.0.0.1:{args[0]}");

while (true)
{
    var ctx = listener.GetContext();
    var q = ctx.Request.QueryString;
    string path = ctx.Request.Url.AbsolutePath.Trim('/').ToLowerInvariant();
    int status = 200;
    JsonObject reply = null;
    lock (orders)
    {
        if (path == "oauth/authorize")
        {
            if (q["response_type"] != "code" || q["client_id"] != appKey) { status = 400; reply = new JsonObject { ["error"] = "unauthorized_client" }; }
            else if (q["user_name"] != user || q["user_password"] != sha1) { status = 401; reply = new JsonObject { ["error"] = "access_denied", ["error_description"] = "用户名或密码错误" }; }
            else { string c = Guid.NewGuid().ToString("N"); codes.Add(c); reply = new JsonObject { ["code"] = c }; }
        }
        else if (path == "oauth/accesstoken")
        {
            if (q["grant_type"] != "authorization_code" || q["client_id"] != appKey || q["client_secret"] != secret) { status = 401; reply = new JsonObject { ["error"] = "invalid_client" }; }
            else if (!codes.Remove(q["code"] ?? "")) { status = 400; reply = new JsonObject { ["error"] = "invalid_grant", ["error_description"] = "code 无效或已使用" }; }
            else
            {
                string t = Guid.NewGuid().ToString("N"); tokens[t] = DateTime.Now.AddSeconds(7200);
                reply = new JsonObject { ["access_token"] = t, ["expires_in"] = "7200", ["user_type"] = "vendor", ["user_name"] = user, ["vendor_id"] = "1" };
            }
        }
        else if (ctx.Request.HttpMethod == "GET" && path.StartsWith("orders/"))
            reply = orders.TryGetValue(path.Substring(7), out var o) ? o : new JsonObject();
        else if (path.StartsWith("property/"))
        {
            JsonNode p = null;
            try { p = JsonNode.Parse(q["param_json"] ?? ""); } catch (System.Text.Json.JsonException) { }
            string sn = p?["vendor_order_sn"]?.ToString(), op = path.Substring(9);
            orders.TryGetValue(sn ?? "", out var order);
            string state = (string)order?["status"];
            if (q["app_key"] != appKey || !tokens.TryGetValue(q["access_token"] ?? "", out var exp) || exp < DateTime.Now) reply = new JsonObject { ["code"] = 401, ["msg"] = "access_token 无效" };
            else if (sn == null) reply = new JsonObject { ["code"] = 400, ["msg"] = "param_json 缺少 vendor_order_sn" };
            else if (op == "acceptmaintainorder" && state != "accepted" && state != "accomplished") state = "accepted";
            else if (op == "cancelmaintainorder" && state == "accepted") state = "cancelled";
            else if (op == "accomplishmaintainorder" && state == "accepted") state = "accomplished";
            else if (op is "acceptmaintainorder" or "cancelmaintainorder" or "accomplishmaintainorder") reply = new JsonObject { ["code"] = 409, ["msg"] = $"工单 {sn} 当前状态 {state ?? "未接单"}，不能 {op}" };
            else { status = 404; reply = new JsonObject { ["code"] = 404, ["msg"] = "no such interface" }; }
            if (reply == null)
            {
                orders[sn] = order = new JsonObject { ["vendor_order_sn"] = sn, ["status"] = state, ["is_compensable"] = p["is_compensable"]?.ToString(), ["amount"] = p["amount"]?.ToString() };
                reply = new JsonObject { ["code"] = 0, ["msg"] = "success", ["data"] = order.DeepClone() };
            }
        }
        else { status = 404; reply = new JsonObject { ["error"] = "not_found" }; }
    }
    var bytes = Encoding.UTF8.GetBytes(reply.ToJsonString());
    ctx.Response.StatusCode = status;
    ctx.Response.ContentType = "application/json; charset=utf-8";
    ctx.Response.OutputStream.Write(bytes);
    ctx.Response.Close();
}
