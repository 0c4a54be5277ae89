/* Stand-in for the two user32.dll calls that Setup.Setup_MouseDown makes to drag its window.
   There is no user32 under Mono: this library answers success and moves nothing. */

int ReleaseCapture(void)
{
    return 1;
}

int SendMessage(void *hWnd, int Msg, int wParam, int lParam)
{
    return 0;
}
