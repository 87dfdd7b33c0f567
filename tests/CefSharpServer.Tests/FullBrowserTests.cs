/*
 * Drives a FullBrowser control hosted in a shown form against stub browser objects. Each test gets
 * a new form, and the constructor pumps messages until Initialize finishes, so every test starts
 * on the start page. The tests click toolbar items and read the scripts recorded on the stub
 * frame. They also feed selection and preview notifications through the page's JS object, then
 * read the status text and data grid. One test switches the current frame to a child and back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CefSharp;
using Xunit;

namespace CefSharpServer.Tests
{
    public class FullBrowserTests : IDisposable
    {
        private readonly Form Form = new Form();
        private readonly FullBrowser Browser;
        /// <summary>
        /// Casts to the stub Frame so tests can read the scripts run in it.
        /// </summary>
        private Frame MainFrame => (Frame)Browser.ChromeBrowser.GetMainFrame();

        public FullBrowserTests()
        {
            TestHost.Start();
            Browser = new FullBrowser { Dock = DockStyle.Fill, HasProject = true };
            Form.Controls.Add(Browser);
            Form.Show();
            // Pumps messages until the initialize task completes instead of blocking with Wait.
            var initialize = Browser.ScrapingBrowser.Initialize("helium://start", null);
            TestHost.Pump(() => initialize.IsCompleted);
        }

        public void Dispose()
        {
            Form.Dispose();
        }

        private ToolStripItem Button(string name)
        {
            // Items sit on either the left or the right tool strip; the indexer gives null for an
            // absent name, and only then is the second strip searched.
            return Browser.ToolStrip.Items[name] ?? Browser.RightToolStrip.Items[name];
        }

        [Fact]
        public void ExpandButtonStartsCollapsed()
        {
            var expandButton = Button("expandButton");
            Assert.Equal("Expand", expandButton.Text);
            Assert.NotNull(expandButton.Image);

            expandButton.PerformClick();
            Assert.Equal("Collapse", expandButton.Text);
            Assert.True(Browser.BottomPanelExpanded);
        }

        [Fact]
        public void ToolbarButtonSendsItsCommandToTheCurrentFrame()
        {
            Button("selectingButton").PerformClick();
            Assert.Contains("window.___selecting = !window.___selecting;", MainFrame.Scripts);
        }

        [Fact]
        public void PageNotificationsSetTheButtonsStatusAndGrid()
        {
            var js = ((ScrapingBrowser)Browser.ScrapingBrowser).JSObject;
            Browser.TextTransformersProperty.Value = new Dictionary<string, Func<string, string>> { ["t"] = s => s.ToUpperInvariant(), ["bad"] = s => throw new Exception() };

            // The first call uses an id one past the main frame's, which is not the current frame;
            // the call for the main frame follows it.
            js.notifySelectingChanged(MainFrame.Identifier + 1, true);
            js.notifySelectingChanged(MainFrame.Identifier, true);
            TestHost.Pump(() => Browser.Selecting);
            Assert.True(Browser.SelectingButton.Checked);
            Assert.Equal("0 Elements Selected", Browser.StatusProperty.Value);
            Assert.False(Button("clearSelectionButton").Enabled);

            // The preview takes a count and three JSON objects that map column names to
            // per-element values. The last object is passed through the text transformers by name:
            // "t" uppercases its values, and "bad" throws.
            js.notifyPreviewChanged(MainFrame.Identifier, 2, "{\"b\":[\"b1\",\"b2\"],\"a\":[\"a1\",\"a2\"]}", "{\"f\":[\"f1\",\"f2\"]}", "{\"t\":[\"x\",\"y\"],\"bad\":[\"x\",\"y\"]}");
            TestHost.Pump(() => Browser.SelectionPreview != null);
            Assert.Equal("2 Elements Selected", Browser.StatusProperty.Value);
            Assert.True(Button("clearSelectionButton").Enabled);

            var grid = Browser.Controls.Find("dataGridView", true).OfType<DataGridView>().Single();
            // Columns come from the first object with keys sorted (a before b), then the second
            // object, then the transformed columns, also sorted (bad before t).
            Assert.Equal(new[] { "a", "b", "f", "bad", "t" }, grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText));
            // Row 1 is the second element: a2, b2 and f2, an empty cell where the throwing
            // transformer failed, and "y" uppercased to "Y".
            Assert.Equal(new object[] { "a2", "b2", "f2", "", "Y" }, grid.Rows[1].Cells.Cast<DataGridViewCell>().Select(c => c.Value));
        }

        [Fact]
        public void ClearTopElementSwitchesBackToTheMainFrame()
        {
            var child = ((CefSharp.Browser)Browser.ChromeBrowser.GetBrowser()).AddFrame("child", "about:blank", MainFrame);
            Browser.SetCurrentFrame(child).Wait();
            Assert.Equal(child.Identifier, Browser.CurrentFrameId);

            // Runs the reset script in the child frame and makes the main frame current again; the
            // last script run on the main frame turns selecting back on.
            Browser.ClearTopElement().Wait();
            Assert.Equal(MainFrame.Identifier, Browser.CurrentFrameId);
            Assert.Contains("window.___topElementPath = null; window.___selection.clear(); window.___selecting = false;", child.Scripts);
            Assert.Equal("window.___selecting = true;", MainFrame.Scripts.Last());
        }
    }
}
