/* Stand-in for the window functions of the desktop's user32 library that the program calls. The
   window belongs to the host; here there is one window, handle 1, that keeps the title it is
   given and is always the active one. Built by start/start.csproj with the machine's C compiler. */
#include <string.h>

static char s_title[512];

void *FindWindow(const char *className, const char *windowName)
{
    (void)className;
    /* The player's window carries the product name until the program renames it. */
    return (windowName == NULL || s_title[0] == '\0' || strcmp(windowName, s_title) == 0) ? (void *)1 : NULL;
}

int SetWindowText(void *window, const char *title)
{
    if (window != (void *)1 || title == NULL)
    {
        return 0;
    }
    strncpy(s_title, title, sizeof(s_title) - 1);
    return 1;
}

void *GetActiveWindow(void)
{
    return (void *)1;
}

void SwitchToThisWindow(void *window, int altTab)
{
    (void)window;
    (void)altTab;
}
