using System.Windows.Forms;
using Xunit;

namespace CefSharpServer.Tests
{
    public class FullBrowserTests
    {
        public FullBrowserTests()
        {
            TestHost.Start();
        }

        [Fact]
        public void ExpandButtonStartsCollapsed()
        {
            using (var browser = new FullBrowser())
            {
                var expandButton = browser.ToolStrip.Items["expandButton"];
                Assert.Equal("Expand", expandButton.Text);
                Assert.NotNull(expandButton.Image);
            }
        }
    }
}
