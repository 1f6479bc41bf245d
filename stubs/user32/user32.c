/* Stand-in for Windows' user32.dll under Mono: the file dialogs ask for the foreground window to
   own them; there is none to give, so they have no owner. */
void *GetForegroundWindow(void)
{
    return 0;
}
