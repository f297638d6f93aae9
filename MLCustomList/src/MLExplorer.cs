using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace MLCustomList
{
  /// <summary>
  /// Column browser. Panel children always alternate list, separator, list, so the count is odd,
  /// and CountLists and StartNewPath rely on that order.
  /// </summary>
  public class MLExplorer : System.Windows.Forms.UserControl
  {
    const int LIST_MIN_WIDTH = 200;
    const int SEPARATOR_WIDTH = 1;

    private System.ComponentModel.IContainer components;
    private NoScrollBarsPanel panel;

    // used to show designer interface
    MLCustomList _dummyPropsList;
    // custom h scroll bar, will be used when window width is not enough do display all lists
    MLCustomScrollbar _hScrollBar;
    // we track total used width by lists to know if use h scroll bar or not
    int _listsTotalWidth;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.panel = new NoScrollBarsPanel();
      this.SuspendLayout();
      // 
      // panel
      // 
      this.panel.AutoScroll = true;
      this.panel.BackColor = System.Drawing.Color.Transparent;
      this.panel.Location = new System.Drawing.Point(51, 26);
      this.panel.Name = "panel";
      this.panel.Size = new System.Drawing.Size(217, 164);
      this.panel.TabIndex = 0;
      // 
      // MLExplorer
      // 
      this.BackColor = System.Drawing.Color.Transparent;
      this.Controls.Add(this.panel);
      this.ForeColor = System.Drawing.Color.Black;
      this.Margin = new System.Windows.Forms.Padding(0);
      this.Name = "MLExplorer";
      this.Size = new System.Drawing.Size(327, 241);
      this.SizeChanged += new System.EventHandler(this.MLExplorer_SizeChanged);
      this.ResumeLayout(false);

    }

    #endregion

    // basic properties, same as MLCustomList
    [Browsable(true)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [Category("Behavior")]
    public int ItemHeight
    {
      get { return _dummyPropsList.ItemHeight; }
      set { _dummyPropsList.ItemHeight = value; }
    }

    // basic properties, same as MLCustomList
    [Browsable(true)]
    [Category("Appearance")]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public System.Drawing.Color FirstLineColor
    {
      get { return _dummyPropsList.FirstLineColor; }
      set { _dummyPropsList.FirstLineColor = value; }
    }

    // basic properties, same as MLCustomList
    [Browsable(true)]
    [DefaultValue(0)]
    [Category("Appearance")]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public int IconBorderSize
    {
      get { return _dummyPropsList.IconBorderSize; }
      set { _dummyPropsList.IconBorderSize = value; }
    }

    // basic properties, same as MLCustomList
    [Browsable(true)]
    [DefaultValue(0)]
    [Category("Appearance")]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public int LeftBorderSize
    {
      get { return _dummyPropsList.LeftBorderSize; }
      set { _dummyPropsList.LeftBorderSize = value; }
    }

    // basic properties, same as MLCustomList
    [Browsable(true)]
    [Category("Appearance")]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public System.Drawing.Color SelectedColor
    {
      get { return _dummyPropsList.SelectedColor; }
      set { _dummyPropsList.SelectedColor = value; }
    }

    // basic properties, same as MLCustomList
    [Browsable(true)]
    [Category("Appearance")]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public System.Drawing.Color SelectedDefocusColor
    {
      get { return _dummyPropsList.SelectedDefocusColor; }
      set { _dummyPropsList.SelectedDefocusColor = value; }
    }

    // basic properties, same as MLCustomList
    [Browsable(true)]
    [Category("Appearance")]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public System.Drawing.Image IconDefault
    {
      get { return _dummyPropsList.IconDefault; }
      set { _dummyPropsList.IconDefault = value; }
    }

    // basic properties, same as MLCustomList
    [Browsable(true)]
    [Category("Appearance")]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public System.Drawing.Image IconMouseOver
    {
      get { return _dummyPropsList.IconMouseOver; }
      set { _dummyPropsList.IconMouseOver = value; }
    }

    // basic properties, same as MLCustomList
    [Browsable(true)]
    [Category("Appearance")]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public System.Drawing.Image IconMouseDown
    {
      get { return _dummyPropsList.IconMouseDown; }
      set { _dummyPropsList.IconMouseDown = value; }
    }

    // basic properties, same as MLCustomList
    [Browsable(true)]
    [Category("Appearance")]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public System.Drawing.Image IconSubRegions
    {
      get { return _dummyPropsList.IconSubRegions; }
      set { _dummyPropsList.IconSubRegions = value; }
    }

    public MLExplorer()
    {
      // This hidden list is never added to the panel. It only stores the designer values that
      // ApplyDesignerProperties copies onto each real list.
      _dummyPropsList = new MLCustomList();
      _dummyPropsList.Hide();

      _hScrollBar = new MLCustomScrollbar(false);
      // The bar is parented to this control, not to the panel, so it stays in place while the
      // panel content scrolls under it.
      _hScrollBar.Parent = this;
      _hScrollBar.Hide();

      _hScrollBar.ValueChanged += delegate(object sender, EventArgs e)
      {
        panel.AutoScrollPosition = new System.Drawing.Point(_hScrollBar.Value, 0);
      };

      // panel is created only here, and the ValueChanged handler above reads it, so this call must
      // come before any scroll value change.
      InitializeComponent();
    }

    // initializes a path, removing previously lists, if any
    public void StartList(MLItemList[] items, EventHandler clickIconEventHandler, EventHandler clickItemEventHandler)
    {
      // A null argument leaves the current lists untouched. An empty array still replaces them
      // with one empty list.
      if (items == null)
        return;

      var newView = CreateMLCustomList(items);

      newView.IconClickEventHandler = clickIconEventHandler;
      newView.ItemClickEventHandler = clickItemEventHandler;

      for (int i = panel.Controls.Count - 1; i >= 0; i--)
        panel.Controls[i].Dispose();
      panel.Controls.Clear();
      panel.Controls.Add(newView);

      DoLayout();
    }

    // appends a list to current path
    public void AppendCustomList(MLItemList[] items)
    {
      // This trims every control to the right of the focused list. If no list has focus, nothing
      // is removed and the new list goes at the end.
      StartNewPath();

      // For null or empty items only the trim happens, so the focused list becomes the last
      // column.
      if ((items == null) || (items.Length == 0))
      {
        DoLayout();
        return;
      }

      var newView = CreateMLCustomList(items);
      // Handlers come from the first list, which StartNewPath never removes. StartList must have
      // run first, because an empty panel makes this index throw.
      var lastList = (MLCustomList)panel.Controls[0];

      newView.IconClickEventHandler = lastList.IconClickEventHandler;
      newView.ItemClickEventHandler = lastList.ItemClickEventHandler;

      // The separator goes first to keep the list, separator, list order.
      panel.Controls.Add(CreateSeparator());
      panel.Controls.Add(newView);
      
      DoLayout();

      // if window have an h scroll bar, put it at max so newly added list will be visible
      if (HaveHScrollBar())
      {
        // DoLayout has already sized the bar, so Maximum here is the final content width.
        _hScrollBar.Value = _hScrollBar.Maximum;
      }
    }

    // copy properties set in designer to an actual MLCustomList
    void ApplyDesignerProperties(ref MLCustomList newView)
    {
      newView.ItemHeight = _dummyPropsList.ItemHeight;
      newView.IntegralHeight = false;
      newView.IconDefault = _dummyPropsList.IconDefault;
      newView.IconMouseDown = _dummyPropsList.IconMouseDown;
      newView.IconMouseOver = _dummyPropsList.IconMouseOver;
      newView.IconSubRegions = _dummyPropsList.IconSubRegions;
      newView.ItemHeight = _dummyPropsList.ItemHeight;
      newView.LeftBorderSize = _dummyPropsList.LeftBorderSize;
      newView.IconBorderSize = _dummyPropsList.IconBorderSize;
      newView.FirstLineColor = _dummyPropsList.FirstLineColor;
      newView.SelectedColor = _dummyPropsList.SelectedColor;
      newView.SelectedDefocusColor = _dummyPropsList.SelectedDefocusColor;
      newView.BackColor = BackColor;
      newView.ForeColor = ForeColor;
      newView.Font = Font;
      newView.BorderStyle = System.Windows.Forms.BorderStyle.None;
      newView.Padding = new System.Windows.Forms.Padding(0);
      newView.Margin = new System.Windows.Forms.Padding(0);
    }

    // creates a list with designer properties
    MLCustomList CreateMLCustomList(MLItemList[] items)
    {
      var newViewer = new MLCustomList();

      ApplyDesignerProperties(ref newViewer);

      newViewer.Items.AddRange(items);

      return newViewer;
    }

    // creates a separator between lists
    Panel CreateSeparator()
    {
      var separator = new Panel();

      separator.Padding = new System.Windows.Forms.Padding(0);
      separator.Margin = new System.Windows.Forms.Padding(0);
      separator.BackColor = Color.Gray;
      separator.TabStop = false;
      separator.Size = new System.Drawing.Size(SEPARATOR_WIDTH, panel.ClientRectangle.Height);
      
      return separator;
    }

    // Organize lists and separators, width is defined to fit all lists.
    // When width is too small use then h scroll bar
    void DoLayout()
    {
      // restore panel scroll
      panel.AutoScrollPosition = new System.Drawing.Point(0, 0);
      panel.Bounds = ClientRectangle;

      // This early return also keeps the division below from dividing by zero lists.
      if (panel.Controls.Count == 0)
      {
        _listsTotalWidth = 0;
        return;
      }

      // everything fits 
      int totalWidth = (panel.ClientRectangle.Width - CountSeparators()) / CountLists();

      // test if window is enough to contain lists, otherwise will overflow
      if (totalWidth < LIST_MIN_WIDTH)
      {
        // window size not enough, use a fix width
        totalWidth = LIST_MIN_WIDTH;
        // For example, 500 px with 3 lists gives 166, which is below the minimum, so lists are 200
        // each and the total is 200 * 3 + 2 = 602 > 500, which shows the bar.
        _listsTotalWidth = totalWidth * CountLists() + CountSeparators();
      }
      else
      {
        // calc total used width
        _listsTotalWidth = panel.ClientRectangle.Width;
      }

      int currentLeft = 0;
      int height = panel.ClientRectangle.Height;

      // The bar overlays the bottom of this control, so lists are shortened to keep their last
      // rows visible.
      if (HaveHScrollBar())
      {
        height -= _hScrollBar.Height;
      }

      foreach (Control ctrl in panel.Controls)
      {
        // move
        ctrl.Location = new Point(currentLeft, 0);

        // This is an exact type check, so any other control, including a subclass, is sized as a
        // separator.
        if (ctrl.GetType() == typeof(MLCustomList))
        {
          ctrl.Size = new Size(totalWidth, height);
          currentLeft += totalWidth;
        }
        else
        {
          ctrl.Size = new Size(SEPARATOR_WIDTH, height);
          currentLeft += SEPARATOR_WIDTH;
        }
      }

      // This is an assignment, not a comparison: it sets the bar's visibility and tests it in one
      // step.
      if( _hScrollBar.Visible = HaveHScrollBar() )
      {
        if (_listsTotalWidth % 2 == 0)
        {
          // last list width
          var lastList = (MLCustomList)panel.Controls[panel.Controls.Count - 1];
          lastList.Width = _listsTotalWidth - (currentLeft - lastList.Width);
        }

        PrepareHScrollBarPos();
      }
    }

    int CountLists()
    {
      // The count follows from the alternating order. For example, 5 controls hold 3 lists and 2
      // separators.
      return (panel.Controls.Count + 1) / 2;
    }

    int CountSeparators()
    {
      return CountLists() - 1; 
    }

    void PrepareHScrollBarPos()
    {
      _hScrollBar.Location = new System.Drawing.Point(0, ClientRectangle.Height - _hScrollBar.Height);
      _hScrollBar.Size = new System.Drawing.Size(ClientRectangle.Width, _hScrollBar.Height);
      _hScrollBar.Maximum = _listsTotalWidth;
      _hScrollBar.LargeChange = panel.ClientRectangle.Width;
      // For example, a 500 px wide panel scrolls 50 px per small step.
      _hScrollBar.SmallChange = panel.ClientRectangle.Width / 10;
    }

    /// <summary>
    /// Returns current selected item (MLItemList instance)
    /// </summary>
    public MLItemList SelectedItem()
    {
      var selList = SelectedList();

      if (selList != null && selList.SelectedIndex >= 0)
      {
        return (MLItemList)(selList.Items[selList.SelectedIndex]);
      }

      return null;
    }

    // Returns selected list or null
    MLCustomList SelectedList()
    {
      // Only a list that holds focus counts, so this returns null while focus is anywhere else.
      foreach (Control ctrl in panel.Controls)
      {
        if ((ctrl.GetType() == typeof(MLCustomList)) && ctrl.Focused)
          return (MLCustomList)ctrl;
      }

      return null;
    }

    // called before add a list to the control, so will remove previous path if any
    void StartNewPath()
    {
      bool itemFound = false;
      int controlsToRemove = 0;

      // This counts every control after the focused list, including the separator right after it.
      // For example, with 5 controls and focus on the second list, 2 controls are removed.
      foreach (Control ctrl in panel.Controls)
      {
        if (itemFound)
        {
          controlsToRemove++;
        }
        else if ((ctrl.GetType() == typeof(MLCustomList)) && ctrl.Focused)
        {
          itemFound = true;
        }
      }

      for (int i = 0; i < controlsToRemove; i++)
      {
        // Disposing a control removes it from its parent's collection, so the last index always
        // points at the next control to drop.
        panel.Controls[panel.Controls.Count - 1].Dispose();
      }
    }

    // on WM_PAINT update own scroll bar
    protected override void WndProc(ref Message m)
    {
      // Bar visibility and geometry are refreshed on every paint, so size changes that do not
      // raise SizeChanged still update the bar.
      if (m.Msg == Win32.WM_PAINT)
      {
        if (_hScrollBar.Visible = HaveHScrollBar())
        {
          PrepareHScrollBarPos();
        }

        base.WndProc(ref m);
        return;
      }

      // repaint when position changed
      if (m.Msg == Win32.WM_WINDOWPOSCHANGED)
      {
        base.WndProc(ref m);
        // The invalidate forces a WM_PAINT, which then re-runs the bar update above.
        this.Invalidate();
        return;
      }

      base.WndProc (ref m);
    }
    
    bool HaveHScrollBar()
    {
      // The bar is needed only when the content is wider than the visible panel.
      return _listsTotalWidth > panel.ClientRectangle.Width;
    }

    void MLExplorer_SizeChanged(object sender, EventArgs e)
    {
      DoLayout();
      // DoLayout has just reset the scroll to 0, so after a resize the bar returns to the start.
      _hScrollBar.Value = panel.AutoScrollPosition.X;
    }
  }
}
