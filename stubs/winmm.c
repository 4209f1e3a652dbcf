/* Stand-in for winmm.dll's mciSendString (the Windows Media Control Interface), which the music player
 * entity calls to open, play and close its sound file. Plain replacement so the library runs here: it
 * plays nothing and answers success (0). When the environment variable MCI_LOG names
 * a file, each command string is appended to it as one line, so a test can see the commands in order.
 * Mono loads it as libwinmm.so for DllImport("winmm.dll"). */
#include <stdio.h>
#include <stdlib.h>

int mciSendStringA(const char *cmd, char *ret, unsigned int len, void *hwnd)
{
    const char *log = getenv("MCI_LOG");
    if (log != NULL && cmd != NULL)
    {
        FILE *f = fopen(log, "a");
        if (f != NULL)
        {
            fprintf(f, "%s\n", cmd);
            fclose(f);
        }
    }
    return 0;
}
