/* Stand-in for the key database client IFluxGetRadio.dll (the key database server can't be
   reached here). It answers from a key file named by the environment variable
   IFLUX_KEY_FILE: one "serial;radiokey" line per device. Like the database, it answers only
   a caller that names its client id. Returned strings are heap-allocated: Mono frees them. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static FILE *openKeyFile(void)
{
    const char *path = getenv("IFLUX_KEY_FILE");
    return (path && *path) ? fopen(path, "r") : NULL;
}

char *GetRadioNumberP(const char *clientId, const char *serial, const char *pass)
{
    char line[512];
    char *found = NULL;
    FILE *f;
    if (clientId == NULL || *clientId == '\0' || serial == NULL || (f = openKeyFile()) == NULL)
        return NULL;
    while (found == NULL && fgets(line, sizeof(line), f) != NULL) {
        char *sep = strchr(line, ';');
        if (sep == NULL) continue;
        *sep = '\0';
        if (strcmp(line, serial) == 0) {
            char *key = sep + 1;
            key[strcspn(key, "\r\n")] = '\0';
            found = strdup(key);
        }
    }
    fclose(f);
    return found;
}

int GetRadioTest(void)
{
    FILE *f = openKeyFile();
    if (f == NULL) return 0;
    fclose(f);
    return 1;
}
