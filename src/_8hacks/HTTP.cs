using System;
using System.Net;
using System.IO;
using System.Text;

namespace _8hacks
{
    class HTTP
    {
        public static CookieContainer Cookies = new CookieContainer();
        public static string Get(string URL, int Tries = 0)
        {
            HttpWebRequest Request;
            try { Request = (HttpWebRequest)WebRequest.Create(URL); }
            catch { return string.Empty; }
            Request.Timeout = 25000;
            Request.CookieContainer = Cookies;
            Request.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/535.11 (KHTML, like Gecko) Chrome/17.0.963.56 Safari/535.11";

            WebResponse Response = null;
            try { Response = Request.GetResponse(); }
            catch (System.Net.WebException e)
            {
                if(e.Message.Contains("403"))
                    Response = e.Response;
                else
                {
                    if (e.Response != null) e.Response.Close();
                    if (Tries < 3)
                        return Get(URL, Tries + 1);
                    else
                        return "";
                }
            }

            Stream Incoming = Response.GetResponseStream();
            StreamReader Reader = new StreamReader(Incoming, Encoding.UTF8);

            string Source = string.Empty;
            try { Source = Reader.ReadToEnd(); }
            catch
            {
                Reader.Close();
                Response.Close();
                if (Tries < 3)
                    return Get(URL, Tries + 1);
                else
                    return "";
            }
            Reader.Close();
            Response.Close();
            return Source;
        }
        public static string Post(string URL, string PostData)
        {
            System.Net.HttpWebRequest r = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(URL);
            r.Proxy = null;
            r.CookieContainer = Cookies;
            r.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/535.11 (KHTML, like Gecko) Chrome/17.0.963.56 Safari/535.11";
            r.Method = "POST";
            byte[] b = System.Text.Encoding.UTF8.GetBytes(PostData);
            r.ContentType = "application/x-www-form-urlencoded";
            r.ContentLength = b.Length;
            Stream oStream = r.GetRequestStream();
            try { oStream.Write(b, 0, b.Length); }
            finally { oStream.Close(); }

            System.Net.WebResponse response = null;
            try { response = r.GetResponse(); }
            catch (Exception e) { (e as WebException)?.Response?.Close(); return ""; }
            oStream = response.GetResponseStream();
            StreamReader reader = new StreamReader(oStream, System.Text.Encoding.GetEncoding(1255));
            string str;
            try { str = reader.ReadToEnd(); }
            finally
            {
                reader.Close();
                response.Close();
                oStream.Close();
            }
            return str;
        }
    }
}
