/*
 * Wraps the account server's HTTP API. CallWebAPI sends a GET and returns either the body or an
 * error code with the "exception:" prefix. Most action methods build a query on
 * Global.APP_API_URL, parse the JSON reply into Global fields and then call the window that asked.
 * When one of them fails, it starts one GetAPIFrom* probe per entry of Global.apiURLList; the
 * first probe to answer while Global.isNotCallAPI is true adopts its URL and reruns the action.
 * GetMainURLs picks the startup URL the same way, gated by isFirstCalled.
 */
using Newtonsoft.Json.Linq;
using Renmenia.Models;
using System;
using System.Net;
using System.Globalization;
using System.Text;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using System.Net.Http;
using System.Threading.Tasks;
using System.Threading;
using System.Windows.Media.Media3D;
using System.Net.NetworkInformation;
using System.Collections.Generic;

namespace Renmenia.Globals
{
    /// <summary>
    /// All members are static and, apart from isFirstCalled and semaphore, all state is read from
    /// and written to Global. Calls started from different windows therefore share the chosen API
    /// base URL, the failure counter and the probe gate. The action methods are async void, so
    /// callers cannot await them; results show up only through Global fields and window calls.
    /// </summary>
    public class Communication
    {
        /// <summary>
        /// Lets only the first successful GetMainURLs probe choose the API base URL and open the
        /// login screen. It starts true and is set false once. Being private and never set back in
        /// this class, it stays false for the rest of the process, so later successful probes
        /// change nothing.
        /// </summary>
        private static bool isFirstCalled = true;
        /// <summary>
        /// Shared by ServerTest and PingTest, so the slot count applies to both kinds of check
        /// together across the whole process. Each check waits here before doing any network work
        /// and releases in its finally block, so a check that times out or throws does not keep its
        /// slot.
        /// </summary>
        private static readonly SemaphoreSlim semaphore = new SemaphoreSlim(50); // Limit to 50 concurrent tasks

        /**<summary>
         * Declare the constant for the exception prefix on response string
         */
        public const string _Exception_Prefix = "exception:";
        /// <summary>
        /// The probe endpoint. GetMainURLs and every GetAPIFrom* method append it to a candidate
        /// base URL and count any reply without the exception prefix as proof that the host
        /// answers; the reply body itself is never parsed.
        /// </summary>
        public const string _Get_Url = "/api/user.ashx?do=url&ser=820&phone=windows";

        /**<summary>
         * Declare the constant for the getting qiandao api url
         */
        public const string _Get_QianDao_Url = "/api/user.ashx?do=qiandao&userid=";

        /**<summary>
         * Declare the constant for the getting recharge record api url
         */
        public const string _Get_Record_Url = "/api/user.ashx?do=recharge_record&userid=";

        /**<summary>
         * Declare the constant for the verification code api url
         */
        public const string _Get_Verification_Code = "/api/user.ashx?do=vercode&email=";

        /**<summary>
         * Declare the constant for the registration api url
         */
        public const string _Get_Registration = "/api/user.ashx?do=emailreg&email=";

        /// <summary>
        /// Ends with the email parameter name, so callers append the escaped email followed by psw,
        /// ip and imei. GetLogin, CheckPayStatus and GetServerList all build their request from it,
        /// which makes the server-list refresh and the payment check full login requests.
        /// </summary>
        public const string _Get_Login = "/api/user.ashx?app=pc_renmenia&do=email&ver=15.10.10&ser=820&source=pc_renmenia&phone=windows&email=";
        public const string _Get_Server = "/api/user.ashx?app=pc_renmenia&do=email&ver=15.10.10&ser=820&source=pc_renmenia&phone=windows&email=";

        /**<summary>
         * Declare the constant for the temporary login api url
         */
        public const string _Get_tempLogin = "/api/user.ashx?do=imei&ver=15.10.10&ser=820&phone=windows&imei=";
        /**<summary>
         * Declare the constant for the register api url
         */
        public const string _Get_Register = "/api/user.ashx?app=pc_renmenia&do=reg&username=";

        /**<summary>
         * Declare the constant for the get configuration api url
         */
        public const string _Get_Config = "/api/user.ashx?do=server&id=";

        /**<summary>
         * Declare the constant for the get server account api url
         */
        public const string _Get_Account = "/api/user.ashx?do=get_connect&phone=windows&userid=";

        /**<summary>
         * Declare the constant for the check api url
         */
        public const string _Check_Connect = "/api/user.ashx?do=check_connect&id=";
        /**<summary>
         * Call the web API and get the response string
         *
         * <paramref name="apiUriString">
         * Renmenia api url
         * 
         * <paramref name="parameter">
         * Query Paramters
         */
        public static async Task<String> CallWebAPI(string apiUriString, string parameter = "")
        {
            // Assigned on every handled path: the body on success, or a prefixed code in either
            // catch. Exceptions other than the two caught below are not handled here; they leave
            // through the returned task and reach the caller's own catch block.
            string response;

            try
            {
                // Calling the Renmenia API
                Uri apiUri = new Uri(apiUriString + parameter);

                // WebRequest.Create picks the request type from the URI scheme. For http and https
                // this is an HttpWebRequest, and since no method is set it sends a GET with all
                // data in the query string.
                WebRequest request = WebRequest.Create(apiUri);

                // GetResponseAsync throws WebException for DNS, connection and timeout failures
                // and also for non-success HTTP statuses such as 404 or 500, so error pages are
                // never read as replies.
                WebResponse webResponse = await request.GetResponseAsync();

                // Disposing the reader also closes the response stream. ReadToEnd decodes as UTF-8
                // unless the stream starts with a byte order mark.
                using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream()))
                {
                    response = streamReader.ReadToEnd();
                }
            }
            catch (UriFormatException)
            {
                // Raised by new Uri when the combined text is not an absolute URI. For example, an
                // empty Global.APP_API_URL leaves only the "/api/user.ashx?..." path, which gives
                // "exception:CONNECTION_STATUS_ADDRESS_ERROR".
                response = _Exception_Prefix + "CONNECTION_STATUS_ADDRESS_ERROR";
            }
            catch (WebException)
            {
                // Covers both unreachable hosts and HTTP error statuses, which callers cannot tell
                // apart. The result is "exception:CONNECTION_STATUS_SERVER_ERROR", and callers
                // detect it with Contains(_Exception_Prefix).
                response = _Exception_Prefix + "CONNECTION_STATUS_SERVER_ERROR";
                // Logs only the text before the first '?'. For example,
                // "host/api/user.ashx?do=email&email=..." prints "host/api/user.ashx", so the
                // query with the email and password does not reach the console.
                Console.WriteLine(apiUriString.Split('?')[0]);
            }

            // Keeps the promise that callers get a non-null string they can call Contains on.
            if (response == null)
                response = _Exception_Prefix + "CONNECTION_STATUS_ERROR";

            // Callers test with Contains rather than StartsWith, so a genuine reply that happens
            // to include "exception:" anywhere is handled the same as a failed request.
            return response;
        }
        /**<summary>
         * Get Main URLs
         *
         * <paramref name="url">
         * Renmenia MainURL
         */
        public static async void GetMainURLs(String url)
        {
            // Checks one candidate base URL. Several calls can be in flight at once, and because
            // the method is async void their order of completion is not controlled. Only the first
            // reply without the prefix is acted on, and every failure counts toward the error
            // screen.
            try
            {
                // Get Response from Renmenia server
                string responseString;

                // Task.Run unwraps the async lambda into a Task<string>, so the await yields
                // CallWebAPI's string. Disposing the task after it has completed is allowed. The
                // same pattern appears in every action method below.
                using (Task<string> task = Task.Run(() => CallWebAPI(url + _Get_Url)))
                {
                    responseString = await task;
                }

                // Success means only that the reply lacks the exception prefix; the body is not
                // looked at.
                if (!responseString.Contains(_Exception_Prefix))
                {
                    // Only the first successful probe gets through this gate. It stores its URL as
                    // Global.APP_API_URL, resets the shared failure count to 0 and moves the
                    // splash screen on to login. Later successes fall through without doing
                    // anything.
                    if (isFirstCalled)
                    {
                        isFirstCalled = false;
                        Global.APP_API_URL = url;
                        Global.apiFailedCount = 0;
                        Global.SplashWindow.GoToLogin();
                    }
                }
                else
                {
                    // Failure counting example: with three candidates, the third failure makes
                    // apiFailedCount equal apiURLList.Count and opens the error window. The test
                    // is ==, so a fourth failure would not open it again. Only a success resets
                    // the count.
                    Global.apiFailedCount++;
                    if (Global.apiFailedCount == Global.apiURLList.Count) {
                        Global.SplashWindow.goErrorWindow();
                    }
                    // Logs the fixed text "Server broken" in the place labelled as a response
                    // time.
                    Console.WriteLine("{0} Response Time : {1}", url, "Server broken");
                }
            }
            catch (Exception ex) {
                // Counted the same way as a prefixed reply. This also covers an exception thrown
                // by GoToLogin after the gate was cleared, which therefore counts as a failed
                // candidate.
                Console.WriteLine(ex.Message);
                Global.apiFailedCount++;
                if (Global.apiFailedCount == Global.apiURLList.Count)
                {
                    Global.SplashWindow.goErrorWindow();
                }
                Console.WriteLine("{0} Response Time : {1}", url, "Server broken");
            }
        }
        /**<summary>
         * Get Login with cached data
         */
        public static void LoginWithFile() {

            // Synchronous replay of the reply that GetLogin cached. The file holds the full login
            // JSON, so this method repeats GetLogin's parsing and then calls the login window, or
            // the register window when the cache is empty.
            String responseString = "";

            // Only IOException is caught, which includes a missing file or a missing Temp folder.
            // A JSON parse error, a missing key (null indexer result followed by ToObject) or a
            // bad date throws out of this method to its caller.
            try
            {
                // Read cached date and store it to responseString
                using (var reader = new StreamReader("Temp\\user.txt"))
                {
                    // The relative path resolves against the process's current directory, the same
                    // base that GetLogin uses when it writes Temp/user.txt.
                    responseString = reader.ReadToEnd();
                }

                // An empty file means nothing was cached; the else branch then sets
                // LOGIN_NETWORK_ERROR and notifies whichever window is active.
                if (!responseString.Equals(""))
                {
                    // Convert to JSON format
                    var data = JObject.Parse(responseString);

                    // Get sys data array
                    var sysArray = JArray.Parse(data["sys"].ToString());

                    // Loop through each data
                    foreach (var datum in sysArray)
                    {
                        // Each element of the "sys" array runs the whole block, including the
                        // TryLogin call at the end. A reply with two entries would fill Global
                        // twice and call TryLogin twice.
                        var parsedData = JObject.Parse(datum.ToString());

                        // Check if the username from response is user_erro or erro
                        var username = parsedData["username"].ToObject<String>();
                        // The server reports bad credentials through the username field itself:
                        // "user_erro" maps to an unknown account and "erro" to a wrong password.
                        // In those two cases no other Global field is touched before TryLogin
                        // runs.
                        if (username == "user_erro")
                        {
                            Global.LoginStatus = Global.LOGIN_ACCOUNT_INCORRECT;
                        }
                        else if (username == "erro")
                        {
                            Global.LoginStatus = Global.LOGIN_PASSWORD_INCORRECT;
                        }
                        else
                        {
                            // If expired date is less than today, set login status to expired
                            if (parsedData["expiration"].ToObject<String>().Equals(""))
                            {
                                // An empty expiration string is treated as already expired and
                                // clears ExpiredDate. A non-empty one is parsed as a DateTime and
                                // compared with the local time now.
                                Global.LoginStatus = Global.LOGIN_EXPIRED;
                                Global.ExpiredDate = "";
                            }
                            else
                            {
                                // ToObject<DateTime> converts the JSON value. A value it cannot
                                // convert throws, and because only IOException is caught that
                                // exception leaves LoginWithFile.
                                DateTime expired_date = parsedData["expiration"].ToObject<DateTime>();
                                // Example: with an expiration of 10:00, a check at exactly 10:00
                                // gives LOGIN_EXPIRED because the test is >=, while 09:59 gives
                                // LOGIN_SUCCESS. The link-time check further down replaces this
                                // status in every non-error case.
                                if (DateTime.Now >= expired_date)
                                    Global.LoginStatus = Global.LOGIN_EXPIRED;
                                else
                                    Global.LoginStatus = Global.LOGIN_SUCCESS;
                                // Stored with the current culture's default DateTime format, not
                                // the server's original text.
                                Global.ExpiredDate = expired_date.ToString();
                            }

                            // Unlike GetLogin, which keeps the email and password that were typed,
                            // the cached path takes LoggedInUser and Password from the reply, so
                            // the cached JSON must contain a password field.
                            Global.LoggedInUser = parsedData["username"].ToObject<String>();
                            Global.Password = parsedData["password"].ToObject<String>();
                            Global.LoggedShowInUser = parsedData["username"].ToObject<String>();
                            Global.LoggedUserPort = parsedData["port"].ToObject<String>();
                            Global.LoggedUserId = parsedData["userid"].ToObject<String>();
                            Global.RECHARGE_URL = parsedData["recharge_url"].ToObject<String>();
                            Global.QIANDAO_URL = parsedData["qiandao_url"].ToObject<String>();
                            Global.RATING_URL = parsedData["rating_url"].ToObject<String>();
                            Global.UPDATE_URL = parsedData["update_url_user"].ToObject<String>();
                            Global.Notice = parsedData["notice"].ToObject<string>();
                            Global.Update = parsedData["update"].ToObject<string>();
                            Global.Update_text = parsedData["update_text"].ToObject<string>();
                            Global.Update_url = parsedData["update_url"].ToObject<string>();
                            Global.AGENT_URL = parsedData["agent"].ToObject<string>();
                            // linktime must convert to an int, or ToObject throws. Its value
                            // decides the final LoginStatus below.
                            Global.LINK_TIME = parsedData["linktime"].ToObject<int>();

                            // Get VPN Protocol and User Level
                            var openvpn = parsedData["open_show"].ToObject<string>();
                            // The two flags map exactly: both "yes" gives V2Ray with level 1, only
                            // v2ray_show "yes" gives V2Ray with level 2, and only open_show "yes"
                            // gives OpenVPN with level 3. The comparison is case-sensitive, so
                            // "Yes" counts as not yes.
                            var v2ray = parsedData["v2ray_show"].ToObject<string>();

                            if (v2ray == "yes")
                            {
                                if (openvpn == "yes")
                                {
                                    Global.VPN_PROTOCOL = "V2Ray";
                                    Global.UserLevel = 1;
                                }
                                else
                                {
                                    Global.VPN_PROTOCOL = "V2Ray";
                                    Global.UserLevel = 2;
                                }
                            }
                            else
                            {
                                // With neither flag equal to "yes", VPN_PROTOCOL and UserLevel
                                // keep whatever values they held before this call.
                                if (openvpn == "yes")
                                {
                                    Global.VPN_PROTOCOL = "OpenVPN";
                                    Global.UserLevel = 3;
                                }
                            }
                            // Set Link Time
                            if (Global.LINK_TIME < 1000)
                            {
                                // Overrides the status taken from the expiration date. A link time
                                // below 1000 always ends as LOGIN_EXPIRED, with EXPIRE_TIME that
                                // many minutes ahead; for example, 30 at 09:00 gives 09:30. A link
                                // time of 1000 or more ends as LOGIN_SUCCESS even when the
                                // expiration date has passed.
                                Global.LoginStatus = Global.LOGIN_EXPIRED;
                                DateTime curTime = DateTime.Now;
                                Global.EXPIRE_TIME = curTime.AddMinutes(Global.LINK_TIME);
                                Console.WriteLine("{0} {1}", curTime, Global.EXPIRE_TIME);
                            }
                            else Global.LoginStatus = Global.LOGIN_SUCCESS;

                            // Loop through share url in case there is more than 1
                            string shareUrls = parsedData["share_url"].ToObject<String>();
                            // Splits on single spaces and keeps the first part that contains
                            // "http". For input "abc X Y", where X and Y both contain "http",
                            // SHARE_URL becomes X. If no part matches, SHARE_URL keeps its
                            // previous value.
                            string[] shareUrlArr = shareUrls.Split(' ');

                            foreach (var shareUrl in shareUrlArr)
                            {
                                // If any url contains domain
                                if (shareUrl.Contains("http"))
                                {
                                    Global.SHARE_URL = shareUrl;
                                    break;
                                }
                            }
                            // Parse server object to JSON format then array
                            var serverObj = JObject.FromObject(data["server"]);
                            // The server list sits under the top-level "server" object, next to
                            // the "sys" array, which is why it is read from data and not from
                            // parsedData.
                            var jServerArray = JArray.Parse(serverObj["serverList"].ToString());

                            // Create location object from response
                            List<LocationData> locations = new List<LocationData>();

                            // Loop through all items
                            foreach (var serverData in jServerArray)
                            {
                                var serverItem = JObject.Parse(serverData.ToString());

                                int id = serverItem["id"].ToObject<int>();
                                string area = serverItem["area"].ToObject<String>();
                                string name = serverItem["server_name"].ToObject<String>();
                                string ip = serverItem["ip"].ToObject<String>();
                                string server_burden = serverItem["server_burden"].ToObject<String>();
                                string ovpn = serverItem["ovpn"].ToObject<String>();
                                // config is parsed again from its text form, so it must be a JSON
                                // object or a string holding JSON, and it must have net and tls
                                // keys.
                                var serverConfig = JObject.Parse(serverItem["config"].ToString());
                                string net = serverConfig["net"].ToObject<String>();
                                string tls = serverConfig["tls"].ToObject<String>();
                                int ping = 0;
                                string statusVisibility = "Hidden";

                                // One LocationData per server entry, with the ip stored as
                                // ConfContent. The image paths are built from area and
                                // server_burden; for example, "us" and "50" give
                                // "/Image/flag/us_flag.png" and "/Image/burden_50%.png". Ping
                                // starts at 0 with the status hidden until a reachability check
                                // fills them.
                                LocationData model = new LocationData
                                {
                                    Location_Id = id,
                                    Location = name,
                                    ConfContent = ip,
                                    FlagURL = "/Image/flag/" + area + "_flag.png",
                                    BurdenURL = "/Image/burden_" + server_burden + "%.png",
                                    Area = area,
                                    Net = net,
                                    Tls = tls,
                                    Ping = ping,
                                    StatusVisibility = statusVisibility
                                };

                                locations.Add(model);
                            }

                            // Get product object from response
                            var productObj = JObject.FromObject(data["product"]);
                            // Plans are appended to Global.ProductList without clearing it first,
                            // so running a login twice in one session lists each plan twice.
                            var ProductList = JArray.Parse(productObj["productList"].ToString());

                            // Loop through all items
                            foreach (var products in ProductList)
                            {
                                // parsedData is reused for each plan, so after this loop it no
                                // longer refers to the user entry.
                                parsedData = JObject.Parse(products.ToString());

                                string title = parsedData["title"].ToObject<String>();
                                string priceMonthUS = parsedData["price_month"].ToObject<String>();
                                string priceMonthCN = parsedData["price_month_alipay"].ToObject<String>();
                                string devices = parsedData["devices"].ToObject<String>();
                                string totalUS = parsedData["total"].ToObject<String>();
                                string totalCN = parsedData["total_alipay"].ToObject<String>();
                                string urlCard = parsedData["check_url_stripe_card"].ToObject<String>();
                                string urlPaypal = parsedData["check_url_paypal"].ToObject<String>();
                                string urlAlipay = parsedData["check_url_alipay"].ToObject<String>();
                                string urlBitpay = parsedData["check_url_bitpay"].ToObject<String>();
                                string urlKakaopay = parsedData["check_url_kakaopay"].ToObject<String>();
                                string urlDanapay = parsedData["check_url_dana"].ToObject<String>();
                                string priceDetail = parsedData["price_detail"].ToObject<String>();

                                // Each plan keeps the month and total prices from both the base
                                // and the suffixed price fields, one checkout URL per payment
                                // field and the detail text. All values stay strings with no
                                // parsing or validation.
                                ProductData model = new ProductData
                                {
                                    Title = title,
                                    MonthPriceUS = priceMonthUS,
                                    MonthPriceCN = priceMonthCN,
                                    Devices = devices,
                                    TotalPriceUS = totalUS,
                                    TotalPriceCN = totalCN,
                                    URLCard = urlCard,
                                    URLPaypal = urlPaypal,
                                    URLAlipay = urlAlipay,
                                    URLBitpay = urlBitpay,
                                    URLKakaopay = urlKakaopay,
                                    URLDanapay = urlDanapay,
                                    PriceDetail = priceDetail
                                };

                                Global.ProductList.Add(model);
                            }

                            // Save the location object to local variable
                            Global.LocationDB = new LocationDB(locations);
                        }
                        // Called once per sys entry whatever the outcome, so the login window has
                        // to read LoginStatus to decide what to show.
                        Global.LoginWindow.TryLogin();
                    }
                }
                else
                {
                    // Global.LoginWindowStatus decides which window is told: the login window gets
                    // TryLogin, the register window gets CheckLogin.
                    Global.LoginStatus = Global.LOGIN_NETWORK_ERROR;
                    if (Global.LoginWindowStatus)
                        Global.LoginWindow.TryLogin();
                    else
                        Global.RegisterWindow.CheckLogin();
                }
            }
            catch (IOException e)
            {
                // A read failure is only logged: LoginStatus stays unchanged and neither window is
                // called.
                Console.WriteLine("The file could not be read:");
                Console.WriteLine(e.Message);
            }
        }

        /**<summary>
        * Get Login
        */
        public static async void GetLogin(string email, string password, string deviceIp, string deviceSeries)
        {
            // Online login. It builds the request from Global.APP_API_URL, overwrites the cache
            // that LoginWithFile reads, fills Global from the reply and notifies the active
            // window. A prefixed reply or any exception instead starts a probe round over
            // Global.apiURLList.
            try
            {
                // Build Login API
                var loginAPI = Global.APP_API_URL + _Get_Login + Uri.EscapeDataString(email) + "&psw=" + Uri.EscapeDataString(password) + "&ip=" + deviceIp + "&imei=" + deviceSeries;

                // A password of exactly "temp" switches to the device login URL. The email
                // argument is then sent unescaped as the imei value, and neither the password nor
                // deviceSeries is sent.
                if (password == "temp") {
                    loginAPI = Global.APP_API_URL + _Get_tempLogin + email + "&ip=" + deviceIp;
                }

                // Reduces the installed UI culture to its language part. "en-US" has length 5 and
                // becomes "en", "zh-Hans-CN" becomes "zh", a two-letter name such as "fr" is kept,
                // and the empty invariant name stays empty.
                string currentCulture = CultureInfo.InstalledUICulture.Name;
                if (currentCulture.Length > 2)
                {
                    currentCulture = currentCulture.Split('-')[0];
                }
                // lang, the local timestamp and the local time-zone display name are appended
                // without escaping, after the login-specific parameters.
                loginAPI = loginAPI + "&lang=" + currentCulture + "&lei=v2ray&timestamp=" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "&timezone=" + TimeZoneInfo.Local.DisplayName;
                
                // Get Response from Renmenia login api
                string responseString;
                using (Task<string> task = Task.Run(() => CallWebAPI(loginAPI)))
                {
                    responseString = await task;
                }

                // Any prefixed reply, whether an address or a server error, goes to the else
                // branch and starts a probe round.
                if (!responseString.Contains(_Exception_Prefix))
                {
                    // Convert to JSON format
                    var sysObj = JObject.Parse(responseString);

                    // Get sys data array
                    var response = JArray.Parse(sysObj["sys"].ToString());

                    // Loop through each data
                    foreach (var datum in response)
                    {
                        var parsedData = JObject.Parse(datum.ToString());

                        // Check if the username from response is user_erro or erro
                        var username = parsedData["username"].ToObject<String>();
                        if (username == "user_erro")
                        {
                            Global.LoginStatus = Global.LOGIN_ACCOUNT_INCORRECT;
                        }
                        else if (username == "erro")
                        {
                            Global.LoginStatus = Global.LOGIN_PASSWORD_INCORRECT;
                        }
                        else
                        {
                            // Try to create or write cache file to store user and server informations
                            if (!System.IO.File.Exists(Path.Combine("Temp", "user.txt")))
                            {
                                System.IO.File.Create(Path.Combine("Temp", "user.txt")).Dispose();
                            }
                            System.IO.File.WriteAllText(Path.Combine("Temp", "user.txt"), responseString);

                            // If expired date is less than today, set login status to expired
                            if (parsedData["expiration"].ToObject<String>().Equals(""))
                            {
                                Global.LoginStatus = Global.LOGIN_EXPIRED;
                                Global.ExpiredDate = "";
                            }
                            else
                            {
                                DateTime expired_date = parsedData["expiration"].ToObject<DateTime>();
                                if (DateTime.Now >= expired_date)
                                    Global.LoginStatus = Global.LOGIN_EXPIRED;
                                else
                                    Global.LoginStatus = Global.LOGIN_SUCCESS;
                                Global.ExpiredDate = expired_date.ToString();
                            }

                            // LoggedInUser and Password keep what was typed, including "temp" for
                            // device logins. CheckPayStatus reads them back to rebuild the same
                            // kind of request.
                            Global.LoggedInUser = email;
                            Global.Password = password;
                            Global.LoggedShowInUser = parsedData["username"].ToObject<String>();
                            Global.LoggedUserPort = parsedData["port"].ToObject<String>();
                            Global.LoggedUserId = parsedData["userid"].ToObject<String>();

                            // Get VPN Protocol and User Level
                            var openvpn = parsedData["open_show"].ToObject<string>();
                            var v2ray = parsedData["v2ray_show"].ToObject<string>();

                            if (v2ray == "yes")
                            {
                                if (openvpn == "yes")
                                {
                                    Global.VPN_PROTOCOL = "V2Ray";
                                    Global.UserLevel = 1;
                                }
                                else
                                {
                                    Global.VPN_PROTOCOL = "V2Ray";
                                    Global.UserLevel = 2;
                                }
                            }
                            else
                            {
                                if (openvpn == "yes")
                                {
                                    Global.VPN_PROTOCOL = "OpenVPN";
                                    Global.UserLevel = 3;
                                }
                            }

                            Global.RECHARGE_URL = parsedData["recharge_url"].ToObject<String>();
                            Global.QIANDAO_URL = parsedData["qiandao_url"].ToObject<String>();
                            Global.RATING_URL = parsedData["rating_url"].ToObject<String>();
                            Global.UPDATE_URL = parsedData["update_url_user"].ToObject<String>();
                            Global.Notice = parsedData["notice"].ToObject<string>();
                            Global.Update = parsedData["update"].ToObject<string>();
                            Global.Update_text = parsedData["update_text"].ToObject<string>();
                            Global.Update_url = parsedData["update_url"].ToObject<string>();
                            Global.AGENT_URL = parsedData["agent"].ToObject<string>();
                            Global.LINK_TIME = parsedData["linktime"].ToObject<int>();
                            // Only this online path reads img_url and img_link; LoginWithFile and
                            // CheckPayStatus leave IMAGE_URL and IMAGE_LINK unchanged.
                            Global.IMAGE_URL = parsedData["img_url"].ToObject<string>();
                            Global.IMAGE_LINK = parsedData["img_link"].ToObject<string>();
                            // Set Link Time
                            if (Global.LINK_TIME < 1000)
                            {
                                Global.LoginStatus = Global.LOGIN_EXPIRED;
                                DateTime curTime = DateTime.Now;
                                Global.EXPIRE_TIME = curTime.AddMinutes(Global.LINK_TIME);
                                Console.WriteLine("{0} {1}", curTime, Global.EXPIRE_TIME);
                            }
                            else Global.LoginStatus = Global.LOGIN_SUCCESS;

                            // Loop through share url in case there is more than 1
                            string shareUrls = parsedData["share_url"].ToObject<String>();
                            string[] shareUrlArr = shareUrls.Split(' ');

                            foreach (var shareUrl in shareUrlArr)
                            {
                                // If any url contains domain
                                if (shareUrl.Contains("http"))
                                {
                                    Global.SHARE_URL = shareUrl;
                                    break;
                                }
                            }

                            // Parse server object to JSON format then array
                            var serverObj = JObject.FromObject(sysObj["server"]);
                            // Same server-list parsing as in LoginWithFile, reading "server" from
                            // sysObj, which is the whole reply.
                            var jServerArray = JArray.Parse(serverObj["serverList"].ToString());

                            // Create location object from response
                            List<LocationData> locations = new List<LocationData>();

                            // Loop through all items
                            foreach (var serverData in jServerArray)
                            {
                                var serverItem = JObject.Parse(serverData.ToString());

                                int id = serverItem["id"].ToObject<int>();
                                string area = serverItem["area"].ToObject<String>();
                                string server_name = serverItem["server_name"].ToObject<String>();
                                string server_burden = serverItem["server_burden"].ToObject<String>();
                                string ip = serverItem["ip"].ToObject<String>();
                                string ovpn = serverItem["ovpn"].ToObject<String>();
                                var serverConfig = JObject.Parse(serverItem["config"].ToString());
                                string net = serverConfig["net"].ToObject<String>();
                                string tls = serverConfig["tls"].ToObject<String>();
                                int ping = 0;
                                string statusVisibility = "Hidden";

                                LocationData model = new LocationData
                                {
                                    Location_Id = id,
                                    Location = server_name,
                                    ConfContent = ip,
                                    FlagURL = "/Image/flag/" + area + "_flag.png",
                                    BurdenURL = "/Image/burden_" + server_burden + "%.png",
                                    Area = area,
                                    Net = net,
                                    Tls = tls,
                                    Ping = ping,
                                    StatusVisibility = statusVisibility
                                };

                                locations.Add(model);
                            }

                            // Read the offered plans from the product list
                            var productObj = JObject.FromObject(sysObj["product"]);
                            var ProductList = JArray.Parse(productObj["productList"].ToString());

                            foreach (var products in ProductList)
                            {
                                parsedData = JObject.Parse(products.ToString());

                                string title = parsedData["title"].ToObject<String>();
                                string priceMonthUS = parsedData["price_month"].ToObject<String>();
                                string priceMonthCN = parsedData["price_month_alipay"].ToObject<String>();
                                string devices = parsedData["devices"].ToObject<String>();
                                string totalUS = parsedData["total"].ToObject<String>();
                                string totalCN = parsedData["total_alipay"].ToObject<String>();
                                string urlCard = parsedData["check_url_stripe_card"].ToObject<String>();
                                string urlPaypal = parsedData["check_url_paypal"].ToObject<String>();
                                string urlAlipay = parsedData["check_url_alipay"].ToObject<String>();
                                string urlBitpay = parsedData["check_url_bitpay"].ToObject<String>();
                                string urlKakaopay = parsedData["check_url_kakaopay"].ToObject<String>();
                                string urlDanapay = parsedData["check_url_dana"].ToObject<String>();
                                string priceDetail = parsedData["price_detail"].ToObject<String>();

                                ProductData product = new ProductData
                                {
                                    Title = title,
                                    MonthPriceUS = priceMonthUS,
                                    MonthPriceCN = priceMonthCN,
                                    Devices = devices,
                                    TotalPriceUS = totalUS,
                                    TotalPriceCN = totalCN,
                                    URLCard = urlCard,
                                    URLPaypal = urlPaypal,
                                    URLAlipay = urlAlipay,
                                    URLBitpay = urlBitpay,
                                    URLKakaopay = urlKakaopay,
                                    URLDanapay = urlDanapay,
                                    PriceDetail = priceDetail
                                };

                                // Appended without clearing, as in LoginWithFile.
                                Global.ProductList.Add(product);
                            }

                            // Replaces the whole location list with the servers from this reply.
                            Global.LocationDB = new LocationDB(locations);
                        }
                        // Runs once per sys entry, including the error-username cases, so the
                        // active window always receives the status set above.
                        if (Global.LoginWindowStatus)
                            Global.LoginWindow.TryLogin();
                        else
                            Global.RegisterWindow.CheckLogin();
                    }
                }
                else
                {
                    // Starts one probe per candidate URL and does not wait for any of them. A
                    // probe that answers while Global.isNotCallAPI is true adopts its URL and
                    // calls GetLogin again with the same arguments, and each failing probe adds to
                    // Global.apiFailedCount.
                    for (int i = 0; i < Global.apiURLList.Count; i++)
                    {
                        GetAPIFromLogin(Global.apiURLList[i], email, password, deviceIp, deviceSeries);
                    }
                }
            }
            catch (Newtonsoft.Json.JsonReaderException ex) {
                // A reply that is not valid JSON is handled like a failed request and starts the
                // same probe round.
                Console.WriteLine(ex.Message);
                for (int i = 0; i < Global.apiURLList.Count; i++)
                {
                    GetAPIFromLogin(Global.apiURLList[i], email, password, deviceIp, deviceSeries);
                }
            }
            catch (Exception ex)
            {
                // Any other exception starts the same probe round. This includes a missing JSON
                // key, a failed cache write, or a throw from a window call.
                Console.WriteLine(ex.Message);
                for (int i = 0; i < Global.apiURLList.Count; i++)
                {
                    GetAPIFromLogin(Global.apiURLList[i], email, password, deviceIp, deviceSeries);
                }
            }
        }
        /// <summary>
        /// Probe step of the login fallback. It tests one candidate with the _Get_Url endpoint. If
        /// that candidate is the first to answer, it becomes Global.APP_API_URL and GetLogin runs
        /// again with the original arguments.
        /// </summary>
        public static async void GetAPIFromLogin(String url, string email, string password, string deviceIp, string deviceSeries)
        {
            try
            {
                string responseString;
                using (Task<string> task = Task.Run(() => CallWebAPI(url + _Get_Url)))
                {
                    responseString = await task;
                }
                if (!responseString.Contains(_Exception_Prefix))
                {
                    // Clearing the flag before calling GetLogin lets one winning probe rerun the
                    // login; probes that answer afterwards see false and do nothing.
                    if (Global.isNotCallAPI)
                    {
                        Console.WriteLine("Get Login: Selected server: {0}", url);
                        Global.isNotCallAPI = false;
                        Global.APP_API_URL = url;
                        // Resets the shared failure counter, so a later probe round starts
                        // counting from zero.
                        Global.apiFailedCount = 0;
                        GetLogin(email, password, deviceIp, deviceSeries);
                    }
                }
                else
                {
                    Global.apiFailedCount++;
                    // When the count reaches the number of candidates, the error window of the
                    // active screen opens. The counter is shared by every flow here and resets
                    // only when a probe succeeds, so failures left over from an earlier round
                    // count toward this one.
                    if (Global.apiFailedCount == Global.apiURLList.Count)
                    {
                        if (Global.LoginWindowStatus)
                            Global.LoginWindow.goErrorWindow();
                        else
                            Global.RegisterWindow.goErrorWindow();
                    }
                    Console.WriteLine("Login {0} Response Time : {1}", url, "Server broken");
                }
            }
            catch (Exception ex) {
                // An exception thrown during the probe, including one from GetLogin's synchronous
                // start, is counted as one more failed candidate.
                Console.WriteLine(ex.Message);
                Global.apiFailedCount++;
                if (Global.apiFailedCount == Global.apiURLList.Count)
                {
                    if (Global.LoginWindowStatus)
                        Global.LoginWindow.goErrorWindow();
                    else
                        Global.RegisterWindow.goErrorWindow();
                }
                Console.WriteLine("Login {0} Response Time : {1}", url, "Server broken");
            }
        }

        /**<summary>
         * Get the OpenVPN Configuration File
         */
        public static async void GetConfigFile(string serverID)
        {
            // Fetches the server entry for one id. For each returned entry it saves the ovpn text
            // to Temp/<id>.ovpn and then asks the connect window to start the connection.
            try
            {
                // Build the config API
                var configAPI = Global.APP_API_URL + _Get_Config + serverID;

                // Get the response
                string responseString;
                using (Task<string> task = Task.Run(() => CallWebAPI(configAPI)))
                {
                    responseString = await task;
                }

                if (!responseString.Contains(_Exception_Prefix))
                {
                    var sysObj = JObject.Parse(responseString);

                    // Parse server object to JSON format then array
                    var serverObj = JObject.FromObject(sysObj["server"]);
                    var jServerArray = JArray.Parse(serverObj["serverList"].ToString());

                    // Loop through all items
                    List<LocationData> locations = new List<LocationData>();
                    foreach (var serverData in jServerArray)
                    {
                        var parsedData = JObject.Parse(serverData.ToString());

                        string ovpn = parsedData["ovpn"].ToObject<String>();
                        // Save the OpenVPN Configuration to File
                        if (!System.IO.File.Exists(Path.Combine("Temp", serverID + ".ovpn")))
                        {
                            System.IO.File.Create(Path.Combine("Temp", serverID + ".ovpn")).Dispose();
                            System.IO.File.WriteAllText(Path.Combine("Temp", serverID + ".ovpn"), ovpn);
                        }
                        // Runs once per entry in serverList; with two entries it would run twice,
                        // both times for the same file path.
                        Global.ConnectWindow.ConnectOpenVPN();
                    }

                }
                else
                {
                    // Unlike the other actions, a failed request here does not probe other URLs.
                    // It logs the reply, shows a message box and returns the connect window to its
                    // disconnected display.
                    Console.WriteLine(responseString);
                    MessageBox.Show("Can't get OpenVPN config file. Please try again");
                    Global.ConnectWindow.ShowDisconnectStatus();
                }
            }
            catch (Newtonsoft.Json.JsonReaderException ex)
            {
                Console.WriteLine(ex.Message);
                MessageBox.Show("Can't get OpenVPN config file. Please try again");
                Global.ConnectWindow.ShowDisconnectStatus();
                // A reply that is not valid JSON gets the same message and disconnected display as
                // a failed request.
                return;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                MessageBox.Show("Can't get OpenVPN config file. Please try again");
                Global.ConnectWindow.ShowDisconnectStatus();
                return;
            }
        }

        /**<summary>
         * Get Server Account
         * 
         * <paramref name="userid">
         * User ID
         */
        public static async void GetAccount(string userid, string protocol, string imei)
        {
            // Requests connection credentials for the selected server. Global.ServerLocation must
            // be set before calling; otherwise building the URL throws, and the general catch
            // treats that like a network failure and starts a probe round.
            try
            {
                // Build the server account API
                var accountAPI = Global.APP_API_URL + _Get_Account + userid + "&lei=" + protocol + "&imei=" + imei + "&serverid=" + Global.ServerLocation.Location_Id;

                // Get the response
                string responseString;
                using (Task<string> task = Task.Run(() => CallWebAPI(accountAPI)))
                {
                    responseString = await task;
                }

                if (!responseString.Contains(_Exception_Prefix))
                {
                    // This reply is a bare JSON array, not a "sys" wrapper like the login reply.
                    var serverResponses = JArray.Parse(responseString);
                    foreach (var datum in serverResponses)
                    {
                        var parsedData = JObject.Parse(datum.ToString());

                        // Credentials for both protocols are stored before the traffic check, so
                        // they are set even when connecting is refused below.
                        Global.LoggedUUID = parsedData["uuid"].ToObject<string>();
                        Global.VpnUsername = parsedData["username_open"].ToObject<string>();
                        Global.VpnPassword = parsedData["password_open"].ToObject<string>();
                        Global.V2rayConfig = parsedData["v2ray_config"].ToObject<string>();
                        string isTrafficLimit = parsedData["traffic_limit"].ToObject<string>();
                        // traffic_limit must be exactly "yes" to block the connection. The
                        // server's text is shown with the "notice" resource as the caption, and
                        // nothing else happens for that entry.
                        if (isTrafficLimit.Equals("yes"))
                        {
                            MessageBox.Show(parsedData["traffic_limit_text"].ToObject<string>(), (string)Application.Current.Resources["notice"], MessageBoxButton.OK);
                        }
                        else
                        {
                            // Case-sensitive: only the protocol value "V2Ray" takes this path. Any
                            // other value fetches the config file instead, and GetConfigFile then
                            // calls ConnectOpenVPN itself.
                            if (protocol.Equals("V2Ray"))
                            {
                                Global.ConnectWindow.v2rayuse.CheckState = System.Windows.Forms.CheckState.Unchecked;
                                Global.ConnectWindow.ShowConnectedStatus();
                                Global.ConnectWindow.V2rayuse_do();
                            }
                            else
                            {
                                // Uses the same server id that was sent in the account request.
                                GetConfigFile(Global.ServerLocation.Location_Id.ToString());
                            }
                        }
                    }
                }
                else
                {
                    // Same probe fan-out as GetLogin; a probe that wins reruns GetAccount with the
                    // same arguments.
                    for (int i = 0; i < Global.apiURLList.Count; i++)
                    {
                        GetAPIFromGetAccount(Global.apiURLList[i], userid, protocol, imei);
                    }
                }

            }
            catch (Newtonsoft.Json.JsonReaderException ex)
            {
                // A reply that is not a JSON array is handled like a failed request.
                Console.WriteLine(ex.Message);
                for (int i = 0; i < Global.apiURLList.Count; i++)
                {
                    GetAPIFromGetAccount(Global.apiURLList[i], userid, protocol, imei);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                for (int i = 0; i < Global.apiURLList.Count; i++)
                {
                    GetAPIFromGetAccount(Global.apiURLList[i], userid, protocol, imei);
                }
            }
        }
        /// <summary>
        /// Same probe pattern as GetAPIFromLogin, rerunning GetAccount. Once every candidate has
        /// failed, the connect window shows its error.
        /// </summary>
        public static async void GetAPIFromGetAccount(String url, string userid, string protocol, string imei)
        {
            try
            {
                string responseString;
                using (Task<string> task = Task.Run(() => CallWebAPI(url + _Get_Url)))
                {
                    responseString = await task;
                }
                if (!responseString.Contains(_Exception_Prefix))
                {
                    if (Global.isNotCallAPI)
                    {
                        Console.WriteLine("Get Account: Selected server: {0}", url);
                        Global.isNotCallAPI = false;
                        Global.APP_API_URL = url;
                        Global.apiFailedCount = 0;
                        GetAccount(userid, protocol, imei);
                    }
                }
                else
                {
                    Global.apiFailedCount++;
                    if (Global.apiFailedCount == Global.apiURLList.Count) {
                        Global.ConnectWindow.goErrorWindow();
                    }
                    Console.WriteLine("Get Account {0} : {1}", url, "Server broken");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Global.apiFailedCount++;
                if (Global.apiFailedCount == Global.apiURLList.Count)
                {
                    Global.ConnectWindow.goErrorWindow();
                }
                Console.WriteLine("Get Account {0} : {1}", url, "Server broken");
            }
        }

        /**<summary>
         * Check the User Status
         * 
         * <paramref name="userid">
         * User ID
         */
        public static async void CheckUserStatus(string userid)
        {
            // Asks whether the user's connection must stop. Each returned entry's stop_connect and
            // notice are passed to ConnectWindow.ForceDisconnect; this method does not interpret
            // the values itself.
            try
            {
                // Build the connection check API
                var checkAPI = Global.APP_API_URL + _Check_Connect + userid;
                Console.WriteLine("API URL: " + checkAPI);
                // Get the response
                string responseString;
                using (Task<string> task = Task.Run(() => CallWebAPI(checkAPI)))
                {
                    responseString = await task;
                }

                if (!responseString.Contains(_Exception_Prefix))
                {
                    // Expects a bare JSON array. An empty array calls ForceDisconnect zero times.
                    var serverResponses = JArray.Parse(responseString);
                    foreach (var datum in serverResponses)
                    {
                        var parsedData = JObject.Parse(datum.ToString());
                        string stop_connect = parsedData["stop_connect"].ToObject<string>();
                        string notice = parsedData["notice"].ToObject<string>();
                        Console.WriteLine("Use all data amount: " + stop_connect);
                        Global.ConnectWindow.ForceDisconnect(stop_connect, notice);
                    }
                }
                else
                {
                    // The prefixed reply is logged before probing, unlike GetLogin.
                    Console.WriteLine(responseString);
                    for (int i = 0; i < Global.apiURLList.Count; i++)
                    {
                        GetAPIFromCheckStatus(Global.apiURLList[i], userid);
                    }
                }

            }
            catch (Newtonsoft.Json.JsonReaderException ex)
            {
                Console.WriteLine(ex.Message);
                for (int i = 0; i < Global.apiURLList.Count; i++)
                {
                    GetAPIFromCheckStatus(Global.apiURLList[i], userid);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                for (int i = 0; i < Global.apiURLList.Count; i++)
                {
                    GetAPIFromCheckStatus(Global.apiURLList[i], userid);
                }
            }
        }
        /// <summary>
        /// Probe step for the status check. It reruns CheckUserStatus on the first answering
        /// candidate and opens the connect window's error once all candidates have failed.
        /// </summary>
        public static async void GetAPIFromCheckStatus(String url, string userid)
        {
            try
            {
                string responseString;
                using (Task<string> task = Task.Run(() => CallWebAPI(url + _Get_Url)))
                {
                    responseString = await task;
                }
                if (!responseString.Contains(_Exception_Prefix))
                {
                    if (Global.isNotCallAPI)
                    {
                        Console.WriteLine("Check Status: Selected server: {0}", url);
                        Global.isNotCallAPI = false;
                        Global.APP_API_URL = url;
                        Global.apiFailedCount = 0;
                        CheckUserStatus(userid);
                    }
                }
                else
                {
                    Global.apiFailedCount++;
                    if (Global.apiFailedCount == Global.apiURLList.Count) {
                        Global.ConnectWindow.goErrorWindow();
                    }
                    Console.WriteLine("Check Status {0} : {1}", url, "Server broken");
                }
            }
            catch (Exception ex)
            {
                Global.apiFailedCount++;
                if (Global.apiFailedCount == Global.apiURLList.Count)
                {
                    Global.ConnectWindow.goErrorWindow();
                }
                Console.WriteLine(ex.Message);
                Console.WriteLine("Check Status {0} : {1}", url, "Server broken");
            }
        }

        /**<summary>
         * Try to register
         * 
         * <paramref name="username">
         * Given username
         * 
         * <paramref name="password">
         * Given password
         * 
         * <paramref name="email">
         * Given email
         * 
         * <paramref name="invitecode">
         * Given invite code
         */
        public static async void TryRegister(string username, string password, string email, string mobile, string code, string deviceSeries)
        {
            // Sends the registration form. The result is reported through Global.LoginStatus and
            // RegisterWindow.ShowStatus, once per element of the reply array.
            try
            {
                // Build Register API
                var registerAPI = Global.APP_API_URL + _Get_Register + Uri.EscapeDataString(username) + "&psw=" + Uri.EscapeDataString(password) + "&email=" + Uri.EscapeDataString(email) + "&mobile=" + Uri.EscapeDataString(mobile) + "&code=" + Uri.EscapeDataString(code) + "&imei=" + deviceSeries;

                // Get Response fron server
                string responseString;
                using (Task<string> task = Task.Run(() => CallWebAPI(registerAPI)))
                {
                    responseString = await task;
                }

                // A prefixed reply is logged and then starts a probe round over all candidate
                // URLs.
                if (!responseString.Contains(_Exception_Prefix))
                {
                    // Convert response string to JSON Array
                    var response = JArray.Parse(responseString);

                    // Parse user status
                    foreach (var datum in response)
                    {
                        // Reads username straight from the array element. The registration reply
                        // uses "bad" for a rejected account and "erro" for a password problem; any
                        // other value, including a JSON null, counts as LOGIN_SUCCESS.
                        var status = datum["username"].ToObject<String>();
                        if (status == "bad")
                        {
                            Global.LoginStatus = Global.LOGIN_ACCOUNT_INCORRECT;
                        }
                        else if (status == "erro")
                        {
                            Global.LoginStatus = Global.LOGIN_PASSWORD_INCORRECT;
                        } else
                        {
                            Global.LoginStatus = Global.LOGIN_SUCCESS;
                        }

                        // Passes the typed username and password, not values from the reply, so
                        // the register window can continue with the credentials it already holds.
                        Global.RegisterWindow.ShowStatus(username, password);
                    }
                }
                else
                {
                    Console.WriteLine(responseString);
                    for (int i = 0; i < Global.apiURLList.Count; i++)
                    {
                        GetAPIFromRegister(Global.apiURLList[i], username, password, email, mobile, code, deviceSeries);
                    }
                }
            }
            catch (Newtonsoft.Json.JsonReaderException ex)
            {
                Console.WriteLine(ex.Message);
                for (int i = 0; i < Global.apiURLList.Count; i++)
                {
                    GetAPIFromRegister(Global.apiURLList[i], username, password, email, mobile, code, deviceSeries);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                for (int i = 0; i < Global.apiURLList.Count; i++)
                {
                    GetAPIFromRegister(Global.apiURLList[i], username, password, email, mobile, code, deviceSeries);
                }
            }
        }
        /// <summary>
        /// Probe step for registration. It reruns TryRegister with all original fields on the first
        /// answering candidate and opens the register window's error once all candidates have
        /// failed.
        /// </summary>
        public static async void GetAPIFromRegister(String url, string username, string password, string email, string mobile, string code, string deviceSeries)
        {
            try
            {
                string responseString;
                using (Task<string> task = Task.Run(() => CallWebAPI(url + _Get_Url)))
                {
                    responseString = await task;
                }
                if (!responseString.Contains(_Exception_Prefix))
                {
                    if (Global.isNotCallAPI)
                    {
                        Console.WriteLine("Register: Selected server: {0}", url);
                        Global.isNotCallAPI = false;
                        Global.APP_API_URL = url;
                        Global.apiFailedCount = 0;
                        TryRegister(username, password, email, mobile, code, deviceSeries);
                    }
                }
                else
                {
                    Global.apiFailedCount++;
                    if (Global.apiFailedCount == Global.apiURLList.Count) {
                        Global.RegisterWindow.goErrorWindow();
                    }
                    Console.WriteLine("Register {0} : {1}", url, "Server broken");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Global.apiFailedCount++;
                if (Global.apiFailedCount == Global.apiURLList.Count)
                {
                    Global.RegisterWindow.goErrorWindow();
                }
                Console.WriteLine("Register {0} : {1}", url, "Server broken");
            }
        }

        /**<summary>
         * Check if the given user paid recharge
         */
        public static async void CheckPayStatus(string deviceSeries)
        {
            // Repeats the login request with the stored LoggedInUser and Password. It refreshes
            // Global and the connect window's server list from the reply, then moves the
            // subscription window to its record view.
            try
            {
                // Build the login API
                var loginAPI = Global.APP_API_URL + _Get_Login + Uri.EscapeDataString(Global.LoggedInUser) + "&psw=" + Uri.EscapeDataString(Global.Password) + "&ip=" + Global.LocalIPAddress + "&imei=" + deviceSeries;

                // Same "temp" switch as GetLogin, so a device login is repeated as a device login.
                if (Global.Password == "temp")
                {
                    loginAPI = Global.APP_API_URL + _Get_tempLogin + Global.LoggedInUser + "&ip=" + Global.LocalIPAddress;
                }

                // Unlike GetLogin and GetServerList, no lang or timezone parameter is sent.
                loginAPI = loginAPI + "&lei=v2ray&timestamp=" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                string responseString;
                using (Task<string> task = Task.Run(() => CallWebAPI(loginAPI)))
                {
                    responseString = await task;
                }

                if (!responseString.Contains(_Exception_Prefix))
                {
                    var sysObj = JObject.Parse(responseString);

                    // Convert response string to JSON Array
                    var response = JArray.Parse(sysObj["sys"].ToString());

                    // Parse user status
                    foreach (var datum in response)
                    {
                        var parsedData = JObject.Parse(datum.ToString());

                        var username = parsedData["username"].ToObject<String>();
                        if (username == "user_erro")
                        {
                            Global.LoginStatus = Global.LOGIN_ACCOUNT_INCORRECT;
                        }
                        else if (username == "erro")
                        {
                            Global.LoginStatus = Global.LOGIN_PASSWORD_INCORRECT;
                        }
                        else
                        {
                            // There is no empty-expiration branch and no link-time override here,
                            // so LoginStatus comes straight from comparing the parsed expiration
                            // with the local time now.
                            DateTime expired_date = parsedData["expiration"].ToObject<DateTime>();
                            if (DateTime.Now >= expired_date)
                                Global.LoginStatus = Global.LOGIN_EXPIRED;
                            else
                                Global.LoginStatus = Global.LOGIN_SUCCESS;
                            // LoggedInUser and Password are replaced with the reply's username and
                            // password, so the next CheckPayStatus call sends those values.
                            Global.LoggedInUser = parsedData["username"].ToObject<String>();
                            Global.Password = parsedData["password"].ToObject<String>();
                            Global.ExpiredDate = expired_date.ToString();
                            Global.LoggedShowInUser = parsedData["username"].ToObject<String>();

                            Global.LoggedUserPort = parsedData["port"].ToObject<String>();
                            Global.LoggedUserId = parsedData["userid"].ToObject<String>();
                            Global.RECHARGE_URL = parsedData["recharge_url"].ToObject<String>();
                            Global.QIANDAO_URL = parsedData["qiandao_url"].ToObject<String>();
                            Global.RATING_URL = parsedData["rating_url"].ToObject<String>();
                            Global.UPDATE_URL = parsedData["update_url_user"].ToObject<String>();
                            Global.Notice = parsedData["notice"].ToObject<string>();
                            Global.Update = parsedData["update"].ToObject<string>();
                            Global.Update_text = parsedData["update_text"].ToObject<string>();
                            Global.Update_url = parsedData["update_url"].ToObject<string>();

                            // Loop through share url in case there is more than 1
                            string shareUrls = parsedData["share_url"].ToObject<String>();
                            string[] shareUrlArr = shareUrls.Split(' ');

                            foreach (var shareUrl in shareUrlArr)
                            {
                                // If any url contains domain
                                if (shareUrl.Contains("http"))
                                {
                                    Global.SHARE_URL = shareUrl;
                                    break;
                                }
                            }

                            // Parse server object to JSON format then array
                            var serverObj = JObject.FromObject(sysObj["server"]);
                            var jServerArray = JArray.Parse(serverObj["serverList"].ToString());

                            // Create location object from response
                            List<LocationData> locations = new List<LocationData>();

                            // Loop through all items
                            foreach (var serverData in jServerArray)
                            {
                                var serverItem = JObject.Parse(serverData.ToString());

                                int id = serverItem["id"].ToObject<int>();
                                string area = serverItem["area"].ToObject<String>();
                                string name = serverItem["server_name"].ToObject<String>();
                                string ip = serverItem["ip"].ToObject<String>();
                                // Builds a reduced LocationData with only id, name, ip, flag path
                                // and area. Burden, net, tls and the status fields stay at their
                                // defaults until another refresh fills them.
                                LocationData model = new LocationData
                                {
                                    Location_Id = id,
                                    Location = name,
                                    ConfContent = ip,
                                    FlagURL = "/Image/flag/" + area + "_flag.png",
                                    Area = area
                                };

                                locations.Add(model);
                            }

                            // Save the location object to local variable
                            Global.LocationDB = new LocationDB(locations);
                            // Called after LocationDB has been replaced, so the list view reads
                            // the new servers.
                            Global.ConnectWindow.RefreshListView();
                        }
                        // Runs once per sys entry, even for error usernames, so the record view
                        // opens whatever the status.
                        Global.SubscrWindow.GoToRecord();
                    }
                }
                else
                {
                    Console.WriteLine(responseString);
                    // Probing reruns CheckPayStatus, which reads Global.LoggedInUser and
                    // Global.Password again rather than values captured at the first call.
                    for (int i = 0; i < Global.apiURLList.Count; i++)
                    {
                        GetAPIFromCheckPay(Global.apiURLList[i], deviceSeries);
                    }
                }
            }
            catch (Newtonsoft.Json.JsonReaderException ex)
            {
                Console.WriteLine(ex.Message);
                for (int i = 0; i < Global.apiURLList.Count; i++)
                {
                    GetAPIFromCheckPay(Global.apiURLList[i], deviceSeries);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                for (int i = 0; i < Global.apiURLList.Count; i++)
                {
                    GetAPIFromCheckPay(Global.apiURLList[i], deviceSeries);
                }
            }
        }
        /// <summary>
        /// Probe step for the payment check. It reruns CheckPayStatus on the first answering
        /// candidate and opens the subscription window's error once all candidates have failed.
        /// </summary>
        public static async void GetAPIFromCheckPay(String url, string deviceSeries)
        {
            try
            {
                string responseString;
                using (Task<string> task = Task.Run(() => CallWebAPI(url + _Get_Url)))
                {
                    responseString = await task;
                }
                if (!responseString.Contains(_Exception_Prefix))
                {
                    if (Global.isNotCallAPI)
                    {
                        Console.WriteLine("Check Pay: Selected server: {0}", url);
                        Global.isNotCallAPI = false;
                        Global.APP_API_URL = url;
                        Global.apiFailedCount = 0;
                        CheckPayStatus(deviceSeries);
                    }
                }
                else
                {
                    Global.apiFailedCount++;
                    if (Global.apiFailedCount == Global.apiURLList.Count) {
                        Global.SubscrWindow.goErrorWindow();
                    }
                    Console.WriteLine("Check Pay {0} : {1}", url, "Server broken");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Global.apiFailedCount++;
                if (Global.apiFailedCount == Global.apiURLList.Count)
                {
                    Global.SubscrWindow.goErrorWindow();
                }
                Console.WriteLine("Check Pay {0} : {1}", url, "Server broken");
            }
        }

        /**<summary>
         * Get qiandao
         * 
         * <paramref name="userid">
         * Given ID of a user
         */
        public static async void GetQianDao(string userid)
        {
            // Calls the qiandao endpoint for the given user id, then shows the returned text and
            // expiration in the profile window.
            try
            {
                string qianDaoAPI = Global.APP_API_URL + _Get_QianDao_Url + userid;

                // Get Response of checkin
                string responseString;
                using (Task<string> task = Task.Run(() => CallWebAPI(qianDaoAPI)))
                {
                    responseString = await task;
                }

                if (!responseString.Contains(_Exception_Prefix))
                {
                    // Convert response string to JSON Array
                    var response = JArray.Parse(responseString);
                    foreach (var datum in response)
                    {
                        // Get the notice text and expiration date from response
                        var parsedData = JObject.Parse(datum.ToString());
                        // Overwrites NOTICE_TEXT and ExpiredDate once per element; with several
                        // elements the last one's values remain.
                        Global.NOTICE_TEXT = parsedData["text"].ToObject<String>();
                        // ExpiredDate receives the raw expiration string here, while the login
                        // paths store a DateTime formatted with the current culture.
                        Global.ExpiredDate = parsedData["expiration"].ToObject<String>();
                        Global.ProfileWindow.ShowQianDao();
                    }
                }
                else
                {
                    Console.WriteLine(responseString);
                    for (int i = 0; i < Global.apiURLList.Count; i++)
                    {
                        GetAPIFromGetQianDao(Global.apiURLList[i], userid);
                    }
                }
            }
            catch (Newtonsoft.Json.JsonReaderException ex)
            {
                Console.WriteLine(ex.Message);
                for (int i = 0; i < Global.apiURLList.Count; i++)
                {
                    GetAPIFromGetQianDao(Global.apiURLList[i], userid);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                for (int i = 0; i < Global.apiURLList.Count; i++)
                {
                    GetAPIFromGetQianDao(Global.apiURLList[i], userid);
                }
            }
        }
        /// <summary>
        /// Probe step for qiandao. It reruns GetQianDao on the first answering candidate and opens
        /// the profile window's error once all candidates have failed.
        /// </summary>
        public static async void GetAPIFromGetQianDao(String url, string userid)
        {
            try
            {
                string responseString;
                using (Task<string> task = Task.Run(() => CallWebAPI(url + _Get_Url)))
                {
                    responseString = await task;
                }
                if (!responseString.Contains(_Exception_Prefix))
                {
                    if (Global.isNotCallAPI)
                    {
                        Console.WriteLine("Get QianDao: Selected server: {0}", url);
                        Global.isNotCallAPI = false;
                        Global.APP_API_URL = url;
                        Global.apiFailedCount = 0;
                        GetQianDao(userid);
                    }
                }
                else
                {
                    Global.apiFailedCount++;
                    if (Global.apiFailedCount == Global.apiURLList.Count) {
                        Global.ProfileWindow.goErrorWindow();
                    }
                    Console.WriteLine("Get QianDao {0} : {1}", url, "Server broken");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Global.apiFailedCount++;
                if (Global.apiFailedCount == Global.apiURLList.Count)
                {
                    Global.ProfileWindow.goErrorWindow();
                }
                Console.WriteLine("Get QianDao {0} : {1}", url, "Server broken");
            }
        }

        /**<summary>
         * Get subscription records
         * 
         * <paramref name="userid">
         * Given ID of a user
         */
        public static async void GetRecords(string userid)
        {
            try
            {
                // Only the first page is requested; this method never asks for later pages.
                string recordAPI = Global.APP_API_URL + _Get_Record_Url + userid + "&page=1";

                // Get Response of records
                string responseString;
                using (Task<string> task = Task.Run(() => CallWebAPI(recordAPI)))
                {
                    responseString = await task;
                }

                if (!responseString.Contains(_Exception_Prefix))
                {
                    // Convert response string to JSON Array
                    var response = JArray.Parse(responseString);

                    // A new list replaces RecordsData before parsing. An empty array therefore
                    // leaves an empty list, and ShowRecords still runs, once, after the loop.
                    Global.RecordsData = new List<RecordData>();
                    foreach (var datum in response)
                    {
                        // Get the name, trade number and start time from response
                        var parsedData = JObject.Parse(datum.ToString());
                        string recordTitle = parsedData["name"].ToObject<String>();
                        string recordContent = parsedData["trade_no"].ToObject<String>();
                        string recordTime = parsedData["time_start"].ToObject<String>();
                        // Maps name to title, trade_no to content and time_start to time, all kept
                        // as strings.
                        RecordData data = new RecordData()
                        {
                            title = recordTitle,
                            content = recordContent,
                            time = recordTime,
                        };
                        Global.RecordsData.Add(data);
                    }

                    Global.RecordWindow.ShowRecords();
                }
                else
                {
                    Console.WriteLine(responseString);
                    for (int i = 0; i < Global.apiURLList.Count; i++)
                    {
                        GetAPIFromGetRecords(Global.apiURLList[i], userid);
                    }
                }

            }
            catch (Newtonsoft.Json.JsonReaderException ex)
            {
                Console.WriteLine(ex.Message);
                for (int i = 0; i < Global.apiURLList.Count; i++)
                {
                    GetAPIFromGetRecords(Global.apiURLList[i], userid);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                for (int i = 0; i < Global.apiURLList.Count; i++)
                {
                    GetAPIFromGetRecords(Global.apiURLList[i], userid);
                }
            }
        }
        /// <summary>
        /// Probe step for records. It reruns GetRecords on the first answering candidate and opens
        /// the record window's error once all candidates have failed.
        /// </summary>
        public static async void GetAPIFromGetRecords(String url, string userid)
        {
            try
            {
                string responseString;
                using (Task<string> task = Task.Run(() => CallWebAPI(url + _Get_Url)))
                {
                    responseString = await task;
                }
                if (!responseString.Contains(_Exception_Prefix))
                {
                    if (Global.isNotCallAPI)
                    {
                        Console.WriteLine("Get Records: Selected server: {0}", url);
                        Global.isNotCallAPI = false;
                        Global.APP_API_URL = url;
                        Global.apiFailedCount = 0;
                        GetRecords(userid);
                    }
                }
                else
                {
                    Global.apiFailedCount++;
                    if (Global.apiFailedCount == Global.apiURLList.Count) {
                        Global.RecordWindow.goErrorWindow();
                    }
                    Console.WriteLine("Get Records {0} : {1}", url, "Server broken");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Global.apiFailedCount++;
                if (Global.apiFailedCount == Global.apiURLList.Count)
                {
                    Global.RecordWindow.goErrorWindow();
                }
                Console.WriteLine("Get Records {0} : {1}", url, "Server broken");
            }
        }

        /**<summary>
         * Get Server List
         */
        public static async void GetServerList(string email, string password, string deviceIp, string deviceSeries)
        {
            // Refreshes the server list by repeating the login request. Each server's server_test
            // host is then checked with PingTest, and the annotated list is stored in
            // Global.LocationDB. The spinner is shown at the start and hidden again by finally on
            // every path.
            try
            {
                // Sets a WPF property before any await, so the method has to be started on the
                // thread that owns the connect window.
                Global.ConnectWindow.Spinner.Visibility = Visibility.Visible;
                // Build Login API
                var serverAPI = Global.APP_API_URL + _Get_Login + Uri.EscapeDataString(email) + "&psw=" + Uri.EscapeDataString(password) + "&ip=" + deviceIp + "&imei=" + deviceSeries;

                // Same "temp" device-login switch and culture handling as GetLogin, so the request
                // matches a normal login.
                if (password == "temp")
                {
                    serverAPI = Global.APP_API_URL + _Get_tempLogin + email + "&ip=" + deviceIp;
                }

                string currentCulture = CultureInfo.InstalledUICulture.Name;
                if (currentCulture.Length > 2)
                {
                    currentCulture = currentCulture.Split('-')[0];
                }
                serverAPI = serverAPI + "&lang=" + currentCulture + "&lei=v2ray&timestamp=" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "&timezone=" + TimeZoneInfo.Local.DisplayName;

                // Get the response
                string responseString;
                using (Task<string> task = Task.Run(() => CallWebAPI(serverAPI)))
                {
                    responseString = await task;
                }

                // A prefixed reply has no else branch: the spinner is hidden by finally and no
                // probe round starts.
                if (!responseString.Contains(_Exception_Prefix))
                {
                    var sysObj = JObject.Parse(responseString);

                    // Get sys data array
                    var response = JArray.Parse(sysObj["sys"].ToString());

                    // Loop through each data
                    foreach (var datum in response)
                    {
                        var parsedData = JObject.Parse(datum.ToString());

                        // Check if the username from response is user_erro or erro
                        var username = parsedData["username"].ToObject<String>();
                        // Error usernames set LoginStatus but leave LocationDB and IsServerRefresh
                        // unchanged.
                        if (username == "user_erro")
                        {
                            Global.LoginStatus = Global.LOGIN_ACCOUNT_INCORRECT;
                        }
                        else if (username == "erro")
                        {
                            Global.LoginStatus = Global.LOGIN_PASSWORD_INCORRECT;
                        }
                        else
                        {
                            // Parse server object to JSON format then array
                            var serverObj = JObject.FromObject(sysObj["server"]);
                            var jServerArray = JArray.Parse(serverObj["serverList"].ToString());

                            // Create location object from response
                            List<LocationData> locations = new List<LocationData>();

                            // Loop through all items
                            foreach (var serverData in jServerArray)
                            {
                                var serverItem = JObject.Parse(serverData.ToString());

                                int id = serverItem["id"].ToObject<int>();
                                string area = serverItem["area"].ToObject<String>();
                                string server_name = serverItem["server_name"].ToObject<String>();
                                string server_burden = serverItem["server_burden"].ToObject<String>();
                                string ip = serverItem["ip"].ToObject<String>();
                                string ovpn = serverItem["ovpn"].ToObject<String>();
                                var serverConfig = JObject.Parse(serverItem["config"].ToString());
                                string net = serverConfig["net"].ToObject<String>();
                                string tls = serverConfig["tls"].ToObject<String>();
                                string config_test = serverItem["config_test"].ToObject<String>();
                                // server_test is the host name or address that PingTest receives
                                // below; config_test is only stored on the model.
                                string server_test = serverItem["server_test"].ToObject<String>();
                                int ping = 0;
                                string statusVisibility = "Hidden";
                                // These starting display values are overwritten for every server
                                // by the ping loop below.
                                string availableVisibility = "Visible";

                                LocationData model = new LocationData
                                {
                                    Location_Id = id,
                                    Location = server_name,
                                    ConfContent = ip,
                                    FlagURL = "/Image/flag/" + area + "_flag.png",
                                    BurdenURL = "/Image/burden_" + server_burden + "%.png",
                                    Area = area,
                                    Net = net,
                                    Tls = tls,
                                    ConfigTest = config_test,
                                    ServerTest = server_test,
                                    Ping = ping,
                                    StatusVisibility = statusVisibility,
                                    AvailableVisibility = availableVisibility
                                };

                                locations.Add(model);
                            }
                            List<LocationData> locationservers = new List<LocationData>();
                            // Pings are awaited one after another, so this loop holds at most one
                            // semaphore slot at a time. An unreachable host can take up to the
                            // 1000 ms ping timeout, so ten unreachable servers add about ten
                            // seconds before the list updates.
                            for (int i = 0; i < locations.Count; i++) {
                                bool serverAvailable = await PingTest(locations[i].ServerTest);
                                // A reachable server gets Ping 100, "Available", Green and
                                // visible; an unreachable one gets Ping 10000, "-1ms", Red and
                                // hidden. These are fixed values, not measured round-trip times.
                                int ping = serverAvailable ? 100 : 10000;
                                string statusVisibility = "Visible";
                                string PingStatus = serverAvailable ? "Available" : "-1ms";
                                string PingStatusStyle = serverAvailable ? "Green" : "Red";
                                string AvailableVisibility = serverAvailable ? "Visible" : "Hidden";

                                locations[i].Ping = ping;
                                locations[i].StatusVisibility = statusVisibility;
                                locations[i].PingStatus = PingStatus;
                                locations[i].PingStatusStyle = PingStatusStyle;
                                locations[i].AvailableVisibility = AvailableVisibility;
                                // locationservers holds the same objects as locations, in the same
                                // order.
                                locationservers.Add(locations[i]);
                            }

                            // Save the location object to local variable
                            Global.LocationDB = new LocationDB(locationservers);
                            // IsServerRefresh is cleared only on this success path; failures leave
                            // it as it was.
                            Global.IsServerRefresh = false;
                            Global.ConnectWindow.Spinner.Visibility = Visibility.Hidden;
                        }
                    }
                }
            }
            catch (Newtonsoft.Json.JsonReaderException ex)
            {
                Console.WriteLine(ex.Message);
                // The finally block below hides the spinner again, and it also covers the
                // prefixed-reply and error-username paths, which have no catch.
                Global.ConnectWindow.Spinner.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Global.ConnectWindow.Spinner.Visibility = Visibility.Hidden;
            }
            finally
            {
                // Also when the request fails or the reply is a user error
                Global.ConnectWindow.Spinner.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// HTTP reachability check. It returns true for any 2xx status and also for 400 Bad
        /// Request, and false for other statuses, for a 5-second timeout or for any exception. It
        /// waits for a semaphore slot first, so while 50 checks are running a further one waits
        /// before its timer even starts.
        /// </summary>
        public async static Task<bool> ServerTest(string url)
        {
            await semaphore.WaitAsync();

            try
            {

                // The timeout covers the whole GetAsync call, including reading the body, because
                // GetAsync buffers the content by default.
                using (var cts = new CancellationTokenSource())
                {
                    cts.CancelAfter(TimeSpan.FromMilliseconds(5000)); // 5-second timeout

                    // A new handler and client are created per call; disposing the client also
                    // disposes the handler it was given.
                    var handler = new HttpClientHandler();

                    using (var client = new HttpClient(handler))
                    {
                        HttpResponseMessage response = await client.GetAsync(url, cts.Token);

                        // Check if the status is 200 OK or any other successful status
                        if (response.IsSuccessStatusCode)
                        {
                            return true; // URL is accessible
                        }
                        // A 400 reply still shows that a server answered, so it counts as
                        // reachable; 404 or 503, for example, return false.
                        if (response.StatusCode == HttpStatusCode.BadRequest) return true;
                        return false;
                    }
                }
            }
            catch (TaskCanceledException)
            {
                // Timeout occurred
                return false;
            }
            catch (HttpRequestException)
            {
                // Network issue or non-existent URL
                return false;
            }
            catch (Exception)
            {
                // Catch all other potential errors
                return false;
            }
            finally
            {
                // Runs on every exit, including the returns inside try, so each check gives back
                // exactly the one slot it took.
                semaphore.Release();
            }
        }
        /// <summary>
        /// ICMP check of a host name or IP address. It returns true only for IPStatus.Success
        /// within 1000 ms; timeouts, unreachable replies, names that cannot be resolved and any
        /// thrown exception give false. It shares its slot limit with ServerTest.
        /// </summary>
        public static async Task<bool> PingTest(string url)
        {
            await semaphore.WaitAsync();
            try
            {
                // A new Ping is created per call and disposed when the check ends.
                using (Ping pingSender = new Ping())
                {
                    int timeout = 1000; // Timeout in milliseconds

                    // Perform the ping
                    PingReply reply = await pingSender.SendPingAsync(url, timeout);
                    var now = DateTime.Now;
                    // Logged after the reply arrives, so the time shown is when the ping finished,
                    // not when it started.
                    Console.WriteLine("server url: " + url + " time:" + now.ToString());

                    // Any status other than Success, for example TimedOut or
                    // DestinationHostUnreachable, is reported as not reachable.
                    if (reply.Status == IPStatus.Success)
                    {
                        return true; // URL is reachable
                    }
                    else
                    {
                        return false; // URL is not reachable
                    }
                }
            }
            catch (PingException)
            {
                // Network does not exist or URL is not reachable
                return false;
            }
            catch (Exception)
            {
                // Catch all other potential errors
                return false;
            }
            finally
            {
                // Released on every exit, including the returns inside try.
                semaphore.Release();
            }
        }
        /// <summary>
        /// Marks each server in place from requestGet's result, then replaces Global.LocationDB and
        /// hides the spinner. There is no await, so the blocking requests run one after another on
        /// the calling thread before the returned task completes.
        /// </summary>
        private static async Task curlServersAsync(List<LocationData> list)
        {
            List<LocationData> locations = new List<LocationData>();
            for (int i = 0; i < list.Count; i++) {
                // Reset to 0 before the request; both branches below overwrite it.
                list[i].Ping = 0;
                bool result = requestGet(list[i].ServerTest);
                Console.WriteLine("result>>>>> " + result);
                if (result)
                {
                    // Same display values as GetServerList's ping loop: 100 with "Available",
                    // Green and visible for reachable servers; 10000 with "-1ms", Red and hidden
                    // otherwise.
                    list[i].Ping = 100;
                    list[i].StatusVisibility = "Visible";
                    list[i].PingStatus = "Available";
                    list[i].PingStatusStyle = "Green";
                    list[i].AvailableVisibility = "Visible";
                }
                else
                {
                    list[i].Ping = 10000;
                    list[i].StatusVisibility = "Visible";
                    list[i].PingStatus = "-1ms";
                    list[i].PingStatusStyle = "Red";
                    list[i].AvailableVisibility = "Hidden";
                }
                // The new list holds the same objects as list, now updated, and it replaces
                // LocationDB.
                locations.Add(list[i]);
            }
            Global.LocationDB = new LocationDB(locations);
            Global.IsServerRefresh = false;
            // Touches ConnectWindow directly, so this has to run on the thread that owns that
            // window.
            Global.ConnectWindow.Spinner.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Blocking GET that returns true once a success response has been read to the end.
        /// GetResponse throws for non-success statuses, so 400 gives false here, unlike ServerTest.
        /// No timeout is set, so HttpWebRequest's default of 100 seconds applies.
        /// </summary>
        public static bool requestGet(string url)
        {
            try
            {
                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(url);
                httpRequest.Method = "GET";
                httpRequest.ContentType = "text/html;charset=UTF-8";
                using (HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse())
                {
                    Stream stream = httpResponse.GetResponseStream();
                    StreamReader streamReader = new StreamReader(stream, Encoding.GetEncoding("utf-8"));
                    // The body is read fully but its content is not examined; only reaching this
                    // point without an exception matters.
                    string text = streamReader.ReadToEnd();
                    streamReader.Close();
                    stream.Close();
                    httpResponse.Close();
                    return true;
                }
            }
            catch (Exception)
            {
                // Any failure, including bad URL text, DNS errors and HTTP error statuses, is
                // reported only as false.
                return false;
            }
        }
        /// <summary>
        /// Decodes Base64 text with the given encoding. Convert.FromBase64String runs outside the
        /// try, so malformed Base64 throws FormatException to the caller, while an exception from
        /// GetString returns the input unchanged. Example: "aGk=" gives bytes 0x68 0x69, which
        /// UTF-8 turns into "hi".
        /// </summary>
        public static string DecodeBase64_code(Encoding encode, string result)
        {
            string decode = "";
            byte[] bytes = Convert.FromBase64String(result);
            try
            {
                decode = encode.GetString(bytes);
            }
            catch
            {
                decode = result;
            }
            return decode;
        }
        /// <summary>
        /// UTF-8 shortcut with the same rules as DecodeBase64_code, including the FormatException
        /// for invalid Base64.
        /// </summary>
        public static string DecodeBase64(string result)
        {
            return DecodeBase64_code(Encoding.UTF8, result);
        }
    }
}
