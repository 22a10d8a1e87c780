/* Stand-in for Windows' user32, which the launcher calls to drag its borderless window
 * (frmUpdater_MouseDown). Mono has no user32 with these two, so each is here with the form's
 * signature and does nothing: there is no window manager here to move the window.
 * `start` builds it as libuser32.so in the install folder, where Mono looks first. */

void ReleaseCapture(void)
{
}

void SendMessageA(int hWnd, int wMsg, int wParam, int lParam)
{
}
