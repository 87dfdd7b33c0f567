// Stand-in for the Common Crawl index and data servers: a loopback server that indexes the WARC
// .gz files under its folder (<folder>/<crawl id>/*.warc.gz, one gzip member a record) and answers
// index queries (/<crawl id>-index?url=...&output=json, JSON lines) and byte-range reads of the
// files (/<crawl id>/<file>).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace Stubs
{
    public class CommonCrawlServer : LoopbackServer
    {
        private readonly string Folder;
        private readonly List<Dictionary<string, string>> Index = new List<Dictionary<string, string>>();

        public CommonCrawlServer(string folder)
        {
            Folder = folder;
            foreach (var path in Directory.GetFiles(folder, "*.warc.gz", SearchOption.AllDirectories))
            {
                var fileName = path.Substring(folder.Length).TrimStart('/', '\\').Replace('\\', '/');
                IndexFile(fileName.Split('/')[0], fileName, File.ReadAllBytes(path));
            }
        }

        /// <summary>
        /// Writes the pages as WARC response records, one gzip member each.
        /// </summary>
        public static void WriteWarc(string path, params (string Url, int Status, string StatusText, string ContentType, string Body)[] pages)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var file = File.Create(path))
            {
                foreach (var page in pages)
                {
                    var http = Encoding.UTF8.GetBytes($"HTTP/1.1 {page.Status} {page.StatusText}\r\nContent-Type: {page.ContentType}\r\n\r\n{page.Body}");
                    var warc = Encoding.UTF8.GetBytes($"WARC/1.0\r\nWARC-Type: response\r\nWARC-Target-URI: {page.Url}\r\nWARC-Date: {DateTime.UtcNow:yyyy-MM-ddTHH:mm:ssZ}\r\n" +
                        $"Content-Type: application/http; msgtype=response\r\nContent-Length: {http.Length}\r\n\r\n");
                    using (var gzip = new GZipStream(file, CompressionMode.Compress, true))
                    {
                        gzip.Write(warc, 0, warc.Length);
                        gzip.Write(http, 0, http.Length);
                        gzip.Write(new byte[] { 13, 10, 13, 10 }, 0, 4);
                    }
                }
            }
        }

        /// <summary>
        /// A gzip member ends where the next one's magic bytes begin; a candidate end counts when
        /// the member inflates to the size its last four bytes give.
        /// </summary>
        private void IndexFile(string crawlId, string fileName, byte[] bytes)
        {
            var ends = Enumerable.Range(1, Math.Max(0, bytes.Length - 3)).Where(i => bytes[i] == 0x1f && bytes[i + 1] == 0x8b && bytes[i + 2] == 8).Concat(new[] { bytes.Length });
            var start = 0;
            foreach (var end in ends)
            {
                var record = Inflate(bytes, start, end - start);
                if (record == null)
                    continue;

                var text = Encoding.UTF8.GetString(record);
                var http = Regex.Match(text, @"\r\n\r\nHTTP/\S+ (\d+)[^\r]*\r\n(?:(?!\r\n\r\n)[\s\S])*?Content-Type:\s*([^;\r]*)", RegexOptions.IgnoreCase);
                if (Regex.IsMatch(text, @"^WARC-Type:\s*response\r$", RegexOptions.Multiline) && http.Success)
                {
                    // Each entry holds only these fields; the public index's JSON lines also carry
                    // others, such as the capture timestamp and content digest.
                    Index.Add(new Dictionary<string, string>
                    {
                        ["url"] = Regex.Match(text, @"^WARC-Target-URI:\s*([^\r]*)", RegexOptions.Multiline).Groups[1].Value,
                        ["mime"] = http.Groups[2].Value.Trim(),
                        ["status"] = http.Groups[1].Value,
                        ["crawl"] = crawlId,
                        ["filename"] = fileName,
                        ["offset"] = start.ToString(),
                        ["length"] = (end - start).ToString(),
                    });
                }
                start = end;
            }
        }

        private static byte[] Inflate(byte[] bytes, int offset, int length)
        {
            try
            {
                using (var gzip = new GZipStream(new MemoryStream(bytes, offset, length), CompressionMode.Decompress))
                using (var output = new MemoryStream())
                {
                    gzip.CopyTo(output);
                    return output.Length == BitConverter.ToUInt32(bytes, offset + length - 4) ? output.ToArray() : null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        protected override void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            var path = Uri.UnescapeDataString(request.Url.AbsolutePath.TrimStart('/'));
            if (path.EndsWith("-index"))
            {
                var crawlId = path.Substring(0, path.Length - "-index".Length);
                // Captures match only on the exact URL string; the public index canonicalizes URLs
                // and also offers prefix and domain matches.
                var captures = Index.Where(c => c["crawl"] == crawlId && c["url"] == request.QueryString["url"]).ToList();
                response.StatusCode = captures.Count > 0 ? 200 : 404;
                // With no capture the reply is a 404 with an empty body, where the public index
                // sends a JSON error message.
                Write(response, Encoding.UTF8.GetBytes(string.Concat(captures.Select(c => JsonConvert.SerializeObject(c) + "\n"))));
                return;
            }

            var file = Path.Combine(Folder, path);
            if (path.Contains("..") || !File.Exists(file))
            {
                response.StatusCode = 404;
                return;
            }

            var bytes = File.ReadAllBytes(file);
            // Only a closed range such as bytes=0-99 is honored; any other Range header gets the
            // whole file with status 200, unlike the public data servers, which also accept
            // open-ended ranges.
            var range = Regex.Match(request.Headers["Range"] ?? "", @"^bytes=(\d+)-(\d+)$");
            if (range.Success)
            {
                var first = int.Parse(range.Groups[1].Value);
                var last = Math.Min(int.Parse(range.Groups[2].Value), bytes.Length - 1);
                response.StatusCode = 206;
                response.AddHeader("Content-Range", $"bytes {first}-{last}/{bytes.Length}");
                bytes = bytes.Skip(first).Take(last - first + 1).ToArray();
            }
            Write(response, bytes);
        }
    }
}
