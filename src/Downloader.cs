/*
 * Downloads a URL over HTTP straight to a file, outside the browser, and returns the saved file's
 * name. The name comes from the caller or else from the URL path. Characters not allowed in file
 * names are replaced, and a random name is used when nothing is left. The file is either
 * overwritten or created under the next free name. Download itself does not throw: a file-creation
 * failure returns the intended name, and any other error returns its message in angle brackets.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CefSharp;
using CefSharpShared.Net;

namespace CefSharpServer
{
    public static class Downloader
    {
        /// <summary>
        /// Only lets relative URLs be parsed; just the resulting path is used, never the host.
        /// </summary>
        private static readonly Uri SomeBaseUri = new Uri("http://canbeanything");
        private static readonly char[] IllegalChars = Path.GetInvalidFileNameChars();
        private static readonly Random Random = new Random();

        /// <summary>
        /// Builds a name of the given length from the 36 lowercase letters and digits.
        /// </summary>
        private static string RandomString(int length)
        {
            // Random is not thread-safe, so concurrent calls take turns.
            lock (Random)
                return new string(Enumerable.Repeat("abcdefghijklmnopqrstuvwxyz0123456789", length).Select(s => s[Random.Next(s.Length)]).ToArray());
        }

        public static FileStream CreateTargetFile(string downloadFolder, bool overwrite, string rawFileName)
        {
            // A null or empty folder means the current working directory.
            if (string.IsNullOrEmpty(downloadFolder))
            {
                downloadFolder = Directory.GetCurrentDirectory();
            }

            var fileName = GetSafeFilename(rawFileName);
            var fullName = Path.Combine(downloadFolder, fileName);

            FileStream stream;
            if (overwrite)
            {
                try
                {
                    stream = Utilities.FileUtils.CreateFileStream(fullName);
                }
                catch (IOException exception)
                {
                    // Wrapped so Download can still return the intended file name.
                    throw new CreateFileException(fullName, exception);
                }
            }
            else
            {
                // Without overwrite a free name is chosen, so an existing file is kept.
                stream = Utilities.FileUtils.CreateNextAvailableFileStream(fullName);
            }

            return stream;
        }

        private static FileStream CreateTargetFile(string url, string downloadFolder, string suggestedFileName, bool overwrite)
        {
            // A name from the caller wins; otherwise the last segment of the URL path is used.
            var rawFileName = string.IsNullOrEmpty(suggestedFileName) ? GetFileNameFromUrl(url) : suggestedFileName;
            return CreateTargetFile(downloadFolder, overwrite, rawFileName);
        }

        private static string GetSafeFilename(string filename)
        {
            // Each invalid character becomes an underscore: on Windows "a:b?.txt" gives
            // "a_b_.txt". Null is treated as empty.
            var badPartRemoved = string.Join("_", (filename ?? "").Split(IllegalChars)).Trim();
            // When no name is left, 12 random characters are used, with no extension.
            var realFileName = badPartRemoved == "" ? RandomString(12) : badPartRemoved;
            // Over-long names keep their last 240 characters, so the extension survives: a
            // 300-character name loses its first 60.
            return realFileName.Length <= 240 ? realFileName : realFileName.Substring(realFileName.Length - 240);
        }

        private static string GetFileNameFromUrl(string url)
        {
            try
            {
                // A relative URL such as "files/x.pdf" is resolved against the base, giving the
                // path "/files/x.pdf" and the name "x.pdf".
                if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
                {
                    uri = new Uri(SomeBaseUri, url);
                }
                return Path.GetFileName(uri.LocalPath);
            }
            catch
            {
                // Null here is turned into a random name by GetSafeFilename.
                return null;
            }
        }

        public static async Task<string> Download(string url, string targetFolder, string targetFile, bool overwrite, System.Collections.Generic.Dictionary<string, string> headers, System.Collections.Generic.IReadOnlyList<CefSharp.Cookie> cookies, int timeout, CefSharpShared.ProxyInfo proxy)
        {
            try
            {
                var request = HttpRequest.CreateWebRequest(url, "GET", headers, null, timeout, false, proxy);
                // Gzip and deflate bodies are decoded while read, so the file holds the
                // decompressed bytes.
                request.AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip;
                if (cookies != null)
                {
                    var container = new CookieContainer();
                    foreach (var cookie in cookies)
                    {
                        // Only name, value, path and domain are copied from each browser cookie.
                        container.Add(new System.Net.Cookie(cookie.Name, cookie.Value, cookie.Path, cookie.Domain));
                    }
                    request.CookieContainer = container;
                }

                // The file is created only after a response arrives, so a failed request creates
                // no file.
                using (WebResponse response = await request.GetResponseAsync())
                using (FileStream writer = CreateTargetFile(url, targetFolder, targetFile, overwrite))
                {
                    using (var reader = response.GetResponseStream())
                    {
                        await reader.CopyToAsync(writer);
                    }
                    // writer.Name is the full path; only the file name is returned, which differs
                    // from the request when a free name was chosen.
                    return Path.GetFileName(writer.Name);
                }
            }
            catch(CreateFileException e)
            {
                // we still need the destination file name
                // this also indicates that the download has been 'handled'.
                return Path.GetFileName(e.Path);
            }
            catch (Exception e)
            {
                // GetSafeFilename replaces angle brackets on Windows, so there no returned file
                // name contains them.
                return "<" + e.Message + ">";
            }
        }
    }
}
