/* Stand-in for SysStatsGo.dll, the native library that hands SystemStatsOHM's screens to the
   device engine (not available here). Built by SysStatsGo.targets with gcc as SysStatsGo.dll.so,
   the name that .NET tries for DllImport("SysStatsGo.dll") on Linux.
   Each screen it is sent is written as one line to the file named by SYSSTATSGO_SCREENS, else to
   stdout. pollSettingsChanges hands back the first line queued in the file named by
   SYSSTATSGO_SETTINGS (default: SysStatsGo.settings in the current folder) and takes it off the
   file, or "" when none is queued; the caller frees the string with freeCString. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define TEXT_MAX 64 /* a screen line is short; no text is read past this */

static void writeScreen(const char *kind, const char *title, const char *line1, const char *line2, int cmd)
{
    const char *path = getenv("SYSSTATSGO_SCREENS");
    FILE *out = path ? fopen(path, "a") : NULL;
    if (!out)
        out = stdout;
    fprintf(out, "[SysStatsGo %s, cmd %d] %.*s | %.*s | %.*s\n", kind, cmd,
            TEXT_MAX, title, TEXT_MAX, line1, TEXT_MAX, line2);
    if (out == stdout)
        fflush(out);
    else
        fclose(out);
}

void gsInit(void)
{
    writeScreen("init", "SystemStatsOHM", "", "", -1);
}

void comsInit(void)
{
}

void sendGameSenseEvent(const char *title, const char *line1, const char *line2, int cmd)
{
    writeScreen("screen", title, line1, line2, cmd);
}

void sendGameSenseTempEvent(const char *title, const char *line1, const char *line2, int cmd)
{
    writeScreen("temp screen", title, line1, line2, cmd);
}

/* The memory screen: used share and used/total GB, from /proc/meminfo. */
void MEM_data(void)
{
    char line[256], usage[32], amount[32];
    double totalKb = 0, availableKb = 0;
    FILE *meminfo = fopen("/proc/meminfo", "r");
    while (meminfo && fgets(line, sizeof line, meminfo)) {
        sscanf(line, "MemTotal: %lf", &totalKb);
        sscanf(line, "MemAvailable: %lf", &availableKb);
    }
    if (meminfo)
        fclose(meminfo);
    double usedGb = (totalKb - availableKb) / 1048576, totalGb = totalKb / 1048576;
    snprintf(usage, sizeof usage, "%.1f %%", totalKb > 0 ? 100 * (totalKb - availableKb) / totalKb : 0);
    snprintf(amount, sizeof amount, "%.1f/%.1f GB", usedGb, totalGb);
    writeScreen("screen", "MEM", usage, amount, 2);
}

char *pollSettingsChanges(void)
{
    const char *path = getenv("SYSSTATSGO_SETTINGS");
    if (!path)
        path = "SysStatsGo.settings";
    FILE *queue = fopen(path, "r");
    if (!queue)
        return strdup("");
    fseek(queue, 0, SEEK_END);
    long size = ftell(queue);
    rewind(queue);
    char *queued = calloc(size + 1, 1);
    size = (long)fread(queued, 1, size, queue);
    fclose(queue);

    char *rest = strchr(queued, '\n');
    size_t length = rest ? (size_t)(rest - queued) : (size_t)size;
    if (length > 0 && queued[length - 1] == '\r')
        length--;
    char *first = strndup(queued, length);
    queue = fopen(path, "w");
    if (queue) {
        fputs(rest ? rest + 1 : "", queue);
        fclose(queue);
    }
    free(queued);
    return first;
}

void freeCString(char *text)
{
    free(text);
}
