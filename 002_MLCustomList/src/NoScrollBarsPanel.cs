using System.Windows.Forms;

namespace MLCustomList
{
  class NoScrollBarsPanel : Panel
  {
    /// <summary>
    /// The native bars are hidden on every size or show pass, and these messages never reach the
    /// base, so AutoScroll offsets still work while only MLExplorer's own bar is drawn.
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
        return;
      }

      base.WndProc(ref m);
    }
  }
}
