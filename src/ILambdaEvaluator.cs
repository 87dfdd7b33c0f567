/*
 * Evaluates code strings and coordinates holding, releasing browsers and quitting.
 */
namespace CefSharpServer
{
  public interface ILambdaEvaluator
  {
    string Evaluate(string code);

    bool HoldBrowsers();
    void ReleaseBrowsers();

    bool MustQuit();
  }
}
