/*
 * Covers the helium scheme handler and several small helpers without a live page. Serve runs a
 * helium request through a new factory and returns the response, redirect and body. The other
 * tests check scheme registration on settings and request contexts, and key pre-handling in
 * FullBrowser. They also check command-line argument parsing, bitmap encoding and cropping, and
 * stub frame children and equality.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CefSharp;
using CefSharpShared.Utils;
using Xunit;

namespace CefSharpServer.Tests
{
    public class SchemeAndUtilityTests
    {
        private static (Response Response, string RedirectUrl, string Body) Serve(string url)
        {
            // A new factory for each call; TestHost.Read drives the handler and collects its
            // result.
            return TestHost.Read(new SchemeHandlerFactory().Create(null, null, "helium", new Request { Url = url }), null);
        }

        [Fact]
        public void SchemeHandlerServesPixelErrorAndStartPages()
        {
            var pixel = Serve("helium://pixel");
            Assert.Equal(200, pixel.Response.StatusCode);
            Assert.Contains("PNG", pixel.Body);
            // Reads the pixel handler directly: after opening, Skip(8) skips 8 bytes, and the next
            // Read writes 59 bytes whose bytes 4 to 7 read "IHDR".
            var skipping = new FakeImageResourceHandler();
            var rest = new byte[1024];
            skipping.Open(null, out _, new Callback());
            Assert.Equal((true, 8L, true, 59, "IHDR"), (skipping.Skip(8, out var skipped, null), skipped,
                skipping.Read(new MemoryStream(rest), out var read, new Callback()), read, System.Text.Encoding.ASCII.GetString(rest, 4, 4)));

            // The url parameter is percent-decoded and then HTML-encoded in the page, so "&"
            // appears as "&amp;"; code and msg show as "Missing (404)".
            var error = Serve("helium://error?url=http%3A%2F%2Fexample.com%2F%3Fa%3D1%26b%3D2&code=404&msg=Missing");
            Assert.Contains("Could not load <span class=\"link\">http://example.com/?a=1&amp;b=2</span>", error.Body);
            Assert.Contains("Missing (404)", error.Body);

            Assert.Contains("<title>Starting Page</title>", Serve("helium://start").Body);
        }

        [Fact]
        public void SchemeHandlerServesCustomFoldersOnly()
        {
            var folder = TestHost.NewFolder();
            File.WriteAllText(Path.Combine(folder, "index.html"), "<p>custom</p>");
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "docs")).FullName, "read me.txt"), "escaped");
            var outside = Path.Combine(TestHost.NewFolder(), "secret.txt");
            File.WriteAllText(outside, "secret");
            var name = Path.GetFileName(folder);
            SchemeHandlerFactory.RegisterCustomPath(name, folder);

            var page = Serve($"helium://custom/{name}/index.html");
            // The .html file comes back as text/html with Cache-Control no-cache. In the next path
            // the percent-encoded space is decoded to find the file.
            Assert.Equal(("<p>custom</p>", "text/html", "no-cache"), (page.Body, page.Response.MimeType, page.Response.Headers["Cache-Control"]));
            Assert.Equal("escaped", Serve($"helium://custom/{name}/docs/read%20me.txt").Body);
            // A path to a file outside the registered folder is not served; the start page comes
            // back instead.
            Assert.Contains("Starting Page", Serve($"helium://custom/{name}/{outside}").Body);
        }

        [Fact]
        public void SchemeHandlersRegisterOnSettingsAndRequestContexts()
        {
            var factory = new SchemeHandlerFactory();
            var settings = new HeliumCefSettings();
            // Registering on settings adds a single custom scheme named helium with this factory.
            factory.Register(settings);
            Assert.Equal(("helium", factory), (settings.CefCustomSchemes.Single().SchemeName, settings.CefCustomSchemes.Single().SchemeHandlerFactory));

            var context = new RequestContext();
            // On a request context the helium factory and the crawl factory together fill crawl,
            // helium, http and https. Every entry then belongs to the crawl factory, including
            // helium.
            factory.Register(context);
            var crawl = new CrawlSchemeHandlerFactory();
            crawl.Register(context);
            Assert.Equal(new[] { "crawl", "helium", "http", "https" }, context.SchemeHandlerFactories.Keys.OrderBy(k => k));
            Assert.All(context.SchemeHandlerFactories.Values, f => Assert.Same(crawl, f));
        }

        [Fact]
        public void KeyboardHandlerHandsKeysToTheControl()
        {
            TestHost.Start();
            using (var form = new Form())
            {
                var browser = new FullBrowser();
                form.Controls.Add(browser);
                form.Show();
                var initialize = browser.ScrapingBrowser.Initialize("helium://start", null);
                TestHost.Pump(() => initialize.IsCompleted);
                // Marks only F5 as an input key for the control.
                browser.ChromeBrowser.PreviewKeyDown += (s, e) => e.IsInputKey = e.KeyCode == Keys.F5;

                bool PreKey(Keys key, out bool isShortcut)
                {
                    var shortcut = false;
                    // Calls OnPreKeyEvent as for a raw key down. It returns false for both keys,
                    // and only F5, marked as an input key above, comes back flagged as a shortcut.
                    var result = browser.ChromeBrowser.KeyboardHandler.OnPreKeyEvent(browser.ChromeBrowser, null, KeyType.RawKeyDown, (int)key, 0, CefEventFlags.None, false, ref shortcut);
                    isShortcut = shortcut;
                    return result;
                }

                Assert.False(PreKey(Keys.F5, out var f5Shortcut));
                Assert.True(f5Shortcut);
                Assert.False(PreKey(Keys.Tab, out var tabShortcut) || tabShortcut);
            }
        }

        [Fact]
        public void ArgumentsParseSwitchesAndValues()
        {
            // Switches may start with -, -- or /. A value follows after = or :, or comes as the
            // next argument, and only the first : splits, giving x:y. Quotes are stripped, and a
            // switch followed by another switch or by nothing reads "true". A repeated switch
            // keeps its first value.
            var arguments = new Arguments(new[] { "-a", "1", "--b=two", "/c:x:y", "-d", "'quoted value'", "-flag", "-e", "\"q\"", "-a", "2", "stray", "-last" });

            Assert.Equal(new[] { "1", "two", "x:y", "quoted value", "true", "q", "true" }, new[] { "a", "b", "c", "d", "flag", "e", "last" }.Select(n => arguments[n]));
            // GetTyped converts the value and returns false for a missing switch. It throws
            // FormatException when the text cannot be converted.
            Assert.True(arguments.GetTyped<int>("a", out var a) && a == 1);
            Assert.False(arguments.GetTyped<int>("missing", out _) || arguments.GetBoolean("missing"));
            Assert.Throws<FormatException>(() => arguments.GetTyped<int>("b", out _));
        }

        [Fact]
        public void BitmapsAreEncodedAndCropped()
        {
            var original = new Bitmap(10, 10);
            original.SetPixel(3, 4, Color.Red);

            // ToBase64 encodes the bitmap; the decoded bytes must start with a fixed four-byte
            // header.
            var png = Convert.FromBase64String(original.ToBase64());
            Assert.Equal(new byte[] { 137, 80, 78, 71 }, png.Take(4));

            // The crop rectangle starts at (2, 3), so the red pixel at (3, 4) lands at (1, 1).
            var cropped = new CroppedBitmap(original, new Rectangle(2, 3, 4, 4));
            Assert.Equal(new Size(4, 4), cropped.Bitmap.Size);
            Assert.Equal(Color.Red.ToArgb(), cropped.Bitmap.GetPixel(1, 1).ToArgb());
            // A second Dispose is allowed. Disposing the cropped bitmap also disposes the
            // original, whose Width then throws ArgumentException.
            cropped.Dispose();
            cropped.Dispose();
            Assert.Throws<ArgumentException>(() => original.Width);

            // PlainBitmap also accepts a second Dispose.
            var plain = new PlainBitmap(new Bitmap(2, 2));
            plain.Dispose();
            plain.Dispose();
        }

        [Fact]
        public void FrameChildrenAndEquality()
        {
            var browser = new CefSharp.Browser("helium://start");
            var main = browser.MainFrame;
            var first = browser.AddFrame("first", "about:blank", main);
            browser.AddFrame("grandchild", "about:blank", first);
            var second = browser.AddFrame("second", "about:blank", main);
            // The third frame's parent is a new Frame object with the main frame's identifier, so
            // children are matched by identifier, not by reference.
            var third = browser.AddFrame("third", "about:blank", new CefSharp.Frame(browser, main.Identifier, "", main.Url, null));

            // Children lists only direct children, in the order added, and leaves the grandchild
            // out.
            var children = main.Children();
            Assert.Equal(3, children.Count);
            Assert.Equal(new IFrame[] { first, second, third }, children);

            // FrameEquals is true for two null frames and false against null or a different frame.
            // Once a frame is invalid it is false even against itself.
            Assert.True(first.FrameEquals(browser.GetFrame(first.Identifier)));
            Assert.True(((IFrame)null).FrameEquals(null));
            Assert.False(first.FrameEquals(null) || first.FrameEquals(second));
            first.IsValid = false;
            Assert.False(first.FrameEquals(first));
        }
    }
}
