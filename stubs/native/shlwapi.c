/*
 * Native stand-in for the Windows shlwapi.dll (Windows Shell Lightweight Utility API), which is not
 * available on Linux. Built by the build with gcc as libshlwapi.so beside the binaries so that Mono
 * resolves DllImport("shlwapi.dll") to it. Only the functions the project calls are provided.
 * Strings arrive as UTF-8 (CharSet.Auto under Mono). A returned string is newly allocated memory
 * because Mono frees the string a P/Invoke call returns.
 */
#include <stdlib.h>
#include <string.h>

static char *copy_with_room(const char *path, size_t extra)
{
    size_t len = path ? strlen(path) : 0;
    char *result = (char *)malloc(len + extra + 1);
    if (result == NULL)
        return NULL;
    if (len)
        memcpy(result, path, len);
    result[len] = '\0';
    return result;
}

/* Adds a trailing backslash to the path when it has none; returns the resulting path. */
char *PathAddBackslash(const char *path)
{
    char *result = copy_with_room(path, 1);
    size_t len;
    if (result == NULL)
        return NULL;
    len = strlen(result);
    if (len == 0 || result[len - 1] != '\\') {
        result[len] = '\\';
        result[len + 1] = '\0';
    }
    return result;
}

/* Removes one trailing backslash from the path (not from a root such as "C:\" or "\"); returns the result. */
char *PathRemoveBackslash(char *path)
{
    char *result = copy_with_room(path, 0);
    size_t len;
    if (result == NULL)
        return NULL;
    len = strlen(result);
    if (len > 1 && result[len - 1] == '\\' && !(len == 3 && result[1] == ':'))
        result[len - 1] = '\0';
    if (path != NULL)
        strcpy(path, result);
    return result;
}
