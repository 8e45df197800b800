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

/* Hue to one RGB channel (0..240 scale) between the two magic numbers m1 and m2. */
static int hue_to_rgb(int m1, int m2, int hue)
{
    if (hue < 0)
        hue += 240;
    if (hue > 240)
        hue -= 240;
    if (hue < 40)
        return m1 + ((m2 - m1) * hue + 20) / 40;
    if (hue < 120)
        return m2;
    if (hue < 160)
        return m1 + ((m2 - m1) * (160 - hue) + 20) / 40;
    return m1;
}

/* Converts hue, luminance and saturation (each 0..240) to a COLORREF 0x00BBGGRR. */
unsigned int ColorHLSToRGB(unsigned short hue, unsigned short lum, unsigned short sat)
{
    int r, g, b, m1, m2;
    if (sat == 0) {
        r = g = b = lum * 255 / 240;
    } else {
        m2 = lum <= 120 ? (lum * (240 + sat) + 120) / 240 : lum + sat - (lum * sat + 120) / 240;
        m1 = 2 * lum - m2;
        r = (hue_to_rgb(m1, m2, hue + 80) * 255 + 120) / 240;
        g = (hue_to_rgb(m1, m2, hue) * 255 + 120) / 240;
        b = (hue_to_rgb(m1, m2, hue - 80) * 255 + 120) / 240;
    }
    return (unsigned int)r | ((unsigned int)g << 8) | ((unsigned int)b << 16);
}
