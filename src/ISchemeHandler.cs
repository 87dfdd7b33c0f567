/*
 * A CefSharp scheme handler factory that registers either globally or per request context.
 */
using CefSharp;

namespace CefSharpServer
{
  public interface ISchemeHandler: ISchemeHandlerFactory
  {
    void Register(CefSettingsBase cefSettings);
    void Register(RequestContext reqContext);

    bool CanHandleRequest(IRequest request);
  }
}
