// Stands in for the O2O platform's HTTP interface and the ESB (J69), to which BelleRia.Tools.ESB.doAction pushes
// service-order progress (System_ParamValue 10000101/2 = O2O address, 10000101/3 = ESB address).
//   POST /O2O : body = AES(ECB/PKCS7, Base64) of {"Request":{"Head":{NWVersion,NWCode,NWGUID,NWExID},"Data":{OrderID,OrderStatus,...}}};
//               answers the same way encrypted {"Response":{"head":{...},"data":{NWRespCode,NWErrMsg,RecordCount,Record}}}.
//               NWCode 8035 = order progress. An order that is 作废(4) or 已评价(9) takes no more progress.
//   POST /ESB : plain JSON NewSee.ESBClient.ESBProgress {NWCode,ID,WorkStatus,KindID,Remark}.
//   GET /orders/<OrderID> : what the O2O interface and the ESB received for an order (JSON).
// Usage: O2OServer <port> [aes key]   (prints "ready" once listening)
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

string key = args.Length > 1 ? args[1] : "PLACEHOLDER_AES_KEY_32_CHARS_XXX";
var orders = new Dictionary<string, List<JsonNode>>();   // OrderID -> progress received, in order
var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/");
listener.Start();
if (int.TryParse(Environment.GetEnvironmentVariable("STANDIN_PARENT_PID"), out int parent))   // started by a test run: stop with it
    new Thread(() => { try { System.Diagnostics.Process.GetProcessById(parent).WaitForExit(); } finally { Environment.Exit(0); } }) { IsBackground = true }.Start();
Console.WriteLine($"O2O stand-in ready on 127.0.0.1:{args[0]}");

Aes Cipher() { var a = Aes.Create(); a.Key = Encoding.UTF8.GetBytes(key); a.Mode = CipherMode.ECB; a.Padding = PaddingMode.PKCS7; return a; }
string Encrypt(string s) { using var a = Cipher(); var b = Encoding.UTF8.GetBytes(s); return Convert.ToBase64String(a.CreateEncryptor().TransformFinalBlock(b, 0, b.Length)); }
string Decrypt(string s) { using var a = Cipher(); var b = Convert.FromBase64String(s); return Encoding.UTF8.GetString(a.CreateDecryptor().TransformFinalBlock(b, 0, b.Length)); }
List<JsonNode> History(string id) { if (!orders.TryGetValue(id, out var h)) orders[id] = h = new List<JsonNode>(); return h; }

while (true)
{
    var ctx = listener.GetContext();
    string path = ctx.Request.Url.AbsolutePath.TrimEnd('/'), body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd(), reply;
    int status = 200;
    lock (orders)
    {
        if (ctx.Request.HttpMethod == "GET" && path.StartsWith("/orders/"))
            reply = new JsonArray(History(path.Substring(8)).Select(n => n.DeepClone()).ToArray()).ToJsonString();
        else if (path.Equals("/ESB", StringComparison.OrdinalIgnoreCase))
        {
            var p = JsonNode.Parse(body);
            History((string)p["ID"] ?? "").Add(new JsonObject { ["via"] = "ESB", ["NWCode"] = (string)p["NWCode"], ["Status"] = (int)p["WorkStatus"], ["Remark"] = (string)p["Remark"] });
            reply = "";
        }
        else if (path.Equals("/O2O", StringComparison.OrdinalIgnoreCase))
        {
            JsonNode req;
            try { req = JsonNode.Parse(Decrypt(body))["Request"]; }
            catch (Exception e) { status = 400; reply = "bad package: " + e.Message; goto send; }
            var head = req["Head"]; var data = req["Data"];
            string code = "0000", msg = "", id = (string)data?["OrderID"];
            if ((int?)head?["NWCode"] != 8035) { code = "1001"; msg = "不支持的接口代码 " + head?["NWCode"]; }
            else if (string.IsNullOrEmpty(id)) { code = "1002"; msg = "缺少工单号 OrderID"; }
            else
            {
                var h = History(id);
                int last = h.Where(n => (string)n["via"] == "O2O").Select(n => (int)n["Status"]).DefaultIfEmpty(-1).Last();
                if (last == 4 || last == 9) { code = "2001"; msg = $"工单 {id} 已{(last == 4 ? "作废" : "评价")}，不再接收进度"; }
                else h.Add(new JsonObject { ["via"] = "O2O", ["Status"] = (int)data["OrderStatus"], ["Kind"] = (int?)data["KindID"], ["Remark"] = (string)data["Remark"],
                    ["UserName"] = (string)data["UserName"], ["Phone"] = (string)data["Phone"], ["Score"] = (long?)data["Score"] });
            }
            var resp = new JsonObject { ["Response"] = new JsonObject {
                ["head"] = new JsonObject { ["NWCode"] = head?["NWCode"]?.ToString(), ["NWGUID"] = (string)head?["NWGUID"], ["NWExID"] = (string)head?["NWExID"], ["NWVersion"] = (string)head?["NWVersion"] },
                ["data"] = new JsonObject { ["NWRespCode"] = code, ["NWErrMsg"] = msg, ["RecordCount"] = "0", ["Record"] = new JsonArray() } } };
            reply = Encrypt(resp.ToJsonString(new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
        }
        else { status = 404; reply = "no such interface: " + path; }
    }
    send:
    var bytes = Encoding.UTF8.GetBytes(reply);
    ctx.Response.StatusCode = status;
    ctx.Response.ContentType = "text/plain; charset=utf-8";
    ctx.Response.OutputStream.Write(bytes);
    ctx.Response.Close();
}
