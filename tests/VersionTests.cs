/*
 * Tests Version in three ways: against a local HTTP listener that serves one JSON manifest,
 * against a port where nothing listens, and through GetMd5Hash directly. Each test instance
 * creates its own random temporary folder in a field initializer, and Dispose deletes it.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;
namespace Update
{
    // One class: these tests change Environment.CurrentDirectory and Version.host.
    public class VersionTests : IDisposable
    {
      string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

      static string freeHost() {
          // Port 0 makes the operating system pick an unused port, which is read back and then
          // released for the test to use.
          TcpListener t = new TcpListener(IPAddress.Loopback, 0);
          t.Start();
          int port = ((IPEndPoint)t.LocalEndpoint).Port;
          t.Stop();
          return "http://127.0.0.1:" + port;
      }

      public void Dispose() {
          Directory.Delete(dir, true);
      }

      [Fact]
      public void getNewVersionReadsTheManifestAndListsTheFilesToDownload() {
          Directory.CreateDirectory(Path.Combine(dir, "data"));
          File.WriteAllText(Path.Combine(dir, "data/same.txt"), "same");
          File.WriteAllText(Path.Combine(dir, "changed.txt"), "old");
          // The single quotes are swapped for double quotes to make valid JSON. The second element
          // of each update entry is a byte size.
          byte[] manifest = Encoding.UTF8.GetBytes(("{'version':'2.0','info':'fixes','delete':['old.txt'],'sql':['DROP TABLE t'],'update':{"
              + "'data/same.txt':['51037A4A37730F52C8732586D3AAA316',4],'changed.txt':['00',30],'new.txt':['11',5000000000]}}").Replace('\'', '"'));
          Version.host = freeHost();
          HttpListener listener = new HttpListener();
          listener.Prefixes.Add(Version.host + "/index/client/getversion/");
          listener.Start();
          // Answers exactly one request with the manifest bytes.
          Task.Run(() => {
              HttpListenerResponse response = listener.GetContext().Response;
              response.OutputStream.Write(manifest, 0, manifest.Length);
              response.Close();
          });
          // The manifest paths are relative, so the current directory must be the folder that
          // holds data/same.txt and changed.txt.
          Environment.CurrentDirectory = dir;
          Version v = new Version();

          Assert.True(v.getNewVersion());
          listener.Stop();
          Assert.Equal("2.0", v.version);
          Assert.Equal("fixes", v.info);
          Assert.Equal(new[] { "old.txt" }, v.delete_list);
          Assert.Equal(new[] { "DROP TABLE t" }, v.sql_list);
          Assert.Equal(new[] { "changed.txt", "new.txt" }, v.getNeedUpdateFiles().Select(f => f.path));
          // The total is 30 for changed.txt plus 5000000000 for new.txt, which is beyond int
          // range.
          Assert.Equal(5000000030, v.totalsize);
      }

      [Fact]
      public void getNewVersionFailsWhenNothingAnswers() {
          Version.host = freeHost();
          // No listener is started on this port, so getNewVersion is expected to return false
          // rather than throw.
          Assert.False(new Version().getNewVersion());
      }

      [Fact]
      public void GetMd5HashGivesUppercaseHexOrEmptyForAMissingFile() {
          string file = Path.Combine(dir, "abc.txt");
          File.WriteAllText(file, "abc");
          Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Version.GetMd5Hash(file));
          Assert.Equal("", Version.GetMd5Hash(file + ".missing"));
      }
    }
}
