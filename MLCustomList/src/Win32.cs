/*
 * Holds the Windows message ids, scroll-bar flags, user32 imports and 16-bit word helpers that the
 * namespace's controls use when they override WndProc. NoScrollBarsPanel answers WM_NCCALCSIZE and
 * WM_SHOWWINDOW by calling ShowScrollBar with SB_BOTH, and MLExplorer watches WM_PAINT and
 * WM_WINDOWPOSCHANGED. Every member is static or a plain struct, so nothing here keeps state
 * between calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MLCustomList
{
  public class Win32
  {
    // Windows message ids used by explorer component 
    public const uint WM_VSCROLL = 0x115;
    public const uint WM_ERASEBKGND = 0x0014;
    public const uint WM_PAINT = 0x000F;
    public const uint WM_WINDOWPOSCHANGING = 0x46;
    public const uint WM_MOUSEWHEEL = 522;
    public const uint WM_WINDOWPOSCHANGED = 0x0047;
    public const uint WM_SHOWWINDOW = 0x0018;
    public const uint WM_NCCALCSIZE = 131;

    public const int WHEEL_DELTA = 120;

    public const int SB_HORZ = 0;
    public const int SB_VERT = 1;
    public const int SB_CTL = 2;
    public const int SB_BOTH = 3;

    public const int SIF_RANGE_PAGE = 3;
    public const int SB_THUMBPOSITION = 4;

    public const int ESB_ENABLE_BOTH = 0;
    public const int ESB_DISABLE_BOTH = 3;

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    public static extern int SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    public static extern int PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

    [DllImport("User32.dll", CharSet = CharSet.Auto)]
    public static extern IntPtr BeginPaint(IntPtr hWnd, ref PAINTSTRUCT ps);

    [DllImport("User32.dll", CharSet = CharSet.Auto)]
    public static extern bool EndPaint(IntPtr hWnd, ref PAINTSTRUCT ps);

    // helper methods

    public static int HiWord(int number)
    {
      // When the sign bit is set, the arithmetic shift keeps the sign, so a high word of 0xFF88
      // returns -120; otherwise the result is masked to 0..65535.
      if ((number & 0x80000000) == 0x80000000)
        return (number >> 16);
      else
        return (number >> 16) & 0xffff;
    }

    public static int LoWord(int number)
    {
      // There is no sign extension here, so a low word of -1 comes back as 65535.
      return number & 0xffff;
    }

    public static int MakeLong(int LoWord, int HiWord)
    {
      // The low value is masked so its sign bits cannot spill into the high half; for example,
      // MakeLong(-1, 2) gives 0x0002FFFF.
      return (HiWord << 16) | (LoWord & 0xffff);
    }

    public static IntPtr MakeLParam(int LoWord, int HiWord)
    {
      return (IntPtr)((HiWord << 16) | (LoWord & 0xffff));
    }

    //structures

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
      public int left;
      public int top;
      public int right;
      public int bottom;
    }

    /// <summary>
    /// Sequential layout keeps the field order matching the native struct, and the eight Reserved
    /// ints fill its 32 reserved bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PAINTSTRUCT
    {
      public IntPtr hdc;
      public int fErase;
      public RECT rcPaint;
      public int fRestore;
      public int fIncUpdate;
      public int Reserved1;
      public int Reserved2;
      public int Reserved3;
      public int Reserved4;
      public int Reserved5;
      public int Reserved6;
      public int Reserved7;
      public int Reserved8;
    }
    [DllImport("user32.dll")]
    public static extern bool ShowScrollBar(IntPtr hWnd, uint wBar, bool bShow);

    [DllImport("user32.dll")]
    public static extern bool EnableScrollBar(IntPtr hWnd, uint wSBflags, uint wArrows);

    /// <summary>
    /// SetScrollInfo expects cbSize to hold the byte size of this struct.
    /// </summary>
    public struct SCROLLINFO
    {
      public uint cbSize;
      public uint fMask;
      public int nMin;
      public int nMax;
      public uint nPage;
      public int nPos;
      public int nTrackPos;
    }

    [DllImport("User32.dll", CharSet = CharSet.Auto)]
    public static extern int SetScrollInfo(IntPtr hWnd, int fnBar, ref SCROLLINFO ps, bool redraw);
  }
}
