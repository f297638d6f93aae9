/* Stand-in for Windows' user32.dll under Mono (not the real library): the four functions that
 * MLCustomList calls through DllImport. Each does nothing and reports success; Mono's own
 * ListBox and Panel keep their scrolling. Built by MLCustomList.csproj into libuser32stub.so
 * and mapped by MLCustomList.dll.config. */
#include <stdint.h>

intptr_t SendMessage(void *hWnd, unsigned int msg, intptr_t wParam, intptr_t lParam)
{
    return 0;
}

int ShowScrollBar(void *hWnd, unsigned int wBar, int bShow)
{
    return 1;
}

void *BeginPaint(void *hWnd, void *paintStruct)
{
    return hWnd;
}

int EndPaint(void *hWnd, void *paintStruct)
{
    return 1;
}
