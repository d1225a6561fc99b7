// Stands in for the Java event-bus service (J73) that BelleRia.GenNum.EventPublicService posts BPM task events to
// (appSettings JavaServiceBase in the site's Server.config).
//   POST /<ServiceName> : [{"Request":{"Head":{"NWCode":..},"Data":{"taskid","stepid","curruserid","eventname","uid"}}}]
//                         answers [{"Response":{"Data":{"NWRespCode":"0000"|error code,"NWErrMsg":..}}}]
//   GET /events/<taskid> : the events received for a task (JSON).
// Usage: JavaEventService <port>   (prints "ready" once listening)
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

var events = new Dictionary<string, JsonArray>();   // taskid -> events received
var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/");
listener.Start();
if (int.TryParse(Environment.GetEnvironmentVariable("STANDIN_PARENT_PID"), out int parent))   // started by a test run: stop with it
    new Thread(() => { try { System.Diagnostics.Process.GetProcessById(parent).WaitForExit(); } finally { Environment.Exit(0); } }) { IsBackground = true }.Start();
Console.WriteLine($"Java event service stand-in ready on 127.0.0.1:{args[0]}");

while (true)
{
    var ctx = listener.GetContext();
    string path = ctx.Request.Url.AbsolutePath.Trim('/'), body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd(), reply;
    lock (events)
    {
        if (ctx.Request.HttpMethod == "GET" && path.StartsWith("events/"))
            reply = (events.TryGetValue(path.Substring(7), out var list) ? list : new JsonArray()).ToJsonString();
        else
        {
            string code = "0000", msg;
            JsonNode req = null;
            try { req = (JsonNode.Parse(body) as JsonArray)?[0]?["Request"]; } catch (System.Text.Json.JsonException) { }
            var data = req?["Data"];
            string nwcode = (string)req?["Head"]?["NWCode"], task = (string)data?["taskid"], name = (string)data?["eventname"];
            if (req == null) { code = "1000"; msg = "请求包不是 [{\"Request\":...}]"; }
            else if (string.IsNullOrEmpty(path)) { code = "1000"; msg = "缺少服务名"; }
            else if (string.IsNullOrEmpty(nwcode)) { code = "1001"; msg = "缺少 NWCode"; }
            else if (!int.TryParse(task, out int t) || t <= 0 || string.IsNullOrEmpty(name)) { code = "1002"; msg = "taskid 或 eventname 无效"; }
            else
            {
                if (!events.TryGetValue(task, out var list2)) events[task] = list2 = new JsonArray();
                list2.Add(new JsonObject { ["service"] = path, ["NWCode"] = nwcode, ["eventname"] = name, ["stepid"] = (string)data["stepid"],
                    ["curruserid"] = (string)data["curruserid"], ["uid"] = (string)data["uid"] });
                msg = $"{path}: 任务 {task} 的事件 {name} 已受理 (第 {list2.Count} 个)";
            }
            reply = new JsonArray(new JsonObject { ["Response"] = new JsonObject { ["Data"] = new JsonObject { ["NWRespCode"] = code, ["NWErrMsg"] = msg } } }).ToJsonString();
        }
    }
    var bytes = Encoding.UTF8.GetBytes(reply);
    ctx.Response.ContentType = "application/json; charset=utf-8";
    ctx.Response.OutputStream.Write(bytes);
    ctx.Response.Close();
}
