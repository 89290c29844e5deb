// Stand-in for the members server: on 127.0.0.1:PORT, POST /membership/testapp.php answers the member
// whose prcnum, memkey and memid are posted with the JSON array of the notifications waiting for them,
// each once, and any other values with plain text. Arguments: PORT MEMBERS.json
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace Portal
{
    public static class MembersServer
    {
        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]), args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        // Listens, and answers in the background
        public static void Start(int port, string membersFile)
        {
            var members = JsonNode.Parse(File.ReadAllText(membersFile)).AsArray();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(() =>
            {
                while (true)
                    Answer(listener.GetContext(), members);
            });
        }

        private static void Answer(HttpListenerContext context, JsonArray members)
        {
            var request = context.Request;
            if (request.HttpMethod != "POST" || request.Url.AbsolutePath != "/membership/testapp.php")
            {
                context.Response.StatusCode = 404;
                context.Response.Close();
                return;
            }
            var form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
            var member = members.FirstOrDefault(m =>
                new[] { "prcnum", "memkey", "memid" }.All(key => (string)m[key] == form[key]));
            string answer = "No such member";
            if (member != null)
            {
                answer = member["notifications"].ToJsonString();
                member["notifications"] = new JsonArray();
            }
            Console.WriteLine($"POST {request.Url.AbsolutePath} {form}: {answer}");
            using (var writer = new StreamWriter(context.Response.OutputStream))
                writer.Write(answer);
        }
    }
}
