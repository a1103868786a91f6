// Stand-in for the vendor's licence server, which cannot be had here. It is an HttpListener on
// the localhost prefix that its caller gives (for example "http://localhost:8123/"), and it
// answers every e-mail with 1: registered, no order found. It never answers 100, so no Pro
// activation passes through it. Only the tests compile it in.
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace uMark_Video.Stubs
{
    public class LicenseServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public LicenseServer(string prefix)
        {
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // the listener was closed
                }
                byte[] answer = Encoding.ASCII.GetBytes("1");
                context.Response.ContentLength64 = answer.Length;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
