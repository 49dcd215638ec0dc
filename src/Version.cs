/*
 * Fetches an update manifest from the server, fills lists from its update, delete and sql
 * sections, then hashes every file under the working directory to build a local list.
 * getNewVersion must succeed before getNeedUpdateFiles is called, because that method compares the
 * two lists by relative path and version string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SufeiUtil;
using System.Security.Cryptography;
using System.Web.Script.Serialization;
namespace Update
{
    public class Version
    {
      public static string host = "https://www.update-server.example";
      /// <summary>
      /// Summed by getNeedUpdateFiles from the sizes of the files it selects; nothing here resets
      /// it.
      /// </summary>
      public long totalsize ;
      public string version="";
      public string info="";
      public List<string> delete_list = new List<string>();
      public List<FileVersion> new_versions=new List<FileVersion>();
      public List<string> sql_list = new List<string>();
      /// <summary>
      /// Relative "/"-separated paths of local files with their MD5 hex strings as versions.
      /// </summary>
      public List<FileVersion> old_versions=new List<FileVersion>();

      public Version() {
          
      }

      /// <summary>
      /// Returns true only if every step completes; any exception, such as a failed request, bad
      /// JSON or a missing key, is swallowed and gives false, possibly with some lists already
      /// filled.
      /// </summary>
      public bool getNewVersion() {
          bool output = false;
          HttpHelper hp = new HttpHelper();
          SufeiUtil.HttpItem ht = new HttpItem();
          ht.URL = host + "/index/client/getversion";
          ht.Method = "get";
          try
          {
              HttpResult  re = hp.GetHtml(ht);
              JavaScriptSerializer serializer = new JavaScriptSerializer();
              dynamic manifest  = serializer.Deserialize<dynamic>(re.Html);
              version = manifest["version"].ToString();
              info = manifest["info"].ToString();
              
              var delete = manifest["delete"];
              var update = manifest["update"];
              var sqlt =  manifest["sql"];
              convertUpdateList(update);
              convertDeleteList(delete);
              convertSqlList(sqlt);
              getOldVersion("", new DirectoryInfo(Environment.CurrentDirectory));
              output = true;
          }
          catch { }

          return output;
      }
      // 这里由于不知道此时的值时什么类型，所以无法使用强制转换，导致无法转为泛型.
      // 故不能用addrange(). 也不能用之前解决方式的Linq的select来解决.
      public void convertUpdateList(dynamic dyn)
      {
          // Each key is a relative path whose value holds the version string at index 0 and the
          // size at index 1.
          foreach (var f in dyn.Keys)
          {
              string p = (string)f;      // 强制类型转换
              new_versions.Add(new FileVersion()
              {
                  path = p,
                  version = dyn[p][0].ToString(),
                  size = dyn[p][1]
              });
          }
      }
      public void convertDeleteList(dynamic dyn) {
          foreach (var item in dyn) {
              // A non-string entry makes this cast throw, which ends getNewVersion with false.
              string p = (string)item;
              delete_list.Add(p);
          }
      }

      public void convertSqlList(dynamic dyn)
      {
          foreach (var item in dyn) {
              string p = (string)item;
              sql_list.Add(p);
          }
      }

        // 遍历本地目录生成本地 文件版本列表.
      void getOldVersion(string path, DirectoryInfo dir)
      {
          FileInfo[] files = dir.GetFiles();
          DirectoryInfo[] dirs = dir.GetDirectories();

          // The root call passes "", so top-level files get no leading slash, while app.dll inside
          // folder lib becomes "lib/app.dll".
          if (path != "") {
              path += "/";
          }
          FileVersion ft;
          foreach (FileInfo f in files)
          {
              ft = new FileVersion();
              ft.path = path + f.Name;
              ft.size = f.Length;
              // An unreadable file gets "" here, which won't match a non-empty server version, so
              // it counts as changed.
              ft.version = GetMd5Hash(f.FullName);
              old_versions.Add(ft);
          }

          
          foreach (DirectoryInfo d in dirs)
          {
              string subPath = path + d.Name;
              getOldVersion(subPath, d);
          }
      }

      public static string GetMd5Hash(string pathName)
      {
          string strResult = "";
          string strHashData = "";
          byte[] arrbytHashValue ;
          
          FileStream fs=null;

          MD5CryptoServiceProvider oMD5Hasher = new MD5CryptoServiceProvider();
          try {
              // FileShare.ReadWrite lets files that other processes have open still be hashed.
              fs = new FileStream(pathName.Replace("\"",""), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
              arrbytHashValue = oMD5Hasher.ComputeHash(fs);//计算指定Stream 对象的哈希值
              //由以连字符分隔的十六进制对构成的String，其中每一对表示value 中对应的元素；例如“F-2C-4A”
              strHashData = System.BitConverter.ToString(arrbytHashValue);
              //替换-
              strHashData = strHashData.Replace("-", "");
              // The result is the uppercase hex digest without separators, for example bytes 0A FF
              // give "0AFF"; on error it stays "".
              strResult = strHashData;
          }catch (Exception ex)
          {
              Console.WriteLine(ex.Message);
          }finally
          {
              if (fs != null) fs.Close();
              oMD5Hasher.Dispose();
          }
          
          return strResult;
      }

      /// <summary>
      /// A server entry is returned when no local path matches it or the matching local version
      /// differs; for example, if a.dll matches locally and b.dll is missing, only b.dll is
      /// returned.
      /// </summary>
      public List<FileVersion> getNeedUpdateFiles() {
          List<FileVersion> output = new List<FileVersion>();
          foreach (FileVersion nft in new_versions) {
              bool exists = false;
              foreach (FileVersion oft in old_versions)
              {
                  if (nft.path == oft.path) {
                      exists = true;
                      if (nft.version != oft.version)
                      {
                          output.Add(nft);
                          totalsize += nft.size;
                      }
                      break;
                  }
              }
              if (!exists) {
                  output.Add(nft);
                  totalsize += nft.size;
              }
          }
          return output;
      }

      
    }
}
