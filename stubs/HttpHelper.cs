// Stand-in for SufeiUtil's HttpHelper, written from its callers in src/Version.cs: a plain HTTP request through WebRequest.
using System.IO;
using System.Net;
namespace SufeiUtil
{
    public class HttpItem
    {
      public string URL;
      public string Method;
    }

    public class HttpResult
    {
      public string Html;
    }

    public class HttpHelper
    {
      public HttpResult GetHtml(HttpItem item) {
          WebRequest request = WebRequest.Create(item.URL);
          request.Method = item.Method.ToUpper();
          using (WebResponse response = request.GetResponse())
          using (StreamReader reader = new StreamReader(response.GetResponseStream()))
          {
              return new HttpResult() { Html = reader.ReadToEnd() };
          }
      }
    }
}
