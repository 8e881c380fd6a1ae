/* Stand-in for Windows' user32.dll, which Linux lacks: the two calls DesktopHelper makes.
   The window manager here keeps its own stacking, so each call only reports success. */
#include <stdint.h>

int ShowWindow(void *hWnd, int nCmdShow)
{
    return 1;
}

int SetWindowPos(void *hWnd, void *hWndInsertAfter, int X, int Y, int cx, int cy, uint32_t uFlags)
{
    return 1;
}
