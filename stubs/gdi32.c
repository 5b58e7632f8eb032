/* Stand-in for Windows' gdi32 under Mono: GetDeviceCaps answers libgdiplus' DPI for LOGPIXELSX/Y. */
int GdipGetDC(void *, void **);
int GdipReleaseDC(void *, void *);
int GdipGetDpiX(void *, float *);
int GdipGetDpiY(void *, float *);

int GetDeviceCaps(void *hdc, int index)
{
    float dpi = 0;
    if (index != 88 && index != 90)
        return 0;
    GdipReleaseDC(hdc, hdc); /* Mono's HDC is the graphics itself, busy until released */
    (index == 88 ? GdipGetDpiX : GdipGetDpiY)(hdc, &dpi);
    GdipGetDC(hdc, &hdc);
    return (int)dpi;
}
