/* Stand-in for the program's native window plug-in (WindowHandler), which the player loads beside
   the program. The window belongs to the host; here there is none, so the smallest size asked for
   is kept and nothing else happens. Built by start/start.csproj with the machine's C compiler. */
static int s_minimumWidth;
static int s_minimumHeight;

void setMinimumWindowSize(int width, int height)
{
    s_minimumWidth = width;
    s_minimumHeight = height;
}
