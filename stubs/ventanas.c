/* Stand-in for the parts of Windows' user32.dll and gdi32.dll that Avisos calls, for Mono where
   Windows' window manager can't be had. There is no screen: UpdateLayeredWindow prints where the
   window would go and, when AVISOS_PNG names a file, writes there as PNG the frame it would show.
   Bitmaps are libgdiplus images, as Mono's Bitmap.GetHbitmap hands them out. */
#include <stdio.h>
#include <stdlib.h>
#include <stdint.h>

typedef struct { int32_t X, Y; } PUNTO;
typedef struct { int32_t An, Al; } TAM;
typedef struct { uint8_t Op, Banderas, Alfa, Formato; } MEZCLA;
typedef struct { void *objeto; } DC;   /* a DC remembers the object selected into it */
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } CLSID;

int GdipDisposeImage(void *imagen);
int GdipCloneImage(void *imagen, void **copia);
int GdipGetImageWidth(void *imagen, uint32_t *an);
int GdipGetImageHeight(void *imagen, uint32_t *al);
int GdipBitmapGetPixel(void *imagen, int x, int y, uint32_t *color);
int GdipBitmapSetPixel(void *imagen, int x, int y, uint32_t color);
int GdipSaveImageToFile(void *imagen, const uint16_t *ruta, const CLSID *codificador, const void *parametros);

static DC pantalla;

void *GetDC(void *ventana) { return &pantalla; }
int ReleaseDC(void *ventana, void *dc) { return 1; }
void *CreateCompatibleDC(void *dc) { return calloc(1, sizeof(DC)); }
int DeleteDC(void *dc) { free(dc); return 1; }
int DeleteObject(void *objeto) { return GdipDisposeImage(objeto) == 0; }

void *SelectObject(void *dc, void *objeto)
{
    void *previo = ((DC *)dc)->objeto;
    ((DC *)dc)->objeto = objeto;
    return previo;
}

/* Writes the frame as the window would show it: each pixel's alpha scaled by the constant alpha. */
static void Guardar(void *bitmap, uint8_t alfa, const char *ruta)
{
    static const CLSID png = { 0x557cf406, 0x1a04, 0x11d3, { 0x9a, 0x73, 0x00, 0x00, 0xf8, 0x1e, 0xf3, 0x2e } };
    void *copia;
    uint32_t an = 0, al = 0, color, x, y;
    uint16_t ruta16[4096];
    size_t i;
    if (!bitmap || GdipCloneImage(bitmap, &copia) != 0) return;
    GdipGetImageWidth(copia, &an);
    GdipGetImageHeight(copia, &al);
    for (y = 0; y < al; y++)
        for (x = 0; x < an; x++)
        {
            GdipBitmapGetPixel(copia, x, y, &color);
            GdipBitmapSetPixel(copia, x, y, ((color >> 24) * alfa + 127) / 255 << 24 | (color & 0xffffff));
        }
    /* The path is taken as ASCII. */
    for (i = 0; ruta[i] && i < 4095; i++) ruta16[i] = (unsigned char)ruta[i];
    ruta16[i] = 0;
    GdipSaveImageToFile(copia, ruta16, &png, NULL);
    GdipDisposeImage(copia);
}

int UpdateLayeredWindow(void *ventana, void *dcDestino, PUNTO *destino, TAM *tam, void *dcOrigen,
                        PUNTO *origen, int color, MEZCLA *mezcla, int banderas)
{
    const char *ruta = getenv("AVISOS_PNG");
    printf("UpdateLayeredWindow: %d,%d %dx%d alfa %d\n", destino->X, destino->Y, tam->An, tam->Al, mezcla->Alfa);
    fflush(stdout);
    if (ruta && *ruta) Guardar(((DC *)dcOrigen)->objeto, mezcla->Alfa, ruta);
    return 1;
}
