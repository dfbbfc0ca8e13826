/* Stand-in for the two user32.dll calls of the activation dialog (009 frmMain). There is no Windows
   desktop and no installer splash window here: GetDesktopWindow gives no window (0), and SendMessage
   to the splash window has nothing to send to, so it answers 0. */
#include <stdint.h>

intptr_t GetDesktopWindow(void)
{
    return 0;
}

intptr_t SendMessage(intptr_t hWnd, uint32_t msg, intptr_t wParam, intptr_t lParam)
{
    (void)hWnd; (void)msg; (void)wParam; (void)lParam;
    return 0;
}
