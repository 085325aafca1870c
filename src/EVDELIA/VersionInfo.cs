/*
 * Holds build metadata as plain static strings: build number, host and date, source branch and
 * hash, a modified flag and the version. BUILD_INFO joins host and date, and GIT_INFO joins branch
 * and hash.
 */
namespace EVDELIA
{
  public static class VersionInfo
  {
    public static string BUILD_NUMBER = "44";
    public static string BUILD_HOST = "ci-machine.example";
    public static string BUILD_DATE = "2016-11-04 17:16";
    public static string BUILD_INFO = "ci-machine.example 2016-11-04 17:16";
    public static string GIT_BRANCH = "release/0.4.1";
    public static string GIT_HASH = "219dbf7";
    public static string GIT_MODIFIED = "False";
    public static string GIT_INFO = "release/0.4.1 219dbf7";
    public static string VERSION = "0.4.1";
  }
}
