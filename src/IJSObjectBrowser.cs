/*
 * Contract for a browser wrapper that scripts pages by frame id (running JavaScript, pressing
 * keys, focusing frames), captures base64 screenshots and logs, alongside its shared context and
 * size.
 */
using System.Threading.Tasks;
using CefSharp;
using CefSharpShared;
using Utilities;

namespace CefSharpServer
{
  public interface IJSObjectBrowser: IThreadLogger
  {
    IBrowserContext BrowserContext { get; }

    IWebBrowser WebBrowser { get; }

    System.Drawing.Size BrowserSize { get; set; }

    ProxyInfo GetNonBrowserProxy();

    void InternalDebugLog(string msg);

    string GetDynamicInjectUpdateCode();

    string GetScreenshotBase64();

    Task<JavaScriptResult> RunScript(long frameId, string script);

    void DoPressKey(long frameId, int key);
    void DoFocusFrame(long frameId);
  }
}
