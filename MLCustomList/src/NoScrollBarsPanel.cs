using System.Windows.Forms;

namespace MLCustomList
{
  class NoScrollBarsPanel : Panel
  {
    /// <summary>
    /// The native bars are hidden on every size or show pass, so AutoScroll offsets still work
    /// while only MLExplorer's own bar is drawn. The size message never reaches the base; the show
    /// message does, after the bars are hidden, so the panel's lists are shown.
    /// </summary>
    protected override void WndProc(ref Message m)
    {
      if( m.Msg == Win32.WM_NCCALCSIZE )
      {
        Win32.ShowScrollBar(Handle, Win32.SB_BOTH, false);
        return;
      }
      if( m.Msg == Win32.WM_SHOWWINDOW )
      {
        Win32.ShowScrollBar(Handle, Win32.SB_BOTH, false);
      }

      base.WndProc(ref m);
    }
  }
}
