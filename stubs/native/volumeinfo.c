/* Stand-in for kernel32's GetVolumeInformation (Windows only), for ValidateInstall under Mono.
   Gives the serial of the file system that the path lies on; a path that does not exist
   (such as "/:\" built from a drive letter) is cut back to its nearest existing parent. */
#include <stdint.h>
#include <string.h>
#include <sys/statvfs.h>

long GetVolumeInformation(const char *path, char *volumeName, uint32_t volumeNameSize,
                          uint32_t *serial, uint32_t *maxComponentLength, uint32_t *flags,
                          char *fsName, uint32_t fsNameSize)
{
    char buf[4096];
    struct statvfs st;
    strncpy(buf, path ? path : "/", sizeof(buf) - 1);
    buf[sizeof(buf) - 1] = '\0';
    while (statvfs(buf, &st) != 0) {
        char *slash = strrchr(buf, '/');
        if (slash == NULL || slash == buf) { strcpy(buf, "/"); if (statvfs(buf, &st) != 0) return 0; break; }
        *slash = '\0';
    }
    if (serial) *serial = (uint32_t)st.f_fsid;
    if (maxComponentLength) *maxComponentLength = (uint32_t)st.f_namemax;
    if (flags) *flags = 0;
    if (volumeName && volumeNameSize > 0) volumeName[0] = '\0';
    if (fsName && fsNameSize > 0) fsName[0] = '\0';
    return 1;
}
