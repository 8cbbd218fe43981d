/*
 * Tests the static HTTP helper against a one-shot HttpListener on loopback. Each test first
 * replaces the static HTTP.Cookies container so cookies cannot leak between tests. Serve handles a
 * single request on a background task while the call under test runs on the calling thread.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace _8hacks.Tests
{
    public class HTTPTests
    {
        /// <summary>
        /// Binding port 0 makes the operating system pick a free port, which is read back and
        /// released for HttpListener to bind.
        /// </summary>
        static int FreePort()
        {
            var Listener = new TcpListener(IPAddress.Loopback, 0);
            Listener.Start();
            int Port = ((IPEndPoint)Listener.LocalEndpoint).Port;
            Listener.Stop();
            return Port;
        }

        // Serves one request on 127.0.0.1: Reply gets the request and returns the status and body to send.
        static string Serve(int Port, Func<HttpListenerRequest, Tuple<int, string>> Reply, Func<string, string> Call)
        {
            using (var Server = new HttpListener())
            {
                Server.Prefixes.Add("http://127.0.0.1:" + Port + "/");
                Server.Start();
                // GetContext blocks until one request arrives, so it must run off the thread that
                // makes the call.
                var Handled = Task.Run(() =>
                {
                    var Context = Server.GetContext();
                    var Answer = Reply(Context.Request);
                    Context.Response.StatusCode = Answer.Item1;
                    byte[] Body = Encoding.UTF8.GetBytes(Answer.Item2);
                    Context.Response.OutputStream.Write(Body, 0, Body.Length);
                    Context.Response.Close();
                });
                string Result = Call("http://127.0.0.1:" + Port + "/sets/1/play");
                // Waits up to five seconds for the reply to finish before the listener is
                // disposed.
                Handled.Wait(5000);
                return Result;
            }
        }

        [Fact]
        public void GetReturnsBodyAndSendsCookies()
        {
            HTTP.Cookies = new CookieContainer();
            HTTP.Cookies.Add(new Cookie("play_token", "42", "/", "127.0.0.1"));
            string Source = Serve(FreePort(), Request => Tuple.Create(200, "{\"cookie\":\"" + Request.Headers["Cookie"] + "\"}"), Url => HTTP.Get(Url));
            Assert.Equal("{\"cookie\":\"play_token=42\"}", Source);
        }

        [Fact]
        public void GetReturnsForbiddenBodyAndEmptyWhenNothingListens()
        {
            HTTP.Cookies = new CookieContainer();
            // A 403 still yields its body.
            Assert.Equal("<h1>403 Forbidden</h1>", Serve(FreePort(), Request => Tuple.Create(403, "<h1>403 Forbidden</h1>"), Url => HTTP.Get(Url)));
            // Nothing listens on a freshly freed port, so Get returns an empty string instead of
            // throwing.
            Assert.Equal("", HTTP.Get("http://127.0.0.1:" + FreePort() + "/"));
        }

        [Fact]
        public void PostSendsFormData()
        {
            HTTP.Cookies = new CookieContainer();
            string Reply = Serve(FreePort(), Request =>
            {
                string Form = new StreamReader(Request.InputStream).ReadToEnd();
                return Tuple.Create(200, Request.HttpMethod + " " + Request.ContentType + " " + Form);
            }, Url => HTTP.Post(Url, "mix_id=7&format=jsonh"));
            Assert.Equal("POST application/x-www-form-urlencoded mix_id=7&format=jsonh", Reply);
        }
    }
}
