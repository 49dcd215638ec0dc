/*
 * Reads the server address from the first argument into Version's static host before creating a
 * Version. It then fetches the server's manifest and prints the version, info, files to download
 * with sizes, total size, paths to delete and SQL statements.
 */
using System;
namespace Update
{
    class Program
    {
      // Usage: Example.exe http://127.0.0.1:PORT, run in the program's folder.
      static void Main(string[] args) {
          Version.host = args[0];
          Version v = new Version();
          // A false result ends the run before any of the lists are read.
          if (!v.getNewVersion()) {
              Console.WriteLine("No version could be read from " + Version.host);
              return;
          }
          Console.WriteLine("Version " + v.version + ": " + v.info);
          foreach (FileVersion f in v.getNeedUpdateFiles()) {
              Console.WriteLine("download " + f.path + " (" + f.size + " bytes)");
          }
          Console.WriteLine("total size: " + v.totalsize + " bytes");
          foreach (string p in v.delete_list) {
              Console.WriteLine("delete " + p);
          }
          foreach (string s in v.sql_list) {
              Console.WriteLine("sql " + s);
          }
      }
    }
}
