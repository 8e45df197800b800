/*
 * Native stand-in for the Windows msimg32.dll GradientFill (rectangle modes), which is not available
 * on Linux. Built by the build with gcc as libmsimg32.so beside the binaries (linked to libgdiplus)
 * so that Mono resolves DllImport("msimg32.dll") to it. Under Mono, Graphics.GetHdc hands out
 * libgdiplus' GpGraphics itself and marks it busy, so the fill releases that "DC", paints each
 * rectangle with a linear gradient brush and takes the DC again for the caller's ReleaseHdc.
 */
typedef struct { int x, y; unsigned short red, green, blue, alpha; } TRIVERTEX;
typedef struct { unsigned int upper_left, lower_right; } GRADIENT_RECT;
typedef struct { int x, y, width, height; } GpRect;

int GdipReleaseDC(void *graphics, void *hdc);
int GdipGetDC(void *graphics, void **hdc);
int GdipCreateLineBrushFromRectI(const GpRect *rect, unsigned int color1, unsigned int color2,
                                 int mode, int wrap_mode, void **brush);
int GdipFillRectangleI(void *graphics, void *brush, int x, int y, int width, int height);
int GdipDeleteBrush(void *brush);

static unsigned int argb(const TRIVERTEX *v)
{
    return 0xff000000u | (unsigned int)(v->red >> 8) << 16 | (unsigned int)(v->green >> 8) << 8 | (v->blue >> 8);
}

/* mode 0 = GRADIENT_FILL_RECT_H (left to right), 1 = GRADIENT_FILL_RECT_V (top to bottom). */
int GradientFill(void *hdc, const TRIVERTEX *vertices, unsigned int num_vertex,
                 const GRADIENT_RECT *mesh, unsigned int num_mesh, unsigned int mode)
{
    void *graphics = hdc, *brush;
    unsigned int i;
    int ok = mode <= 1;
    GdipReleaseDC(graphics, hdc);
    for (i = 0; ok && i < num_mesh; i++) {
        const TRIVERTEX *a, *b;
        GpRect rc;
        if (mesh[i].upper_left >= num_vertex || mesh[i].lower_right >= num_vertex) {
            ok = 0;
            break;
        }
        a = &vertices[mesh[i].upper_left];
        b = &vertices[mesh[i].lower_right];
        rc.x = a->x;
        rc.y = a->y;
        rc.width = b->x - a->x;
        rc.height = b->y - a->y;
        if (rc.width <= 0 || rc.height <= 0)
            continue;
        /* WrapModeTileFlipXY (3) so the last pixel does not wrap back to the start colour */
        ok = GdipCreateLineBrushFromRectI(&rc, argb(a), argb(b), (int)mode, 3, &brush) == 0;
        if (ok) {
            ok = GdipFillRectangleI(graphics, brush, rc.x, rc.y, rc.width, rc.height) == 0;
            GdipDeleteBrush(brush);
        }
    }
    GdipGetDC(graphics, &hdc);
    return ok;
}
