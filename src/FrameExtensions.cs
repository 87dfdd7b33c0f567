/*
 * Helpers for CEF frames. Children are found by scanning every frame of the browser and comparing
 * each frame's parent by identifier. Script evaluation takes its timeout in milliseconds.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CefSharp;
using Utilities;

namespace CefSharpServer
{
    public static class FrameExtensions
    {
        public static IEnumerable<IFrame> EnumerateChildren(this IFrame parent)
        {
            var browser = parent.Browser;
            // Enumeration is lazy and rescans all frames on each pass, so the cost grows with the
            // total frame count.
            foreach (var frameId in browser.GetFrameIdentifiers())
            {
                var frame = browser.GetFrame(frameId);
                // Compared by identifier, as each lookup gives a new wrapper for the same frame.
                if (frame.Parent.FrameEquals(parent))
                {
                    yield return frame;
                }
            }
        }

        public static ICountable<IFrame> Children(this IFrame parent)
        {
            return parent.EnumerateChildren().ToCountable();
        }

        /// <summary>
        /// Two nulls are equal, while an invalid frame equals nothing, not even itself.
        /// </summary>
        public static bool FrameEquals(this IFrame left, IFrame right)
        {
            if (left == null)
            {
                return right == null;
            }
            if (right == null)
            {
                return false;
            }
            return left.IsValid && right.IsValid && left.Identifier == right.Identifier;
        }

        /// <summary>
        /// The timeout is in milliseconds, so the default of 30000 is 30 seconds.
        /// </summary>
        public static Task<JavascriptResponse> EvaluateJavaScript(this IFrame frame, string script, int timeout = 30000)
        {
            return frame.EvaluateScriptAsync(script, TimeSpan.FromMilliseconds(timeout));
        }
    }
}
