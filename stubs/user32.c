/* Stand-in for the two user32.dll functions that MainForm calls, which X11 lacks: there is no
   window system menu under Mono, so GetSystemMenu hands back a dummy handle and InsertMenu adds
   nothing. Built into libuser32.so beside the exe on non-Windows builds. */
#include <stdint.h>

intptr_t GetSystemMenu(intptr_t hWnd, int bRevert) {
    return hWnd;
}

int InsertMenu(intptr_t hMenu, int32_t wPosition, int32_t wFlags, int32_t wIDNewItem, const char *lpNewItem) {
    return 1;
}
