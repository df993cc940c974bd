// Stand-in for the account API (/api/user.ashx) that the client calls; the real service cannot be
// had here. A small HTTP server on the framework's HttpListener, bound to 127.0.0.1, that answers
// each do= the client sends from the users, servers and products of data.json beside it. Accounts
// that it adds or changes live in memory until it stops. Payment is not rebuilt: nobody is ever
// marked paid, so a pay check answers the unchanged expiry.
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace AccountApi
{
    public class AccountApiServer
    {
        private const string DATE_FORMAT = "yyyy-MM-dd HH:mm:ss";
        // Minutes of use that a new trial or registered account gets; under 1000, so the client times
        // the session
        private const int TRIAL_MINUTES = 60;

        private readonly HttpListener listener = new HttpListener();
        private readonly JsonObject data;
        private readonly object gate = new object();

        public AccountApiServer(int port, string dataFile)
        {
            data = JsonNode.Parse(File.ReadAllText(dataFile)).AsObject();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Start()
        {
            listener.Start();
            Task.Run(Listen);
        }

        public void Stop()
        {
            listener.Close();
        }

        private async Task Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                Respond(context);
            }
        }

        private void Respond(HttpListenerContext context)
        {
            JsonNode answer;
            lock (gate)
            {
                answer = context.Request.Url.AbsolutePath == "/api/user.ashx" ? Answer(context.Request.QueryString) : null;
            }
            context.Response.StatusCode = answer == null ? 400 : 200;
            context.Response.ContentType = "application/json; charset=utf-8";
            byte[] body = Encoding.UTF8.GetBytes(answer?.ToJsonString() ?? "{\"error\":\"bad request\"}");
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        // The reply to one request, or null where the request names nothing that is known
        public JsonNode Answer(NameValueCollection query)
        {
            switch (query["do"])
            {
                case "url": return new JsonObject { ["url"] = "ok" };
                case "email": return Login(query["email"], query["psw"]);
                case "imei": return Trial(query["imei"]);
                case "reg": return Register(query["username"], query["psw"], query["email"]);
                case "server": return ServerConfig(query["id"]);
                case "get_connect": return Connect(query["userid"], query["serverid"]);
                case "check_connect": return CheckConnect(query["id"]);
                case "qiandao": return CheckIn(query["userid"]);
                case "recharge_record": return Records(query["userid"]);
                default: return null;
            }
        }

        private JsonArray Users => data["users"].AsArray();

        private JsonArray Servers => data["servers"].AsArray();

        private JsonObject FindUser(string key, string value)
        {
            return Users.FirstOrDefault(u => value != null && (string)u[key] == value)?.AsObject();
        }

        private JsonObject FindServer(string id)
        {
            return Servers.FirstOrDefault(s => s["id"].ToString() == id)?.AsObject();
        }

        private static DateTime Expiry(JsonObject user)
        {
            return DateTime.ParseExact((string)user["expiration"], DATE_FORMAT, CultureInfo.InvariantCulture);
        }

        private JsonObject Login(string name, string password)
        {
            JsonObject user = FindUser("email", name) ?? FindUser("username", name);
            if (user == null)
                return new JsonObject { ["sys"] = new JsonArray(new JsonObject { ["username"] = "user_erro" }) };
            if ((string)user["password"] != password)
                return new JsonObject { ["sys"] = new JsonArray(new JsonObject { ["username"] = "erro" }) };
            return LoginReply(user);
        }

        private JsonObject Trial(string imei)
        {
            if (string.IsNullOrEmpty(imei)) return null;
            JsonObject user = FindUser("imei", imei);
            if (user == null)
            {
                user = NewUser(imei, "temp", "", DateTime.Now.AddMinutes(TRIAL_MINUTES));
                user["imei"] = imei;
            }
            return LoginReply(user);
        }

        private JsonArray Register(string username, string password, string email)
        {
            string status;
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                status = "erro";
            else if (FindUser("username", username) != null || FindUser("email", username) != null
                || (!string.IsNullOrEmpty(email) && FindUser("email", email) != null))
                status = "bad";
            else
                status = (string)NewUser(username, password, email ?? "", DateTime.Now.AddMinutes(TRIAL_MINUTES))["username"];
            return new JsonArray(new JsonObject { ["username"] = status });
        }

        private JsonObject NewUser(string username, string password, string email, DateTime expiration)
        {
            int userid = Users.Select(u => int.Parse((string)u["userid"])).DefaultIfEmpty(1000).Max() + 1;
            var user = new JsonObject
            {
                ["userid"] = userid.ToString(),
                ["username"] = username,
                ["email"] = email,
                ["password"] = password,
                ["expiration"] = expiration.ToString(DATE_FORMAT),
                ["port"] = (10000 + userid).ToString(),
                ["uuid"] = Guid.NewGuid().ToString(),
                ["records"] = new JsonArray()
            };
            Users.Add(user);
            return user;
        }

        // The reply of a login: the account, then the servers and the products on offer
        private JsonObject LoginReply(JsonObject user)
        {
            JsonObject links = data["links"].AsObject();
            double minutesLeft = (Expiry(user) - DateTime.Now).TotalMinutes;
            var sys = new JsonObject
            {
                ["username"] = (string)user["username"],
                ["password"] = (string)user["password"],
                ["expiration"] = (string)user["expiration"],
                ["port"] = (string)user["port"],
                ["userid"] = (string)user["userid"],
                ["open_show"] = "yes",
                ["v2ray_show"] = "yes",
                ["notice"] = (string)data["notice"],
                ["update"] = "no",
                ["update_text"] = "",
                ["linktime"] = (int)Math.Min(Math.Max(minutesLeft, 0), 99999)
            };
            foreach (var link in links)
                sys[link.Key] = link.Value.DeepClone();

            var serverList = new JsonArray();
            foreach (JsonNode server in Servers)
            {
                serverList.Add(new JsonObject
                {
                    ["id"] = server["id"].DeepClone(),
                    ["area"] = server["area"].DeepClone(),
                    ["server_name"] = server["server_name"].DeepClone(),
                    ["server_burden"] = server["server_burden"].DeepClone(),
                    ["ip"] = server["ip"].DeepClone(),
                    ["ovpn"] = server["ovpn"].DeepClone(),
                    ["config"] = server["config"].DeepClone(),
                    ["config_test"] = server["config_test"].DeepClone(),
                    ["server_test"] = server["server_test"].DeepClone()
                });
            }
            return new JsonObject
            {
                ["sys"] = new JsonArray(sys),
                ["server"] = new JsonObject { ["serverList"] = serverList },
                ["product"] = new JsonObject { ["productList"] = data["products"].DeepClone() }
            };
        }

        private JsonObject ServerConfig(string id)
        {
            JsonObject server = FindServer(id);
            if (server == null) return null;
            var item = new JsonObject { ["ovpn"] = server["ovpn"].DeepClone() };
            return new JsonObject { ["server"] = new JsonObject { ["serverList"] = new JsonArray(item) } };
        }

        // The account of the chosen server; the V2Ray config carries the user's id, in base64
        private JsonArray Connect(string userid, string serverid)
        {
            JsonObject user = FindUser("userid", userid);
            JsonObject server = FindServer(serverid);
            if (user == null || server == null) return null;

            JsonNode config = server["v2ray"].DeepClone();
            foreach (JsonNode outbound in config["outbounds"].AsArray())
                foreach (JsonNode vnext in outbound["settings"]?["vnext"]?.AsArray() ?? new JsonArray())
                    foreach (JsonNode vnextUser in vnext["users"].AsArray())
                        vnextUser["id"] = (string)user["uuid"];

            return new JsonArray(new JsonObject
            {
                ["uuid"] = (string)user["uuid"],
                ["username_open"] = server["username_open"].DeepClone(),
                ["password_open"] = server["password_open"].DeepClone(),
                ["v2ray_config"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(config.ToJsonString())),
                ["traffic_limit"] = "no",
                ["traffic_limit_text"] = ""
            });
        }

        // An account whose time has run out is told to stop its connection
        private JsonArray CheckConnect(string userid)
        {
            JsonObject user = FindUser("userid", userid);
            if (user == null) return null;
            bool expired = DateTime.Now >= Expiry(user);
            return new JsonArray(new JsonObject
            {
                ["stop_connect"] = expired ? "yes" : "no",
                ["notice"] = expired ? "Your account has expired." : ""
            });
        }

        // A check-in adds one day, counted from now when the account has already run out
        private JsonArray CheckIn(string userid)
        {
            JsonObject user = FindUser("userid", userid);
            if (user == null) return null;
            DateTime from = Expiry(user) > DateTime.Now ? Expiry(user) : DateTime.Now;
            user["expiration"] = from.AddDays(1).ToString(DATE_FORMAT);
            return new JsonArray(new JsonObject
            {
                ["text"] = "Checked in: one day was added.",
                ["expiration"] = (string)user["expiration"]
            });
        }

        private JsonArray Records(string userid)
        {
            JsonObject user = FindUser("userid", userid);
            return user == null ? null : user["records"].DeepClone().AsArray();
        }
    }
}
