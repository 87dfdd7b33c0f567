/*
 * Settings type that derives from CefSettingsBase, adds nothing and keeps the base defaults.
 */
using CefSharp;

namespace CefSharpServer
{
    public class HeliumCefSettings : CefSharp.CefSettingsBase
    {
        public HeliumCefSettings()
        {
        }
    }
}
