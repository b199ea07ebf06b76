// Stands in for the game's server: the HTTP side (System.Net.HttpListener on 127.0.0.1), form posts in, JSON out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MiniJSON;

namespace GameServer
{
    /// <summary>Listens on 127.0.0.1, hands each request's form fields to the World and writes its JSON answer.</summary>
    public sealed class Server : IDisposable
    {
        readonly World mWorld = new World();
        HttpListener mListener;
        Thread mThread;

        /// <summary>The base address, e.g. "http://127.0.0.1:5123/".</summary>
        public string Url { get; private set; }

        /// <summary>Starts listening; port 0 takes a free port. Returns the port.</summary>
        public int Start(int port)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Url = "http://127.0.0.1:" + port + "/";
            mListener = new HttpListener();
            mListener.Prefixes.Add(Url);
            mListener.Start();
            mThread = new Thread(Serve) { IsBackground = true, Name = "GameServer" };
            mThread.Start();
            return port;
        }

        void Serve()
        {
            while (mListener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = mListener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(ctx));
            }
        }

        void Answer(HttpListenerContext ctx)
        {
            string body;
            int status = 200;
            try
            {
                string text;
                using (StreamReader reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                {
                    text = reader.ReadToEnd();
                }
                Dictionary<string, List<string>> form = ParseForm(ctx.Request.Url.Query.TrimStart('?'));
                foreach (KeyValuePair<string, List<string>> pair in ParseForm(text))
                {
                    form[pair.Key] = pair.Value;
                }
                object answer;
                lock (mWorld)
                {
                    answer = mWorld.Handle(ctx.Request.Url.AbsolutePath.TrimEnd('/'), form);
                }
                if (answer == null)
                {
                    status = 404;
                    answer = new Dictionary<string, object> { { "error", "NotFound" } };
                }
                body = Json.Serialize(answer);
            }
            catch (Exception e)
            {
                status = 500;
                body = Json.Serialize(new Dictionary<string, object> { { "error", e.Message } });
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            try
            {
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
            catch (Exception e) when (e is ObjectDisposedException || e is HttpListenerException || e is InvalidOperationException)
            {
                // The server stopped (Dispose) or the client gave up (aborted) while this was
                // answered: the answer is dropped instead of the error ending the whole process.
            }
        }

        /// <summary>application/x-www-form-urlencoded fields; a key given twice keeps every value.</summary>
        static Dictionary<string, List<string>> ParseForm(string text)
        {
            Dictionary<string, List<string>> form = new Dictionary<string, List<string>>();
            foreach (string part in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = part.IndexOf('=');
                string key = Uri.UnescapeDataString((eq < 0 ? part : part.Substring(0, eq)).Replace('+', ' '));
                string value = eq < 0 ? "" : Uri.UnescapeDataString(part.Substring(eq + 1).Replace('+', ' '));
                List<string> values;
                if (!form.TryGetValue(key, out values))
                {
                    form[key] = values = new List<string>();
                }
                values.Add(value);
            }
            return form;
        }

        public void Dispose()
        {
            // Close alone: after Stop, Close would look the port's endpoint up again, bind a new one and
            // start accepting on it, which can throw when a client is still connecting.
            if (mListener != null && mListener.IsListening)
            {
                mListener.Close();
            }
        }
    }
}
