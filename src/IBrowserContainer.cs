/*
 * Contracts for an object that creates and owns CefSharp browsers and exposes their shared
 * context, a scraping browser and a size, plus an enum for wait outcomes.
 */
using System;
using System.Threading.Tasks;
using CefSharp;
using CefSharpShared;

namespace CefSharpServer
{
  public interface IBrowserContext
  {
    ILambdaEvaluator LambdaEvaluator { get; }
  }

  public interface IBrowserContainer: IDisposable
  {
    IBrowserContext BrowserContext { get; }

    Task InitializeBrowser();

    IScrapingBrowser ScrapingBrowser { get; }

    IWebBrowser CreateBrowser(string blankUrl, RequestContext reqContext);

    System.Drawing.Size BrowserSize { get; set; }
  }


  public enum WaitResult
  {
    NoWait,
    Complete,
    TimeOut
  }
}
