// A STAND-IN for the Evdeza accounts server and provisioning API, which can't be had here.
// It signs in one login, keeps users in memory and answers the requests of Provisioning_Utils;
// it is not the real service. Start: mono EvdezaStub.exe <port> <login> <password>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;

namespace EvdezaStub
{
    public class EvdezaStub
    {
        const string USERS = "users";
        const string AUTH_PREFIX = "EvdezaLogin auth=";

        HttpListener listener = new HttpListener();
        string login;
        string password;
        HashSet<string> tokens = new HashSet<string>();
        List<XmlDocument> users = new List<XmlDocument>();
        int nextId = 1000;

        public EvdezaStub(int port, string login, string password)
        {
            this.login = login;
            this.password = password;
            // "+" takes any host name, so requests sent through a proxy (absolute URL) are answered too.
            listener.Prefixes.Add("http://+:" + port + "/");
        }

        public static void Main(string[] args)
        {
            new EvdezaStub(int.Parse(args[0]), args[1], args[2]).start();
            Console.WriteLine("Evdeza stand-in listening on port " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void start()
        {
            listener.Start();
            new Thread(() => {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = listener.GetContext(); } catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => answer(ctx));
                }
            }) { IsBackground = true }.Start();
        }

        public void stop()
        {
            listener.Stop();
        }

        void answer(HttpListenerContext ctx)
        {
            HttpListenerRequest req = ctx.Request;
            string body = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
            int status = 200;
            string reply;
            try
            {
                lock (users)
                {
                    reply = route(req, body, ref status);
                }
            }
            catch (Exception)
            {
                status = 400;
                reply = error("U107", "Invalid user object specifed");
            }
            ctx.Response.StatusCode = status;
            if (reply != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(reply);
                ctx.Response.ContentType = reply.StartsWith("<") ? "application/atom+xml" : "text/plain";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            ctx.Response.Close();
        }

        string route(HttpListenerRequest req, string body, ref int status)
        {
            string[] path = req.Url.AbsolutePath.TrimEnd('/').Split('/');
            string last = path[path.Length - 1];
            string method = req.HttpMethod;

            if (method == "POST" && last == "fetchtoken")
            {
                var form = HttpUtility.ParseQueryString(body);
                if (form["login"] != login) return "ERROR=U101\nRESULT=FALSE\n";
                if (form["password"] != password) return "ERROR=U110\nRESULT=FALSE\n";
                string token = Guid.NewGuid().ToString("N");
                tokens.Add(token);
                return "AUTHTOKEN=" + token + "\nRESULT=TRUE\n";
            }

            string auth = req.Headers["Authorization"] ?? "";
            if (!auth.StartsWith(AUTH_PREFIX) || !tokens.Contains(auth.Substring(AUTH_PREFIX.Length)))
            {
                status = 401;
                return error("API100", "Operation not allowed. Authorization failed");
            }

            if (last == USERS && method == "GET")
            {
                int start = int.Parse(req.QueryString["start"] ?? "0");
                int total = int.Parse(req.QueryString["total"] ?? int.MaxValue.ToString());
                StringBuilder feed = new StringBuilder("<atom:feed xmlns:atom='http://www.w3.org/2005/Atom'>");
                for (int i = start; i < users.Count && i - start < total; i++)
                {
                    feed.Append(users[i].DocumentElement.OuterXml);
                }
                return feed.Append("</atom:feed>").ToString();
            }
            if (last == USERS && method == "POST")
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(body);
                foreach (XmlElement email in doc.GetElementsByTagName("zb:email"))
                {
                    string address = email.GetAttribute("email");
                    if (!address.Contains("@"))
                    {
                        status = 400;
                        return error("U104", "Invalid Email ID");
                    }
                    if (users.Exists(u => hasEmail(u, address)))
                    {
                        status = 409;
                        return error("U106", "Email address already registered");
                    }
                }
                XmlElement loginElement = doc.CreateElement("zb", "login", doc.DocumentElement.GetNamespaceOfPrefix("zb"));
                loginElement.SetAttribute("enabled", "true");
                doc.DocumentElement.AppendChild(loginElement);
                setId(doc, (nextId++).ToString());
                users.Add(doc);
                status = 201;
                return doc.DocumentElement.OuterXml;
            }

            if (path.Length > 1 && path[path.Length - 2] == USERS)
            {
                int index = users.FindIndex(u => idOf(u) == last);
                if (index == -1)
                {
                    status = 404;
                    return error("U101", "User not found");
                }
                if (method == "GET")
                {
                    return users[index].DocumentElement.OuterXml;
                }
                if (method == "PUT")
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(body);
                    setId(doc, last);
                    users[index] = doc;
                    return doc.DocumentElement.OuterXml;
                }
                if (method == "DELETE")
                {
                    users.RemoveAt(index);
                    status = 204;
                    return null;
                }
            }

            status = 404;
            return error("API107", "Unsupported API.");
        }

        static string idOf(XmlDocument user)
        {
            return ((XmlElement)user.GetElementsByTagName("zb:properties")[0]).GetAttribute("unique-id");
        }

        static void setId(XmlDocument user, string id)
        {
            ((XmlElement)user.GetElementsByTagName("zb:properties")[0]).SetAttribute("unique-id", id);
        }

        static bool hasEmail(XmlDocument user, string address)
        {
            foreach (XmlElement email in user.GetElementsByTagName("zb:email"))
            {
                if (string.Equals(email.GetAttribute("email"), address, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        static string error(string code, string message)
        {
            return "<EvdezaAPIError><error code='" + code + "' message='" + message + "'/></EvdezaAPIError>";
        }
    }
}
