/*
 * Stand-in for the Windows user32 menu functions that clsDisplay.DisableCloseButton imports
 * (GetSystemMenu, GetMenuItemCount, RemoveMenu, DrawMenuBar). X11 windows have no Windows system
 * menu, so each does nothing and reports no menu. Built into libuser32.so, which
 * BackgroundProcessor.exe.config maps user32.dll to.
 */
#include <stdint.h>

intptr_t GetSystemMenu(int hWnd, int bRevert) { return 0; }
intptr_t GetMenuItemCount(int hMenu) { return 0; }
intptr_t RemoveMenu(int hMenu, int nPosition, int wFlags) { return 0; }
intptr_t DrawMenuBar(int hWnd) { return 0; }
