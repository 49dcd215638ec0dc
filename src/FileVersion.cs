/*
 * Holds one file's path, version string and size in bytes.
 */
namespace Update
{
    public class FileVersion
    {
      public string path;
      public string version;
      public long size;
    }
}
