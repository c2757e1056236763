/* Shared part of the native stand-in for the Windows libraries Usp10.dll, gdi32.dll and user32.dll
 * that the edit box calls (Bridarix.dll.config maps them to libwin32stub.so under Mono).
 * Under Mono an HDC from Graphics.GetHdc is libgdiplus's GpGraphics* and an HFONT from Font.ToHfont is
 * libgdiplus's GpFont*: the library keeps a small GDI state per HDC and measures and draws through the
 * libgdiplus flat API, whose few functions are declared here. */
#ifndef WIN32STUB_H
#define WIN32STUB_H

#include <stddef.h>
#include <stdint.h>

typedef uint16_t WCHAR;
typedef int GpStatus;
typedef void GpGraphics, GpFont, GpFontFamily, GpBrush, GpPen, GpRegion, GpStringFormat, GpImage, GpMatrix;
typedef struct { float X, Y, Width, Height; } RectF;
typedef struct { int X, Y, Width, Height; } GpRect;
typedef struct { int32_t left, top, right, bottom; } RECT;

/* libgdiplus flat API (every call answers a status, 0 = Ok) */
GpStatus GdipCreateFromHDC(void *hdc, GpGraphics **g);
GpStatus GdipDeleteGraphics(GpGraphics *g);
GpStatus GdipCreateBitmapFromScan0(int w, int h, int stride, int format, void *scan0, GpImage **bmp);
GpStatus GdipGetImageGraphicsContext(GpImage *img, GpGraphics **g);
GpStatus GdipCreateStringFormat(int flags, uint16_t lang, GpStringFormat **fmt);
GpStatus GdipMeasureString(GpGraphics *g, const WCHAR *s, int len, GpFont *f, const RectF *layout,
	GpStringFormat *fmt, RectF *box, int *fitted, int *lines);
GpStatus GdipDrawString(GpGraphics *g, const WCHAR *s, int len, GpFont *f, const RectF *layout,
	GpStringFormat *fmt, GpBrush *b);
GpStatus GdipCloneFont(GpFont *f, GpFont **clone);
GpStatus GdipDeleteFont(GpFont *f);
GpStatus GdipGetGenericFontFamilySansSerif(GpFontFamily **fam);
GpStatus GdipCreateFont(GpFontFamily *fam, float size, int style, int unit, GpFont **f);
GpStatus GdipGetFontHeight(GpFont *f, GpGraphics *g, float *h);
GpStatus GdipGetLogFontA(GpFont *f, GpGraphics *g, void *lf);
GpStatus GdipGetLogFontW(GpFont *f, GpGraphics *g, void *lf);
GpStatus GdipCreateSolidFill(uint32_t argb, GpBrush **b);
GpStatus GdipDeleteBrush(GpBrush *b);
GpStatus GdipFillRectangleI(GpGraphics *g, GpBrush *b, int x, int y, int w, int h);
GpStatus GdipCreatePen1(uint32_t argb, float width, int unit, GpPen **p);
GpStatus GdipSetPenDashStyle(GpPen *p, int style);
GpStatus GdipDrawRectangleI(GpGraphics *g, GpPen *p, int x, int y, int w, int h);
GpStatus GdipDeletePen(GpPen *p);
GpStatus GdipCreateRegion(GpRegion **r);
GpStatus GdipCreateRegionRectI(const GpRect *rc, GpRegion **r);
GpStatus GdipCloneRegion(GpRegion *r, GpRegion **clone);
GpStatus GdipCombineRegionRegion(GpRegion *r, GpRegion *r2, int mode);
GpStatus GdipCombineRegionRectI(GpRegion *r, const GpRect *rc, int mode);
GpStatus GdipGetRegionScansCount(GpRegion *r, unsigned *count, GpMatrix *m);
GpStatus GdipSetEmpty(GpRegion *r);
GpStatus GdipDeleteRegion(GpRegion *r);
GpStatus GdipCreateMatrix(GpMatrix **m);
GpStatus GdipSetClipRegion(GpGraphics *g, GpRegion *r, int mode);
GpStatus GdipSetClipRectI(GpGraphics *g, int x, int y, int w, int h, int mode);

enum { CombineModeReplace, CombineModeIntersect, CombineModeUnion, CombineModeXor, CombineModeExclude };

/* GDI objects made here carry a tag; anything else handed in as a handle is libgdiplus's font. */
enum { KIND_BRUSH = 1, KIND_PEN, KIND_FONT, KIND_REGION };
typedef struct gdiobj {
	int kind, stock;
	uint32_t color;         /* COLORREF of a brush or pen */
	GpRegion *rgn;          /* region */
	GpFont *font;           /* stock font */
	struct gdiobj *next;
} gdiobj;

/* The state GDI keeps in a device context. */
typedef struct {
	void *hdc;
	unsigned used;
	void *font;             /* HFONT selected: a GpFont* or a stock font object */
	gdiobj *brush, *pen;
	GpRegion *clip;         /* NULL: no clip region */
	uint32_t text_color, bk_color, bk_mode, align;
} dcstate;

void w32_lock(void);
void w32_unlock(void);
gdiobj *obj_find(void *h);
dcstate *dc_get(void *hdc);
GpFont *dc_font(dcstate *dc);
GpFont *handle_font(void *hfont);
GpGraphics *dc_begin(dcstate *dc, const RECT *clip);
void dc_fill(GpGraphics *g, uint32_t colorref, int x, int y, int w, int h);
GpGraphics *mem_graphics(void);
GpStringFormat *text_format(void);
uint32_t argb(uint32_t colorref);

#endif
