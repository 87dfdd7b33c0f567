/*
 * Caches a browser version string in an XML file with an expiry time, falling back to a built-in
 * default when the file is missing or unreadable. GetLatestVersion returns the cached value at
 * once and, if it has expired, starts a background fetch of the published JSON version list. The
 * fetch picks the stable win64 entry and saves it with a new expiry ten days out. The HasUpdated
 * flag, guarded by a lock, limits this to one refresh per process, and fetch failures are
 * swallowed so the old file stays in place.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Utilities;

namespace CefSharpServer.Utils
{
  public class ChromeVersion
  {
    public class SavedData
    {
      public string Version { get; set; }
      public DateTime Expiration { get; set; }

      /// <summary>
      /// Compares local current time, so a default record counts as expired once its built-in
      /// expiry passes, which triggers a refresh.
      /// </summary>
      public bool HasExpired => DateTime.Now > Expiration;

      private static SavedData CreateDefault()
      {
        return new SavedData() { Version = DEFAULT_VERSION, Expiration = DateTime.Parse(DEFAULT_EXPIRATION) };
      }

      public static SavedData Load()
      {
        if (File.Exists(PATH))
        {
          try
          {
            // Any read or parse error falls through to the default rather than propagating.
            return SafeXmlSerializer.Deserialize<SavedData>(PATH);
          }
          catch
          {
          }
        }
        return CreateDefault();
      }

      public void Save()
      {
        SafeXmlSerializer.Serialize(this, PATH);
      }

      public static SavedData Create(string version)
      {
        return new SavedData()
        {
          Version = version,
          Expiration = DateTime.Now.AddDays(UPDATE_DAYS)
        };
      }

      /// <summary>
      /// The flag is set inside the lock before the task starts, so concurrent callers cannot
      /// launch a second fetch; it is never reset, so a failed fetch is not retried in this
      /// process.
      /// </summary>
      public static void DoUpdateVersion()
      {
        lock(Locker)
        {
          if(!HasUpdated)
          {
            HasUpdated = true;
            // The task is not awaited, so the caller returns before the fetch finishes.
            Tasks.Forget(Task.Run(async () =>
            {
              try
              {
                var onlineVersion = await GetLatestVersionOnline();
                // A blank result leaves the file unchanged, keeping the old or default version.
                if(!string.IsNullOrWhiteSpace(onlineVersion))
                  Create(onlineVersion).Save();
              }
              catch
              {
              }
            }));
          }
        }
      }

      public static void UpdateVersionIfNeeded()
      {
        if(Load().HasExpired)
          DoUpdateVersion();
      }

      private static readonly object Locker = new object();

      private static bool HasUpdated = false;
    }

    public static string GetLatestVersion()
    {
      var data = SavedData.Load();
      // An expired record still yields its old Version here; the refreshed value is only seen by a
      // later call after the save completes.
      if(data.HasExpired)
        SavedData.DoUpdateVersion();
      return data.Version;
    }

    private static readonly object Locker = new object();

    public static string CHROME_VERSION_URL = "http://omahaproxy.appspot.com/all.json";
    private const int TIMEOUT_SEC = 20;
    private const string PATH = "chrome_version.xml";
    private const int UPDATE_DAYS = 10;

    private const string DEFAULT_VERSION = "72.0.3626.121";
    private const string DEFAULT_EXPIRATION = "2019-03-22T00:03:01.0754234-05:00";

    private static async Task<List<OsVersions>> GetChromeData()
    {
      using(var client = new HttpClient())
      {
        // A timeout throws inside the background task, where DoUpdateVersion's catch swallows it.
        client.Timeout = TimeSpan.FromSeconds(TIMEOUT_SEC);
        var jsonResponse = await client.GetStringAsync(CHROME_VERSION_URL);
        return JsonConvert.DeserializeObject<List<OsVersions>>(jsonResponse);
      }
    }

    private class OsVersions
    {
      [JsonProperty("os", NullValueHandling = NullValueHandling.Ignore)]
      public string Os { get; set; }

      [JsonProperty("versions", NullValueHandling = NullValueHandling.Ignore)]
      public Version[] Versions { get; set; }
    }

    private class Version
    {
      [JsonProperty("current_version", NullValueHandling = NullValueHandling.Ignore)]
      public string CurrentVersion { get; set; }

      [JsonProperty("channel", NullValueHandling = NullValueHandling.Ignore)]
      public string Channel { get; set; }
    }


    private static async Task<string> GetLatestVersionOnline()
    {
      var data = await GetChromeData();
      // Takes the first entry whose os is win64, then within its versions the first whose channel
      // is stable.
      var win = data.FirstOrDefault(v => v.Os == "win64");
      return win.Versions.FirstOrDefault(v => v.Channel == "stable").CurrentVersion;
    }

  }
}
