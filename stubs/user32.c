/*
 * Stand-in for user32.dll, the Win32 library that Mono on Linux lacks.
 * Only the two exports BlogReader calls: SendMessage (LVIItem's comment indent,
 * ListViewItemComparer's sort marks) and ShowWindow (frmTaskbarNotifier).
 * Built by stubs/Stubs.csproj into libuser32.so beside BlogReader.exe; Mono finds it
 * for both "user32.dll" and "user32".
 */
#include <stdint.h>

/* There is no native list view or header window: nothing is sent, 0 is answered. */
intptr_t SendMessage(void *hWnd, int msg, intptr_t wParam, void *lParam)
{
    (void)hWnd; (void)msg; (void)wParam; (void)lParam;
    return 0;
}

/* A Win32 call can't map a Mono form on X11; the form shows itself. Nonzero: success. */
int ShowWindow(void *hWnd, int nCmdShow)
{
    (void)hWnd; (void)nCmdShow;
    return 1;
}
