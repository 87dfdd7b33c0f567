/*
 * Hosts a Chromium browser in the top pane of a split container and shows a grid of selection
 * preview data in the bottom pane. Selection mode and preview updates come in as events from
 * ScrapingBrowser.JSObject. They are marshalled to the UI thread, dropped unless they come from
 * the current frame, and stored in observable properties. Subscriptions set up in the constructor
 * derive button states, the status text and the grid rows from those properties. Toolbar actions
 * work by evaluating JavaScript against window globals in the current frame. Callers must run
 * CreateBrowser once, then InitializeBrowser, which docks the browser and waits for its first
 * initialization event.
 */
using CefSharp;
using CefSharp.WinForms;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Utilities;
using WinForms;

namespace CefSharpServer
{
    public partial class FullBrowser : UserControl, IBrowserContainer
    {
        /// <summary>
        /// Values are used as indexes into dynamicImages, so their order must match the image list,
        /// where the designer names index 0 expand.png and index 1 collapse.png.
        /// </summary>
        enum DynamicImages
        {
            Expand,
            Collapse
        }

        public ScrapingBrowser ScrapingBrowser { get; }
        CefSharpShared.IScrapingBrowser IBrowserContainer.ScrapingBrowser => ScrapingBrowser;
        public ChromiumWebBrowser ChromeBrowser { get; private set; }
        /// <summary>
        /// Completed once, with true, by the first IsBrowserInitializedChanged event; both
        /// WaitForInitialized and InitializeBrowser wait on this task.
        /// </summary>
        private readonly TaskCompletionSource<bool> InitializedTaskSource = new TaskCompletionSource<bool>();
        /// <summary>
        /// Only drives whether the selecting button is enabled, through a subscription in the
        /// constructor.
        /// </summary>
        private readonly IProperty<bool> HasProjectProperty = Property.FromValue(false);
        public bool Selecting => SelectingProperty.Value;
        private readonly IProperty<bool> SelectingProperty;
        public PreviewChangedEventArgs SelectionPreview => SelectionPreviewProperty.Value;
        private readonly IProperty<PreviewChangedEventArgs> SelectionPreviewProperty;
        public Task WaitForInitialized => InitializedTaskSource.Task;
        public bool HasProject
        {
            get => HasProjectProperty.Value;
            set => HasProjectProperty.Value = value;
        }

        public readonly IProperty<bool> BottomPanelExpandedProperty;
        public bool BottomPanelExpanded
        {
            get => BottomPanelExpandedProperty.Value;
            set => BottomPanelExpandedProperty.Value = value;
        }
        public readonly IProperty<string> StatusProperty;

        public readonly IProperty<IReadOnlyDictionary<string, Func<string, string>>> TextTransformersProperty;

        public ToolStrip ToolStrip => toolStrip;
        public ToolStrip RightToolStrip => rightToolStrip;
        public ToolStripButton SelectingButton => selectingButton;

        public IBrowserContext BrowserContext { get; set; }

        /// <summary>
        /// The getter needs CreateBrowser to have run first. Assignments are discarded, because the
        /// browser's size comes from filling browserPanel.
        /// </summary>
        public Size BrowserSize
        {
            get => ChromeBrowser.Size;
            set { }
        }

        public IFrame CurrentFrame => GetCurrentFrame();
        /// <summary>
        /// Gives -1 when there is no frame to report.
        /// </summary>
        public long CurrentFrameId => CurrentFrame?.Identifier ?? -1;
        /// <summary>
        /// A null or no-longer-valid value makes GetCurrentFrame fall back to the main frame.
        /// </summary>
        private IFrame _CurrentFrame;

        /// <summary>
        /// Holds the property subscriptions made in the constructor; FullBrowser_Disposed releases
        /// them together.
        /// </summary>
        private readonly DisposableSet Disposables = new DisposableSet();

        public FullBrowser()
        {
            InitializeComponent();

            toolStrip.Renderer = FlatToolStripRenderer.Instance;
            rightToolStrip.Renderer = FlatToolStripRenderer.Instance;

            TextTransformersProperty = Property.FromValue<IReadOnlyDictionary<string, Func<string, string>>>(null);
            StatusProperty = Property.FromValue<string>(null);

            ScrapingBrowser = new ScrapingBrowser(this);

            // Stops the top pane from shrinking below the height of its bottom-docked toolbar.
            splitContainer.Panel1MinSize = toolStrip.Height;

            // The callback acts only when the value really changes. It stores the value first,
            // then updates the button icon, the button text and the collapsed state of the bottom
            // pane, and notifies last. For example, setting true gives image index 1 and the text
            // "Collapse".
            BottomPanelExpandedProperty = Property.FromValue(true, data =>
            {
                if (data.CurrentValue != data.DesiredValue)
                {
                    data.Set();
                    expandButton.Image = dynamicImages.Images[data.DesiredValue ? ((int)DynamicImages.Collapse) : ((int)DynamicImages.Expand)];
                    expandButton.Text = data.DesiredValue ? "Collapse" : "Expand";
                    splitContainer.Panel2Collapsed = !data.DesiredValue;
                    data.Notify();
                }
            });

            SelectingProperty = Property.FromValue(false);

            SelectionPreviewProperty = Property.FromValue<PreviewChangedEventArgs>(null);

            Disposables.AddRange(
                PropertySource.Subscribe(HasProjectProperty, has =>
                {
                    selectingButton.Enabled = has;
                }),
                PropertySource.MergeSubscribe(SelectingProperty, SelectionPreviewProperty, (selecting, preview) =>
                {
                    // A null preview counts as zero elements. Clear, navigation, similar-element
                    // and top-element buttons need selection mode plus at least one element, while
                    // list detection needs only selection mode. The status reads "1 Element
                    // Selected" for one element, "3 Elements Selected" for three, and is empty
                    // outside selection mode.
                    var count = preview?.ElementCount ?? 0;
                    clearSelectionButton.Enabled = selecting && count > 0;
                    selectParentButton.Enabled = selecting && count > 0;
                    selectFirstChildButton.Enabled = selecting && count > 0;
                    selectPreviousSiblingButton.Enabled = selecting && count > 0;
                    selectNextSiblingButton.Enabled = selecting && count > 0;
                    selectFloorsButton.Enabled = selecting;
                    selectSimilarsButton.Enabled = selecting && count > 0;
                    setAsTopElementButton.Enabled = selecting && count > 0;
                    StatusProperty.Value = selecting ? $"{count} Element{(count != 1 ? "s" : "")} Selected" : "";
                }),
                PropertySource.Subscribe(SelectingProperty, selecting =>
                {
                    // The clear-top-element button depends on selection mode alone, whatever the
                    // element count.
                    selectingButton.Checked = selecting;
                    setAsTopElementButton.Enabled = selecting;
                    clearTopElementButton.Enabled = selecting;
                }),
                PropertySource.MergeSubscribe(SelectionPreviewProperty, TextTransformersProperty, (e, transformers) =>
                {
                    // A null preview leaves the previous grid contents in place instead of
                    // clearing them.
                    if (e == null)
                    {
                        return;
                    }

                    dataGridView.Rows.Clear();
                    dataGridView.Columns.Clear();
                    // The grid has already been cleared here, so it stays empty when the preview
                    // has no extractors, filters or transform sources.
                    if (e.Extractors.Count > 0 || e.Filters.Count > 0 || e.TransformSources.Count > 0)
                    {
                        var extractors = e.Extractors.Keys.OrderBy(k => k).ToList();
                        var filters = e.Filters.Keys.OrderBy(k => k).ToList();
                        var transforms = e.TransformSources.Keys.OrderBy(k => k).ToList();

                        // Applies the transformer registered under the column name to that
                        // element's source value. A missing dictionary, a missing key, a null
                        // result and a thrown exception all yield an empty cell.
                        string DoTransform(string name, string input)
                        {
                            try
                            {
                                if ((transformers != null) && transformers.TryGetValue(name, out var transformer))
                                {
                                    return transformer(input) ?? "";
                                }
                            }
                            catch
                            {
                            }

                            return "";
                        }

                        int i = 0;
                        foreach (var header in extractors.Concat(filters).Concat(transforms))
                        {
                            // The pre-increment names columns c1, c2 and so on, and uses the
                            // sorted key as the header text.
                            dataGridView.Columns.Add("c" + ++i, header);
                        }

                        // Builds one row per element, with cell order matching the column order:
                        // extractors, then filters, then transforms, each sorted by key. For
                        // example, extractors {b, a}, filter {f} and ElementCount 2 give columns
                        // a, b, f, and row 0 is Extractors["a"][0], Extractors["b"][0],
                        // Filters["f"][0]. Each list must hold at least ElementCount values.
                        for (i = 0; i < e.ElementCount; ++i)
                        {
                            dataGridView.Rows.Add(extractors.Select(ex => e.Extractors[ex][i]).Concat(filters.Select(f => e.Filters[f][i])).Concat(transforms.Select(t => DoTransform(t, e.TransformSources[t][i]))).ToArray());
                        }
                    }
                }));

            // The property starts at true, so this assignment runs the change callback, which
            // collapses the bottom pane and shows the expand icon.
            BottomPanelExpanded = false;

            selectingButton.Image = Properties.Resources.selection_blue;
            clearSelectionButton.Image = Properties.Resources.cross_red;
            selectParentButton.Image = Properties.Resources.arrow_turn_up_gray;
            selectFirstChildButton.Image = Properties.Resources.arrow_turn_down_gray;
            selectPreviousSiblingButton.Image = Properties.Resources.arrow_up_gray;
            selectNextSiblingButton.Image = Properties.Resources.arrow_down_gray;
            selectFloorsButton.Image = Properties.Resources.edit_list_blue;
            selectSimilarsButton.Image = Properties.Resources.select_similar;
            setAsTopElementButton.Image = Properties.Resources.node_select;
            clearTopElementButton.Image = Properties.Resources.node_deselect;

            // The designer set text-only display; switching to image-only happens after the images
            // are assigned above.
            expandButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            selectingButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            clearSelectionButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            selectParentButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            selectFirstChildButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            selectPreviousSiblingButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            selectNextSiblingButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            selectFloorsButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            selectSimilarsButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            setAsTopElementButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            clearTopElementButton.DisplayStyle = ToolStripItemDisplayStyle.Image;

            // JS object events are attached and detached with the window handle, so no UI
            // marshalling is attempted while no handle exists.
            HandleCreated += FullBrowser_HandleCreated;
            HandleDestroyed += FullBrowser_HandleDestroyed;
            Disposed += FullBrowser_Disposed;
        }
        /// <summary>
        /// Can be called only once; a second call throws. A null request context keeps the
        /// browser's default. The browser is not placed on the form here; InitializeBrowser does
        /// that later.
        /// </summary>
        public IWebBrowser CreateBrowser(string blankUrl, RequestContext reqContext)
        {
            if (ChromeBrowser != null)
            {
                throw new InvalidOperationException("Browser was already created.");
            }

            ChromeBrowser = new ChromiumWebBrowser(blankUrl);

            if (reqContext != null)
            {
                ChromeBrowser.RequestContext = reqContext;
            }

            ChromeBrowser.IsBrowserInitializedChanged += ChromeBrowser_IsBrowserInitializedChanged;
            ChromeBrowser.AddressChanged += ChromeBrowser_AddressChanged;
            ChromeBrowser.TitleChanged += ChromeBrowser_TitleChanged;
            ChromeBrowser.LoadingStateChanged += ChromeBrowser_LoadingStateChanged;

            return ChromeBrowser;
        }

        private void ChromeBrowser_LoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
            LoadingStateChanged?.Invoke(this, e);
        }

        private void ChromeBrowser_TitleChanged(object sender, TitleChangedEventArgs e)
        {
            TitleChanged?.Invoke(this, e);
        }

        private void ChromeBrowser_AddressChanged(object sender, AddressChangedEventArgs e)
        {
            AddressChanged?.Invoke(this, e);
        }

        private void ChromeBrowser_IsBrowserInitializedChanged(object sender, EventArgs e)
        {
            // Unsubscribing means only the first change completes the task; TrySetResult would
            // also ignore a second completion.
            ChromeBrowser.IsBrowserInitializedChanged -= ChromeBrowser_IsBrowserInitializedChanged;
            InitializedTaskSource.TrySetResult(true);
        }

        /// <summary>
        /// Requires CreateBrowser to have run first. The browser is docked into browserPanel and
        /// given a KeyboardHandler before the method waits for initialization.
        /// </summary>
        public async Task InitializeBrowser()
        {
            ChromeBrowser.Dock = DockStyle.Fill;
            browserPanel.Controls.Add(ChromeBrowser);
            ChromeBrowser.KeyboardHandler = new KeyboardHandler();

            await InitializedTaskSource.Task;
        }

        private void FullBrowser_Disposed(object sender, EventArgs e)
        {
            Disposables.Dispose();
        }

        private void FullBrowser_HandleCreated(object sender, EventArgs e)
        {
            ScrapingBrowser.JSObject.SelectingChanged += JSObject_SelectingChanged;
            ScrapingBrowser.JSObject.PreviewChanged += JSObject_PreviewChanged;
        }

        private void FullBrowser_HandleDestroyed(object sender, EventArgs e)
        {
            ScrapingBrowser.JSObject.PreviewChanged -= JSObject_PreviewChanged;
            ScrapingBrowser.JSObject.SelectingChanged -= JSObject_SelectingChanged;
        }

        /// <summary>
        /// Keeps returning the chosen frame while it stays valid; otherwise it returns the
        /// browser's main frame.
        /// </summary>
        private IFrame GetCurrentFrame()
        {
            if (_CurrentFrame?.IsValid ?? false)
            {
                return _CurrentFrame;
            }
            return ChromeBrowser.GetMainFrame();
        }

        /// <summary>
        /// Being async void, this returns to the click handler before the script finishes.
        /// Exceptions from the action are not surfaced to the caller.
        /// </summary>
        private static async void WhileDisabled(ToolStripItem control, Func<Task> action)
        {
            await action();
        }

        private void JSObject_SelectingChanged(object sender, SelectingChangedEventArgs e)
        {
            // Hands the update to the UI thread. Frame matching is checked there, against
            // whichever frame is current when the queued action runs.
            BeginInvoke(new Action(() =>
            {
                if (e.FrameId == CurrentFrame.Identifier)
                {
                    SelectingProperty.Value = e.Value;
                }
            }));
        }

        private void JSObject_PreviewChanged(object sender, PreviewChangedEventArgs e)
        {
            // Previews from any other frame are dropped, so the grid shows only the frame that is
            // currently top.
            BeginInvoke(new Action(() =>
            {
                if (e.FrameId == CurrentFrame.Identifier)
                {
                    SelectionPreviewProperty.Value = e;
                }
            }));
        }

        public event EventHandler<TitleChangedEventArgs> TitleChanged;
        public event EventHandler<AddressChangedEventArgs> AddressChanged;
        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;

        private void expandButton_Click(object sender, EventArgs e)
        {
            BottomPanelExpanded = !BottomPanelExpanded;
        }

        private void selectingButton_Click(object sender, EventArgs e)
        {
            ToggleSelecting();
        }

        private void clearSelectionButton_Click(object sender, EventArgs e)
        {
            WhileDisabled(clearSelectionButton, async () =>
            {
                // Each button action evaluates a one-line script against the current frame with a
                // long timeout. Resulting state changes come back through the JS object events,
                // not through this return value.
                await CurrentFrame.EvaluateJavaScript("window.___selection.clear();", timeout: 300000);
            });
        }

        private void selectParentButton_Click(object sender, EventArgs e)
        {
            WhileDisabled(selectParentButton, async () =>
            {
                await CurrentFrame.EvaluateJavaScript("window.___preview.selectParents();", timeout: 300000);
            });
        }

        private void selectFirstChildButton_Click(object sender, EventArgs e)
        {
            WhileDisabled(selectFirstChildButton, async () =>
            {
                await CurrentFrame.EvaluateJavaScript("window.___preview.selectFirstChildren();", timeout: 300000);
            });
        }

        private void selectPreviousSiblingButton_Click(object sender, EventArgs e)
        {
            WhileDisabled(selectPreviousSiblingButton, async () =>
            {
                await CurrentFrame.EvaluateJavaScript("window.___preview.selectPreviousSiblings();", timeout: 300000);
            });
        }

        private void selectNextSiblingButton_Click(object sender, EventArgs e)
        {
            WhileDisabled(selectNextSiblingButton, async () =>
            {
                await CurrentFrame.EvaluateJavaScript("window.___preview.selectNextSiblings();", timeout: 300000);
            });
        }

        private void selectFloorsButton_Click(object sender, EventArgs e)
        {
            WhileDisabled(selectFloorsButton, async () =>
            {
                await CurrentFrame.EvaluateJavaScript("window.___selectCurrentList();", timeout: 300000);
            });
        }

        private void setAsTopElementButton_Click(object sender, EventArgs e)
        {
            WhileDisabled(selectFloorsButton, async () =>
            {
                await SetAsTopElement();
            });
        }

        private void clearTopElementButton_Click(object sender, EventArgs e)
        {
            WhileDisabled(selectFloorsButton, async () =>
            {
                await ClearTopElement();
            });
        }

        private void selectSimilarsButton_Click(object sender, EventArgs e)
        {
            WhileDisabled(selectFloorsButton, async () =>
            {
                await CurrentFrame.EvaluateJavaScript(@"window.___selection.expandSelection();", timeout: 300000);
            });
        }

        /// <summary>
        /// Returns to the main frame, which also resets the old frame, and then turns selection
        /// mode on regardless of its previous state.
        /// </summary>
        public async Task ClearTopElement()
        {
            await SetCurrentFrame(ChromeBrowser.GetMainFrame());

            await CurrentFrame.EvaluateJavaScript($"window.___selecting = true;", timeout: 300000);
        }

        /// <summary>
        /// Gets a path for the first selected element, or for the highlighted one when highlighted
        /// is true. A null or blank path does nothing.
        /// </summary>
        public async Task SetAsTopElement(bool highlighted = false)
        {
            var getElements = highlighted ? "window.___selection.highlightedElement ? [window.___selection.highlightedElement] : []" : "window.___selection.getElements()";
            var js = $"(function(elements) {{ return elements.length ? window.___getPath(elements[0]) : null; }})({getElements});";

            var response = await CurrentFrame.EvaluateJavaScript(js, timeout: 300000);
            var path = response.Result as string;
            if (!string.IsNullOrWhiteSpace(path))
            {
                // A non-negative id means the element maps to a frame, so selection moves into
                // that frame. Otherwise the frame stays the same, its selection is cleared and the
                // path is stored as the page's top element. JsonConvert.ToString quotes and
                // escapes the path as a JavaScript string literal.
                var frameId = await ScrapingBrowser.GetFrameId(CurrentFrameId, path);
                if (frameId >= 0)
                {
                    var frame = ChromeBrowser.GetBrowser().GetFrame(frameId);

                    await SetCurrentFrame(frame);

                    await CurrentFrame.EvaluateJavaScript($"window.___selecting = true;", timeout: 300000);
                }
                else
                {
                    await CurrentFrame.EvaluateJavaScript($"window.___selection.clear(); window.___topElementPath = {JsonConvert.ToString(path)};", timeout: 300000);
                }
            }
        }

        /// <summary>
        /// The reset must run against the old frame before _CurrentFrame changes. wasSelecting is
        /// captured before the reset, which turns selection off. An invalid frame makes later calls
        /// fall back to the main frame.
        /// </summary>
        public async Task SetCurrentFrame(IFrame frame)
        {
            var wasSelecting = SelectingProperty.Value;

            await CurrentFrame.EvaluateJavaScript($"window.___topElementPath = null; window.___selection.clear(); window.___selecting = false;", timeout: 300000);

            _CurrentFrame = frame;

            if (wasSelecting)
            {
                await CurrentFrame.EvaluateJavaScript($"window.___selecting = true;", timeout: 300000);
            }
        }

        public void ToggleSelecting()
        {
            // Only flips the page flag. SelectingProperty updates when the page reports the change
            // through SelectingChanged.
            WhileDisabled(selectingButton, async () =>
            {
                await CurrentFrame.EvaluateJavaScript("window.___selecting = !window.___selecting;", timeout: 300000);
            });
        }
    }
}
