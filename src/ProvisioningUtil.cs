/*
 * Sends user-provisioning requests to an accounts web API over HttpWebRequest and turns the
 * replies into strings, dictionaries or UserEntry objects. getAuthToken must run first: it posts
 * form-encoded credentials to the accounts server's token endpoint and stores the result in the
 * static AUTH_TOKEN. The private getResponse then adds that token as an Authorization header to
 * every later request whose URL lacks "authtoken". The add, update, delete, disable and fetch
 * methods build a user URL from the base URL, call getResponse, and read the XML replies through
 * XmlDocument or UserEntry.parseResult. HTTP errors become APIException through getException, and
 * proxy settings come from ProvisioningConf through getProxy.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Net;
using System.IO;
using System.Web;
using System.Xml;

using System.Windows.Forms;

namespace Provisioning_Utils
{
    public class ProvisioningUtil
    {

        static Logger log = Logger.getLogger("Provisioning");

        /// <summary>
        /// Shared by every call in the process and null until getAuthToken succeeds; before that,
        /// getResponse sends the header with nothing after "auth=".
        /// </summary>
        public static String AUTH_TOKEN = null;

        /// <summary>
        /// Returns the token and also stores it in AUTH_TOKEN, so later requests pick it up without
        /// the caller passing it along.
        /// </summary>
        public static string getAuthToken(string userName,string password) {
            Dictionary<string, string> reqParams = new Dictionary<string, string>();
            reqParams.Add("login",userName);
            reqParams.Add("password",password);
            
            String accoutsURL = ProvisioningConf.getStringValue(ProvisioningConstants.ACCOUNTS_SERVER);
            // A configured value of "x" or "x/" both give the request URL
            // "x/getauthtoken/fetchtoken".
            if (!accoutsURL.EndsWith("/")) { accoutsURL = accoutsURL + "/"; }
            // This URL contains "authtoken", so getResponse adds no Authorization header to the
            // token request itself.
            Dictionary<string, string> authRes = getResponse(accoutsURL+"getauthtoken/fetchtoken", reqParams);

            // A reply without AUTHTOKEN is read as an error; one without ERROR either gives the
            // generic API102 exception.
            if (authRes != null && authRes.ContainsKey("AUTHTOKEN"))
            {
                AUTH_TOKEN = authRes["AUTHTOKEN"];
                return AUTH_TOKEN;
            }
            else
            {
                string err = authRes != null && authRes.ContainsKey("ERROR") ? authRes["ERROR"] : APIException.API102;
                throw new APIException(err);
            }
        }

        /// <summary>
        /// Returns true whenever no exception is raised; entry.emailAddresses must hold at least
        /// one address because the log line and parseResult index element 0.
        /// </summary>
        public static bool addUser(UserEntry entry)
        {
             String userXml = entry.getUserXml();

             String userURL = ProvisioningConstants.getBaseURL() + "/" + ProvisioningConstants.ATOM_API_USER;
             String res = getResponse(userURL, "POST", userXml);

             // Copies only the server-assigned id back into entry, so later update, delete or
             // disable calls can address this user.
             entry.parseResult(res);

             log.write("User : "+entry.emailAddresses[0] +" Added");

             return true;
        }

        /// <summary>
        /// The UserEntry constructor reads emailAddresses[0], so an empty list throws before any
        /// request is sent.
        /// </summary>
        public static bool addUser(String guid,List<string> emailAddresses, String fullName,String displayName,String country, String timeZone , String language)
        {

            UserEntry entry = new UserEntry(guid,emailAddresses,fullName,displayName,country,timeZone,language);

            return addUser(entry);
        }

         public static bool updateUser(UserEntry entry)
        {
            //Need <login> element from existing user to update the email alone . Not able to figure a way out
            //to update the email without this element.
            string loginUserURL = ProvisioningConstants.getBaseURL() + "/" + ProvisioningConstants.ATOM_API_USER + "/" + entry.evdezaId;
            // Fetches the stored user by evdezaId so that its first login element can be copied
            // verbatim into the PUT body through loginElementString.
            String loginUserRes = getResponse(loginUserURL, "GET", "");
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(loginUserRes);
            // GetElementsByTagName matches the qualified name as written, so the reply must use
            // the "zb" prefix; with no match, loginElementString keeps its current value (empty
            // for a new entry).
            XmlNodeList nodeList = doc.GetElementsByTagName(UserEntry.NAMESPACE_SUFFIX + ":" + UserEntry.LOGIN_ELEMENT);
            if (nodeList.Count > 0) {
                XmlElement loginElement = (XmlElement)nodeList[0];
                String loginElementString = loginElement.OuterXml;
                entry.loginElementString = loginElementString;
            }

            String userURL = ProvisioningConstants.getBaseURL() + "/" + ProvisioningConstants.ATOM_API_USER+"/"+entry.evdezaId;
            log.write("URL="+userURL);
             String userXml = entry.getUserXml();
             // Sends the rebuilt XML, now including the copied login element, to the same user
             // URL.
             String res = getResponse(userURL, "PUT", userXml);

             entry.parseResult(res);
            log.write("User : " + entry.emailAddresses[0] + " Updated");

             return true;

        }

        public static bool updateUser(string guid,List<string> emailAddresses, String fullName,String displayName,String country, String timeZone , String language)
        {

            UserEntry entry = new UserEntry(guid,emailAddresses,fullName,displayName,country,timeZone,language);

            return updateUser(entry);
        }

        /// <summary>
        /// Returns true only when getResponse yields "SUCCESS", which happens for a 204 reply to
        /// DELETE; a 200 reply returns its body instead, so it gives false.
        /// </summary>
        public static bool deleteUser(string evdezaId)
        {
            String userURL = ProvisioningConstants.getBaseURL() + "/" + ProvisioningConstants.ATOM_API_USER+"/"+evdezaId;

            String requestContent = "";
            string res = getResponse(userURL, "DELETE", requestContent);

            if ("SUCCESS".Equals(res))
            {
                log.write("User : " + evdezaId + " Deleted");
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the user, sets enabled="false" on the first login element and PUTs the whole
        /// document back; without a login element the document goes back unchanged.
        /// </summary>
        public static bool disableUser(string guid,string evdezaId)
        {
            String userURL = ProvisioningConstants.getBaseURL() + "/" + ProvisioningConstants.ATOM_API_USER + "/" + evdezaId;

            String userRes = getResponse(userURL, "GET", "");

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(userRes);
            XmlNodeList nodeList = doc.GetElementsByTagName(UserEntry.NAMESPACE_SUFFIX + ":" + UserEntry.LOGIN_ELEMENT);
            if (nodeList.Count > 0) {
                XmlElement loginElement = (XmlElement)nodeList[0];
                loginElement.SetAttribute (UserEntry.ENABLED_ATTR , "false");
            }

            // Serializes the edited DOM back to a string for the PUT body.
            System.IO.StringWriter sw = new System.IO.StringWriter(); 
            XmlTextWriter xw = new XmlTextWriter(sw); 
            doc.WriteTo(xw); 

            userRes = getResponse(userURL, "PUT", sw.ToString());
            log.write("User : " + evdezaId + " Disabled");

            // Returns true whenever the PUT raises no exception; its reply is not inspected.
            return true;
        }

       
        /// <summary>
        /// The enabled filter runs after paging, so a page can return fewer than limit entries:
        /// with limit 50 and 10 disabled users in that page, 40 come back.
        /// </summary>
        public static List<UserEntry> fetchEnabledUsers(int limit,int startFrom) {
            return fetchUsers(limit, startFrom, true);
        }

        public static List<UserEntry> fetchUsers(int limit,int startFrom,bool enabledUsersOnly) {

            List<UserEntry> entries = new List<UserEntry>();
            // For example, startFrom 0 and limit 50 give "?start=0&total=50".
            String url = ProvisioningConstants.getBaseURL()+"/"+ProvisioningConstants.ATOM_API_USER+"?start="+startFrom+"&total="+limit;

            String res = getResponse(url, "GET", "");
            
            if (res == null)
            {
                return entries;
            }

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(res);
            XmlNodeList nodeList = doc.GetElementsByTagName(ProvisioningConstants.ATOM_NAMESPACE_PREFIX + ":" + UserEntry.ENTRY_TAG);

            int count = nodeList.Count;
            for (int i = 0; i < count; i++)
            {
                // An entry without a login element keeps enabled false, so it is left out whenever
                // enabledUsersOnly is true.
                UserEntry entry = new UserEntry((XmlElement) nodeList[i]);
                if (enabledUsersOnly)
                {
                    if (entry.enabled) {
                        entries.Add(entry);
                    }
                
                }
                else {
                    entries.Add(entry);
                }
                
            }

            return entries;
        }
        

        /// <summary>
        /// Sends one request and returns the body as a string; error statuses surface as exceptions
        /// from the catch block below rather than as return values.
        /// </summary>
        private static string getResponse(string url,string requestMethod, string requestContent)
        {

            HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(url);
            webRequest.Method = requestMethod;

            // The same form-encoded content type is sent for every method, including the XML
            // bodies of PUT and POST.
            webRequest.ContentType = "application/x-www-form-urlencoded;charset=UTF-8";

            // HTTP/1.0 without keep-alive plus a fresh connection group name per request means
            // each call opens its own connection instead of reusing one.
            webRequest.ProtocolVersion = HttpVersion.Version10;
            webRequest.KeepAlive = false;
            webRequest.ConnectionGroupName = Guid.NewGuid().ToString();

            // 120000 ms is two minutes, applied both to getting the response and to reading or
            // writing the streams.
            webRequest.Timeout = 120000;
            webRequest.ReadWriteTimeout = 120000;

            System.Net.Cache.HttpRequestCachePolicy noCachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);
            webRequest.CachePolicy = noCachePolicy;

            // A null proxy from getProxy makes the request connect directly.
            webRequest.Proxy = getProxy(url);

            if (url.IndexOf("authtoken") == -1)
            {
                webRequest.Headers.Add("Authorization", "EvdezaLogin auth=" + AUTH_TOKEN);
            }

            // The comparison is case-sensitive, so only "PUT" and "POST" open a request stream;
            // GET and DELETE send no body.
            if (requestMethod.Equals("PUT") || requestMethod.Equals("POST")) { 
                Stream writeStream = webRequest.GetRequestStream();

                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(requestContent);
                writeStream.Write(buffer, 0, buffer.Length);
                writeStream.Flush();
                writeStream.Close();
            }

            HttpWebResponse resp = null;

            try
            {
                // GetResponse throws WebException for 4xx and 5xx statuses, so those never reach
                // the status checks below.
                resp = (HttpWebResponse)webRequest.GetResponse();
            }
            catch (WebException exp)
            {
                log.writeException(exp);

                // With no response at all (a refused connection or a timeout) the network error
                // itself is passed on.
                if (exp.Response == null)
                {
                    throw;
                }

                // An error body without an API error gives the generic API102 exception.
                APIException exception = getException(exp.Response);
                if (exception == null)
                {
                    exception = new APIException(APIException.API102);
                }

                throw exception;
            }

            

            if (resp.StatusCode == HttpStatusCode.Created || resp.StatusCode == HttpStatusCode.OK)
            {
                Stream readStream = resp.GetResponseStream();
                using (StreamReader sr = new StreamReader(readStream))
                {
                    string result = sr.ReadToEnd();
                    return result;
                }
            }
            else
            {
                // The literal "SUCCESS" is the marker deleteUser compares against.
                if (
                    "DELETE".Equals(requestMethod) &&
                    resp.StatusCode == HttpStatusCode.NoContent
                   )
                {
                    resp.Close();
                    return "SUCCESS";
                }
                
                // Any other non-error status, such as 202, returns its body as is.
                Stream readStream = resp.GetResponseStream();
                using (StreamReader sr = new StreamReader(readStream))
                {
                    string result = sr.ReadToEnd();

                    return result;
                }
            }


        }

        /// <summary>
        /// Reads the error body and builds an APIException from the first child of the first
        /// EvdezaAPIError element; returns null when no such element or child element exists.
        /// </summary>
        public static APIException getException(WebResponse response)
        {
            string responseString = null;
            using (StreamReader sr = new StreamReader(response.GetResponseStream()))
            {
                responseString = sr.ReadToEnd();
            }

            if(responseString!=null){
                log.write("API Exception got : "+responseString);
                StringReader strReader  = new StringReader(responseString);

                XmlDocument xmlDoc = new XmlDocument();
                try
                {
                    // A body that is not XML, such as an HTML error page, yields the generic
                    // API102 exception instead of null.
                    xmlDoc.Load(strReader );
                }
                catch (Exception exp) {
                    log.writeException(exp);
                    return new APIException (APIException.API102);
                }

                XmlNodeList errNodeList = xmlDoc.GetElementsByTagName("EvdezaAPIError");

                if (errNodeList.Count > 0) {
                    XmlElement errors = (XmlElement)errNodeList[0];
                    XmlNodeList apiErrors = errors.ChildNodes;
                    if (apiErrors.Count > 0) {
                        XmlNode n = apiErrors[0];
                        // A first child that is not an element, such as a text node, falls through
                        // to the null return.
                        if (n.NodeType == XmlNodeType.Element) {
                            // GetAttribute returns an empty string for a missing attribute, so an
                            // error element without code or message still produces an exception.
                            string errorCode = ((XmlElement)n).GetAttribute("code");

                            return new APIException(errorCode, ((XmlElement)n).GetAttribute("message"));
                            
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null, meaning no proxy, when the chosen host is null or blank or the port is -1.
        /// </summary>
        private static WebProxy getProxy(string url)
        {
            string host = ProvisioningConf.getStringValue(ProvisioningConstants.HTTP_PROXY_HOST);
            int port = ProvisioningConf.getIntValue(ProvisioningConstants.HTTP_PROXY_PORT);
            string user = ProvisioningConf.getStringValue(ProvisioningConstants.HTTP_PROXY_USER);
            string passwd = ProvisioningConf.getStringValue(ProvisioningConstants.HTTP_PROXY_PASSWORD);


            // For URLs starting with "https" (case-sensitive), the SSL settings replace all four
            // HTTP values unless SAME_PROXY_FOR_HTTPS is set.
            if (url.StartsWith("https") && !ProvisioningConf.getBoolValue(ProvisioningConstants.SAME_PROXY_FOR_HTTPS))
            {
                host = ProvisioningConf.getStringValue(ProvisioningConstants.SSL_PROXY_HOST);
                port = ProvisioningConf.getIntValue(ProvisioningConstants.SSL_PROXY_PORT);
                user = ProvisioningConf.getStringValue(ProvisioningConstants.SSL_PROXY_USER);
                passwd = ProvisioningConf.getStringValue(ProvisioningConstants.SSL_PROXY_PASSWORD);
               
            }


            if (host != null && !host.Trim().Equals("") && port != -1)
            {
                WebProxy proxy = new WebProxy(host, port);

                // A null user leaves the proxy without credentials; the password is only read when
                // a user is set.
                if (user != null)
                {
                    // A user in the form "dom\name" is split into domain "dom" and user "name".
                    int slash = user.IndexOf("\\");
                    if (slash != -1)
                    {
                        string domain = user.Substring(0, slash);
                        string userName = user.Substring(slash + 1);
                        proxy.Credentials = new NetworkCredential(userName, passwd, domain);
                    }
                    else
                    {
                        proxy.Credentials = new NetworkCredential(user, passwd);
                    }
                }

                return proxy;
            }

            return null;
        }

        /// <summary>
        /// Builds a form body in which only the values are URL-encoded and every pair ends in
        /// "&amp;": login "a" and password "p w" give "login=a&amp;password=p+w&amp;". The reply is
        /// parsed into key/value pairs by ProvisioningConf.
        /// </summary>
        public static Dictionary<string, string> getResponse(string url, Dictionary<string, string> reqParams)
        {
            String auth = "";

            Dictionary<string, string>.Enumerator enm = reqParams.GetEnumerator();

            while (enm.MoveNext())
            {
                KeyValuePair<string, string> pair = enm.Current;
                auth += pair.Key + "=" + HttpUtility.UrlEncode(pair.Value) +"&";
            }

            string authRes= getResponse(url, "POST", auth);

            return ProvisioningConf.getPropertiesFromString(authRes);
            
            
        }
    }
}
