/*
 * Posts a string as a UTF-8 XML request body to a URL over HTTP through the system default proxy.
 * Callers set URL and Message before calling Send.
 */
using System.Net;
using System.IO;
using System.Text;

namespace Sage.Tools
{
	public class HttpSendService
	{
		string _url = string.Empty;
		string _payload = string.Empty;

		public HttpSendService()
		{
		}

		public string URL
		{
			get { return _url; }
			set { _url = value; }
		}

		public string Message
		{
			get { return _payload; }
			set { _payload = value; }
		}

    WebProxy GetProxy()
    {
      // The system proxy gets the current user's credentials so that a proxy which asks for
      // authentication can accept the request.
      WebProxy proxy = WebProxy.GetDefaultProxy();
      if (proxy != null)
        proxy.Credentials = CredentialCache.DefaultCredentials;
      return proxy;
    }

		public void Send()
		{
			HttpWebRequest req = (HttpWebRequest) WebRequest.Create(URL);
      req.Proxy = GetProxy();
			req.ContentType = "text/xml;charset=\"utf-8\"";
			req.Accept = "text/xml";
			req.Method = "POST";
      // A UTF8Encoding built this way writes no byte order mark, which matches the charset in the
      // content type.
      UTF8Encoding encoding = new UTF8Encoding();
      byte[] data = encoding.GetBytes(_payload);
			Stream stream = req.GetRequestStream();
      stream.Write(data, 0, data.Length);
			stream.Close();
			// The response is requested only so the POST completes; its body is never read, and
			// closing it releases the connection.
			WebResponse response = req.GetResponse();
			response.Close();
		}

	}
}
