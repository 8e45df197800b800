/*
 * Native stand-in for the Windows shlwapi.dll (Windows Shell Lightweight Utility API), which is not
 * available on Linux. Built by the build with gcc as libshlwapi.so beside the binaries so that Mono
 * resolves DllImport("shlwapi.dll") to it. Only the functions the project calls are provided.
 * Strings arrive as UTF-8 (CharSet.Auto under Mono). As on Windows, the path is edited in place
 * and the pointer returned points into it. A trailing '/' counts as a separator as well as '\\',
 * since under Mono the paths end in the Linux separator.
 */
#include <string.h>

static int is_separator(char c)
{
    return c == '\\' || c == '/';
}

/* Adds a trailing backslash to a path that does not end in a separator; returns the path's new end. */
char *PathAddBackslash(char *path)
{
    size_t len;
    if (path == NULL)
        return NULL;
    len = strlen(path);
    if (len > 0 && !is_separator(path[len - 1])) {
        path[len++] = '\\';
        path[len] = '\0';
    }
    return path + len;
}

/* Removes one trailing separator from the path (not from a root such as "C:\" or "/"); returns the
   place of the path's last character. */
char *PathRemoveBackslash(char *path)
{
    size_t len;
    if (path == NULL)
        return NULL;
    len = strlen(path);
    if (len == 0)
        return path;
    if (len > 1 && is_separator(path[len - 1]) && !(len == 3 && path[1] == ':'))
        path[len - 1] = '\0';
    return path + len - 1;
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
