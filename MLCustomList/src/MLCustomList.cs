/*
 * Owner-drawn ListBox that paints alternating row colours, a trimmed text line and a right-aligned
 * icon for each MLItemList, and replaces the native vertical scrollbar with an MLCustomScrollbar
 * child. The mouse handlers track the hovered row and swap the shared _mouseOverImage between the
 * default, mouse-over and mouse-down icons, invalidating only the rows or icon rectangles that
 * change. DrawItem then draws that image for the hovered row. WndProc paints the empty area on
 * WM_ERASEBKGND, hides the system scrollbars, sizes and shows the custom scrollbar on each
 * WM_PAINT, and turns wheel input into scrollbar Value changes, which scroll the list through
 * WM_VSCROLL.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Text;
using MLCustomList.Properties;

namespace MLCustomList
{
    /// <summary>
    /// Item type the list accepts: DrawItem compares the exact runtime type and throws for anything
    /// else, derived classes included. showIcon draws an icon only when hasSubRegions is false;
    /// hasSubRegions draws IconSubRegions instead. tag is not read in this class.
    /// </summary>
    public class MLItemList
	{
        // text : string
        // tag : object
        // showIcon : bool
        // hasSubRegions : bool
        public string text;
        public bool showIcon;
        public bool hasSubRegions;
        public object tag;
    }

    public class MLCustomList : ListBox
	{
        private const int WM_PAINT = 0x000F;
        private const int WM_ERASEBKGND = 0x0014;
        private const int WM_WINDOWPOSCHANGING = 0x0046;
        private const int WM_WINDOWPOSCHANGED = 0x0047;
        private const int WM_NCCALCSIZE = 0x0083;
        private const int WM_VSCROLL = 0x0115;
        private const int WM_MOUSEWHEEL = 0x020A;
        private const int SB_BOTH = 3;
        private const int SB_THUMBPOSITION = 4;
        private const int WHEEL_DELTA = 120;

        /// <summary>
        /// Grows only: each icon setter keeps the widest image seen, and this width is reserved at
        /// the right of every text rectangle even after an icon is replaced by a smaller one or
        /// null.
        /// </summary>
        private int _maxIconWidth = 0;
        /// <summary>
        /// Icon currently shown on the hovered row; its size also sets the icon bounds of every row
        /// in GetIconBounds, and while it is null those bounds are empty.
        /// </summary>
        private Image _mouseOverImage = null;
        /// <summary>
        /// Image for which the icon area was last invalidated, so MouseMove repaints only when the
        /// hover image really changes.
        /// </summary>
        private Image _oldMouseOverImage = null;
        private MLCustomScrollbar _vScrollBar;
        private Color _firstLineColor;
        private int _iconBorderSize = 0;
        private int _leftBorderSize = 0;
        private Color _selectedColor;
        private Color _selectedDefocusColor;
        private Image _iconDefault = null;
        private Image _iconMouseOver = null;
        private Image _iconMouseDown = null;
        private Image _iconSubRegions = null;
        private EventHandler _iconClickEventHandler = null;
        private EventHandler _itemClickEventHandler = null;
        private System.ComponentModel.IContainer components = null;

        private int _mouseOverIndex = -1;
        /// <summary>
        /// Previous selection, kept so its row can be repainted to remove the old highlight.
        /// </summary>
        private int _oldSelectedIndex = -1;
        /// <summary>
        /// These two latch a single full invalidate while a left-button drag sits above the top or
        /// below the bottom at a scroll limit; MouseMove resets both to -1 once the pointer is back
        /// inside.
        /// </summary>
        private int _oldTopIndex = -1;
        private int _oldTopIndexBottomScroll = -1;

        #region Properties

        [Category("Appearance"), Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
        public Color FirstLineColor
        {
            get { return _firstLineColor; }
            set { _firstLineColor = value; }
        }

        [Category("Appearance"), Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
        [DefaultValue(0)]
        public int IconBorderSize
        {
            get { return _iconBorderSize; }
            set { _iconBorderSize = value; }
        }

        [Category("Appearance"), Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
        [DefaultValue(0)]
        public int LeftBorderSize
        {
            get { return _leftBorderSize; }
            set { _leftBorderSize = value; }
        }

        [Category("Appearance"), Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
        public Color SelectedColor
        {
            get { return _selectedColor; }
            set { _selectedColor = value; }
        }

        [Category("Appearance"), Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
        public Color SelectedDefocusColor
        {
            get { return _selectedDefocusColor; }
            set { _selectedDefocusColor = value; }
        }

        [Category("Appearance"), Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
        public Image IconDefault
        {
            get { return _iconDefault; }
            set
            {
                // Also becomes the current hover image, so icon bounds have a size before the
                // mouse has moved.
                _iconDefault = value;
                if (_iconDefault != null)
                {
                    _mouseOverImage = _iconDefault;
                    _maxIconWidth = Math.Max(_iconDefault.Width, _maxIconWidth);
                }
            }
        }

        [Category("Appearance"), Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
        public Image IconMouseOver
        {
            get { return _iconMouseOver; }
            set
            {
                _iconMouseOver = value;
                if (_iconMouseOver != null)
                {
                    _maxIconWidth = Math.Max(_iconMouseOver.Width, _maxIconWidth);
                }
            }
        }

        [Category("Appearance"), Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
        public Image IconMouseDown
        {
            get { return _iconMouseDown; }
            set
            {
                _iconMouseDown = value;
                if (_iconMouseDown != null)
                {
                    _maxIconWidth = Math.Max(_iconMouseDown.Width, _maxIconWidth);
                }
            }
        }

        [Category("Appearance"), Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
        public Image IconSubRegions
        {
            get { return _iconSubRegions; }
            set
            {
                _iconSubRegions = value;
                if (_iconSubRegions != null)
                {
                    _maxIconWidth = Math.Max(_iconSubRegions.Width, _maxIconWidth);
                }
            }
        }
        public override DrawMode DrawMode
        {
            get { return base.DrawMode; }
            // The value is discarded so DrawMode stays OwnerDrawFixed, which DrawItem and the row
            // arithmetic based on ItemHeight depend on.
            set { ; }//overriden so it can't be changed
        }
        /// <summary>
        /// Invoked from listBox_Click with the MouseClick sender and arguments.
        /// </summary>
        public EventHandler IconClickEventHandler
        {
            // this is called when the icon of a selected item is clicked
            get { return _iconClickEventHandler; }
            set { _iconClickEventHandler = value; }
        }
        public EventHandler ItemClickEventHandler
        {
            // this is called when a selected item which has no icon or has sub regions is clicked
            get { return _itemClickEventHandler; }
            set { _itemClickEventHandler = value; }
        }
        #endregion

        /// <summary>
        /// Creates a owner drawn ListBox which changes the icons on the right side of a selected item if the mouse is over that icon.
        /// </summary>
        public MLCustomList()
        {
            InitializeComponent();

            // Must go through base because this class's own DrawMode setter ignores assignments.
            base.DrawMode = DrawMode.OwnerDrawFixed;
            this.DoubleBuffered = true;

            // Starts hidden; WndProc shows it on WM_PAINT whenever the rows overflow the client
            // height.
            _vScrollBar = new MLCustomScrollbar(true);
            _vScrollBar.Parent = this;
            _vScrollBar.Visible = false;
            // Runs for every Value change, whether from the wheel, a selection change or a resize:
            // it repaints the whole list and sends WM_VSCROLL with SB_THUMBPOSITION and the new
            // value packed into wParam, so the base ListBox moves TopIndex to Value.
            _vScrollBar.ValueChanged += (sender, e) =>
            {
                this.Invalidate();
                Win32.SendMessage(this.Handle, WM_VSCROLL, (IntPtr)Win32.MakeLong(SB_THUMBPOSITION, _vScrollBar.Value), IntPtr.Zero);
            };
        }

        /// <summary>
        /// Calculates the metrics of the icon bounds.
        /// </summary>
        /// <param name="itemBounds">The bounds of the drawn item.</param>
        /// <returns>The icon bounds.</returns>
        private Rectangle GetIconBounds(Rectangle itemBounds)
        {
            // Right-aligns the icon and centres it vertically. Example: Right 200, image 16x16,
            // IconBorderSize 4, scrollbar width 12 gives x = 200-16-4-12 = 168; row height 30
            // gives y = Y + 7.
            if (_mouseOverImage != null)
            {
                int pos = itemBounds.Right - _mouseOverImage.Width - this.IconBorderSize;
                if (HaveVScrollBar()) pos -= _vScrollBar.Width;
                return new Rectangle(pos,
                    itemBounds.Y + (itemBounds.Height - _mouseOverImage.Height) / 2,
                    _mouseOverImage.Width, _mouseOverImage.Height);
            }
            // An empty rectangle contains no point, so icon hit tests fail while no hover image is
            // set.
            return new Rectangle();
        }
        private bool HaveVScrollBar()
        {
            // Example: ItemHeight 20 and 6 items give 120, more than a client height of 100, so
            // the scrollbar is needed.
            return this.ItemHeight * this.Items.Count > this.ClientRectangle.Height;
        }
        private void listBox_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
        {
            // The brushes are created before the index check and disposed on both normal exit
            // paths.
            Brush[] backgroundBrushes = new Brush[] {
                    new SolidBrush(this.FirstLineColor),
                    new SolidBrush(this.BackColor)
            };

            e.Graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
            e.Graphics.TextContrast = 5;

            // Index is -1 when there is nothing to draw, for example an empty list.
            if (e.Index < 0)
            {
                backgroundBrushes[0].Dispose();
                backgroundBrushes[1].Dispose();
                return;
            }

            if (Items[e.Index].GetType() != typeof(MLItemList))
                throw new ArrayTypeMismatchException("Only elements of type MLItemList are allowed!");
            else
            {
                // Leaves one pixel free on each side; with the scrollbar shown the fill is
                // narrowed to stop at its left edge.
                var rect = new Rectangle(e.Bounds.X + 1, e.Bounds.Y, e.Bounds.Width - 2, e.Bounds.Height);
                if (HaveVScrollBar())
                    rect.Width -= (_vScrollBar.Width - 1);
                // check if the background of the last item is cut
                if (e.Bounds.Bottom >= this.ClientRectangle.Height)
                {
                    var cutRect = new Rectangle(rect.X, rect.Y, rect.Width, rect.Height);
                    // Example: client height 100 and an item at Y 90 with height 20 (Bottom 110)
                    // give a cut of 11, so the fill covers only 9 rows of pixels and stops one
                    // above the client bottom.
                    cutRect.Height -= (e.Bounds.Bottom - this.ClientRectangle.Height + 1);
                    using (Region clip = new Region(cutRect))
                        e.Graphics.Clip = clip;
                }
                // draw the background color
                if (GetSelected(e.Index))
                {
                    if (this.Focused == true)
                    {
                        using (Brush selected = new SolidBrush(this.SelectedColor))
                            e.Graphics.FillRectangle(selected, rect);
                    }
                    else
                    {
                        using (Brush selected = new SolidBrush(this.SelectedDefocusColor))
                            e.Graphics.FillRectangle(selected, rect);
                    }
                }
                else
                {
                    // Alternation counts from TopIndex, so the top visible row always gets
                    // FirstLineColor, matching DrawBackground, which counts from y = 0. With
                    // TopIndex 3, index 3 uses FirstLineColor and index 4 uses BackColor.
                    e.Graphics.FillRectangle(backgroundBrushes[Math.Max(0, e.Index - this.TopIndex) % 2], rect);
                }

                MLItemList item = (MLItemList)Items[e.Index];

                // draw the text
                var textSize = e.Graphics.MeasureString(item.text, this.Font);
                // The text is centred vertically, and its width leaves out the widest icon plus
                // both borders so EllipsisCharacter trims it before the icon column.
                var textLocation = new Point(rect.Left + LeftBorderSize, rect.Y + (rect.Height - (int)textSize.Height) / 2);

                var format = new StringFormat();
                format.Alignment = StringAlignment.Near;
                format.Trimming = StringTrimming.EllipsisCharacter;
                format.FormatFlags = StringFormatFlags.NoWrap;

                using (Brush textBrush = new SolidBrush(this.ForeColor))
                    e.Graphics.DrawString(item.text, this.Font, textBrush,
                        new Rectangle(textLocation, new Size(rect.Width - _maxIconWidth - IconBorderSize - LeftBorderSize, rect.Height)),
                        format);
                format.Dispose();

                // next lines draw the icons

                if (!item.hasSubRegions && item.showIcon)
                {
                    // Only the hovered row shows the current hover image (mouse-over or
                    // mouse-down); every other row uses IconDefault.
                    if (e.Index == _mouseOverIndex && _mouseOverImage != null)
                    {
                        e.Graphics.DrawImage(_mouseOverImage, GetIconBounds(e.Bounds));
                    }
                    else if (IconDefault != null)
                    {
                        e.Graphics.DrawImage(IconDefault, GetIconBounds(e.Bounds));
                    }
                }
                // Rows with sub regions always show IconSubRegions, whatever their showIcon flag
                // or hover state.
                if (item.hasSubRegions)
                {
                    if (IconSubRegions != null)
                        e.Graphics.DrawImage(IconSubRegions, GetIconBounds(e.Bounds));
                }
            }
            backgroundBrushes[0].Dispose();
            backgroundBrushes[1].Dispose();
        }
        private void listBox_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // While dragging a selection above the list at TopIndex 0, the list is invalidated
            // once; _oldTopIndex prevents repeating that on every move.
            if (e.Y < 0)
            {
                if (e.Button == MouseButtons.Left && 0 == this.TopIndex && _oldTopIndex < 0)
                {
                    this.Invalidate();
                    _oldTopIndex = TopIndex;
                }
                return;
            }
            if (e.Y > this.Height)
            {
                // Top index at which the last row is visible. Example: 10 items, height 100,
                // ItemHeight 20 gives 10 - 5 = 5.
                var maxTopIndex = Items.Count - (this.Height / this.ItemHeight);
                if (e.Button == MouseButtons.Left && maxTopIndex == this.TopIndex && _oldTopIndexBottomScroll < 0)
                {
                    this.Invalidate();
                    _oldTopIndexBottomScroll = this.TopIndex;
                }
                return;
            }
            _oldTopIndex = -1;
            _oldTopIndexBottomScroll = -1;

            // X is fixed at 0 so only the row under the pointer matters.
            _mouseOverIndex = IndexFromPoint(new Point(0, e.Y));
            if (_mouseOverIndex < 0)
                return;

            Rectangle iconBounds = GetIconBounds(GetItemRectangle(_mouseOverIndex));
            if (iconBounds.Contains(e.Location))
            {
                // With a button held over the icon the image is left as it is, so a mouse-down
                // icon stays pressed while the pointer moves within it.
                if (e.Button == MouseButtons.None) _mouseOverImage = IconMouseOver;
            }
            else
            {
                _mouseOverImage = IconDefault;
            }
            // During a left-button drag the selection follows the pointer, so the old and new
            // selected rows are repainted.
            if (e.Button == MouseButtons.Left && _oldSelectedIndex != _mouseOverIndex)
            {
                if (_oldSelectedIndex >= 0)
                    this.Invalidate(GetItemRectangle(_oldSelectedIndex));

                if (this.SelectedIndex >= 0)
                    this.Invalidate(GetItemRectangle(this.SelectedIndex));

                _oldSelectedIndex = this.SelectedIndex;

            }
            // Only the icon rectangle is invalidated, and only when the image changed.
            if (_oldMouseOverImage != _mouseOverImage)
            {
                this.Invalidate(iconBounds);
                _oldMouseOverImage = _mouseOverImage;
            }
        }
        private void listBox_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Unlike MouseMove this hit-tests the real location, then repaints the previous
            // selection and records the current one.
            _mouseOverIndex = IndexFromPoint(e.Location);
            if (_mouseOverIndex < 0)
                return;

            if (_oldSelectedIndex >= 0)
                this.Invalidate(GetItemRectangle(_oldSelectedIndex));

            _oldSelectedIndex = this.SelectedIndex;

            // Pressing inside the icon shows the mouse-down image; MouseUp switches it back.
            if (GetIconBounds(GetItemRectangle(_mouseOverIndex)).Contains(e.Location))
                _mouseOverImage = IconMouseDown;

            if (this.SelectedIndex >= 0)
                this.Invalidate(GetItemRectangle(this.SelectedIndex));
        }
        private void listBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Also covers keyboard and programmatic selection. Setting the scrollbar Value to
            // TopIndex raises its ValueChanged, which sends WM_VSCROLL.
            if (this.SelectedIndex >= 0 && _oldSelectedIndex != this.SelectedIndex)
            {
                if (_oldSelectedIndex >= 0)
                    this.Invalidate(GetItemRectangle(_oldSelectedIndex));

                this.Invalidate(GetItemRectangle(this.SelectedIndex));
                _vScrollBar.Value = this.TopIndex;

            }
            // Updated even when the selection is cleared (-1), so the next change does not
            // invalidate a stale row.
            _oldSelectedIndex = this.SelectedIndex;
        }
        private void listBox_Click(object sender, System.EventArgs e)
        {
            if(this.SelectedIndex < 0)
                return;

            // The cast holds because this handler is wired to MouseClick.
            var e_mouse = (MouseEventArgs)e;

            // Rows showing an icon fire IconClickEventHandler only for clicks inside the icon, and
            // a click elsewhere on such a row fires nothing. All other rows fire
            // ItemClickEventHandler for clicks inside the selected row's rectangle.
            if (((MLItemList)SelectedItem).showIcon && !((MLItemList)SelectedItem).hasSubRegions)
            {
                Rectangle iconBounds = GetIconBounds(GetItemRectangle(this.SelectedIndex));
                if (iconBounds.Contains(e_mouse.Location) && IconClickEventHandler != null)
                {
                    IconClickEventHandler(sender, e);
                }
            }
            else if (GetItemRectangle(this.SelectedIndex).Contains(e_mouse.Location) && ItemClickEventHandler != null)
            {
                ItemClickEventHandler(sender, e);
            }
        }

        /// <summary>
        /// MLCustomList WndProc method for manual ownerdrawn handling of windows message WM_ERASEBKGND and paint handling.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_ERASEBKGND)
            {
                // wParam of WM_ERASEBKGND is the device context; returning without calling base
                // keeps the default erase from overwriting this background.
                using (Graphics g = Graphics.FromHdc(m.WParam))
                    DrawBackground(g);
                return;
            }
            else if (m.Msg == WM_PAINT)
            {
                // suppress strange behaviour of the scrollbar if there is no item
                if (this.Items.Count == 0)
                {
                    // BeginPaint/EndPaint with no drawing validates the update region, so base
                    // never paints an empty list.
                    Win32.PAINTSTRUCT ps;
                    ps = new Win32.PAINTSTRUCT();
                    Win32.BeginPaint(m.HWnd, ref ps);
                    Win32.EndPaint(m.HWnd, ref ps);
                    return;
                }
                // The assignment both sets the scrollbar's visibility and decides whether to lay
                // it out before base paints the items.
                if (_vScrollBar.Visible = HaveVScrollBar())
                    PrepareVScrollBarPos();

                base.WndProc(ref m);
            }
            else if (m.Msg == WM_WINDOWPOSCHANGING)
            {
                // hide the default win scrollbars
                Win32.ShowScrollBar(m.HWnd, SB_BOTH, false);
                // Returning here means base never sees WM_WINDOWPOSCHANGING.
                return;
            }
            else if (m.Msg == WM_WINDOWPOSCHANGED)
            {
                // A move or resize repaints everything, since alternating backgrounds and the icon
                // offset depend on size.
                this.Invalidate();
                base.WndProc(ref m);
            }
            else if (m.Msg == WM_MOUSEWHEEL)
            {
                // The high word of wParam is the wheel delta, positive when rolled away from the
                // user. One notch (+120) lowers Value by 1 and -240 raises it by 2. The change
                // reaches the list through ValueChanged, and the message is not passed on, so no
                // native wheel scrolling occurs.
                _vScrollBar.Value -= Win32.HiWord(unchecked((int)m.WParam.ToInt64())) / WHEEL_DELTA;
                return;
            }
            else if (m.Msg == WM_VSCROLL)
            {
                base.WndProc(ref m);
                return;
            }
            else if (m.Msg == WM_NCCALCSIZE)
            {
                // Not passing WM_NCCALCSIZE to base leaves the client area equal to the window
                // rectangle, so no space is reserved for native scrollbars or borders.
                ;//do nothing
            }
            else
            {
                base.WndProc(ref m);
            }
        }
        private void PrepareVScrollBarPos()
        {
            // The bar sits flush right at full client height. Example: 10 items, height 100,
            // ItemHeight 20 give Maximum 9 and LargeChange 5, with Value set to TopIndex.
            _vScrollBar.Location = new Point(
                this.ClientRectangle.Width - _vScrollBar.Width,
                0);
            _vScrollBar.Size = new Size(_vScrollBar.Width, this.ClientRectangle.Height);
            _vScrollBar.Maximum = Items.Count - 1;
            _vScrollBar.LargeChange = this.Height / this.ItemHeight;
            _vScrollBar.SmallChange = 1;
            _vScrollBar.Value = this.TopIndex;
        }
        private void DrawBackground(Graphics g)
        {
            Brush[] backgroundBrushes = new Brush[] {
                    new SolidBrush(this.FirstLineColor),
                    new SolidBrush(this.BackColor)
            };

            // fill background
            int backgroundIndex = 0;
            // Steps one row at a time from y = 0 to one row past the clip height and fills only
            // rows with no item, so the alternating colours continue below the last item. Example:
            // clip height 100 and ItemHeight 20 visit y = 0, 20, ..., 100.
            for (int itemY = 0; itemY < g.VisibleClipBounds.Height + this.ItemHeight; itemY += this.ItemHeight)
            {
                // draw only background if not drawing an item
                if (this.IndexFromPoint(0, itemY) < 0)
                {
                    g.FillRectangle(backgroundBrushes[backgroundIndex % 2], 0, itemY, // rectangle
                        (int)Math.Round(g.VisibleClipBounds.Width), this.ItemHeight);
                }
                backgroundIndex++;
            }
            // Draw the border
            using (Pen border = new Pen(backgroundBrushes[0])) // border in first line color
                g.DrawRectangle(border,
                    new Rectangle((int)g.VisibleClipBounds.X, (int)g.VisibleClipBounds.Y, // rectangle
                        (int)g.VisibleClipBounds.Width - 1, (int)g.VisibleClipBounds.Height - 1));
            // The border before this is drawn in FirstLineColor, and the -1 on width and height
            // keeps its right and bottom edges inside the clip.
            backgroundBrushes[0].Dispose();
            backgroundBrushes[1].Dispose();
        }
        private void MLCustomList_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Releasing the button after pressing the icon turns the mouse-down image back into
            // the mouse-over image and repaints the selected row.
            if (_mouseOverImage == _iconMouseDown && this.SelectedIndex >= 0)
            {
                _mouseOverImage = IconMouseOver;
                this.Invalidate(GetItemRectangle(this.SelectedIndex));
            }
        }

        private void MLCustomList_SizeChanged(object sender, EventArgs e)
        {
            // A resize can change TopIndex, so the scrollbar is resynced; its ValueChanged then
            // repaints the list.
            _vScrollBar.Value = this.TopIndex;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wires the handlers: SelectedValueChanged goes to listBox_SelectedIndexChanged, and
        /// MouseClick goes to listBox_Click, which relies on receiving MouseEventArgs.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MLCustomList));
            this.SuspendLayout();
            resources.ApplyResources(this, "$this");
            this.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.listBox_DrawItem);
            this.SizeChanged += new System.EventHandler(this.MLCustomList_SizeChanged);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.MLCustomList_MouseUp);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.listBox_MouseMove);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listBox_MouseDown);
            this.SelectedValueChanged += new System.EventHandler(this.listBox_SelectedIndexChanged);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.listBox_Click);
            this.ResumeLayout(false);
        }
    }
}
