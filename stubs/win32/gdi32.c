/* Stand-in for gdi32.dll (Windows GDI) under Mono: device-context state, solid brushes, rectangle regions,
 * clipping, stock objects and GetObject for a font, the calls the edit box makes. Not the real GDI: an HDC is
 * libgdiplus's GpGraphics* (Graphics.GetHdc), an HFONT libgdiplus's GpFont* (Font.ToHfont); the state that
 * GDI keeps in a DC is kept here per HDC, and drawing goes through a libgdiplus graphics made from the HDC. */
#define _GNU_SOURCE
#include <stdlib.h>
#include <string.h>
#include <pthread.h>
#include "win32.h"

#define NDC 64
enum { RGN_AND = 1, RGN_OR, RGN_XOR, RGN_DIFF, RGN_COPY };
enum { ERROR_RGN = 0, NULLREGION, SIMPLEREGION, COMPLEXREGION };
enum { TRANSPARENT = 1, OPAQUE = 2 };
#define NO_COLOR 0xFFFFFFFFu

static pthread_mutex_t lock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
static gdiobj *objects;
static gdiobj stock[20];
static dcstate dcs[NDC];
static unsigned clock_;

void w32_lock(void) { pthread_mutex_lock(&lock); }
void w32_unlock(void) { pthread_mutex_unlock(&lock); }

uint32_t argb(uint32_t c)
{
	return 0xFF000000u | (c & 0xFF) << 16 | (c & 0xFF00) | (c >> 16 & 0xFF);
}

/* The stock objects of GetStockObject, indexed as Windows numbers them. */
static void stock_init(void)
{
	static const uint32_t brushes[] = { 0xFFFFFF, 0xC0C0C0, 0x808080, 0x404040, 0x000000, NO_COLOR };
	if (stock[0].kind) return;
	for (int i = 0; i < 20; i++) stock[i].stock = 1;
	for (int i = 0; i < 6; i++) { stock[i].kind = KIND_BRUSH; stock[i].color = brushes[i]; }
	stock[6].kind = stock[7].kind = stock[8].kind = stock[19].kind = KIND_PEN;
	stock[6].color = 0xFFFFFF; stock[8].color = NO_COLOR;
	for (int i = 10; i <= 17; i++) if (i != 15) stock[i].kind = KIND_FONT;
	stock[18].kind = KIND_BRUSH; stock[18].color = 0xFFFFFF;
}

/* The object behind a handle made here, or NULL for anything else (libgdiplus's fonts). */
gdiobj *obj_find(void *h)
{
	stock_init();
	if ((gdiobj *)h >= stock && (gdiobj *)h < stock + 20) return ((gdiobj *)h)->kind ? h : NULL;
	for (gdiobj *o = objects; o; o = o->next) if (o == h) return o;
	return NULL;
}

static gdiobj *obj_new(int kind)
{
	gdiobj *o = calloc(1, sizeof *o);
	o->kind = kind;
	o->next = objects;
	objects = o;
	return o;
}

GpGraphics *mem_graphics(void)
{
	static GpGraphics *g;
	GpImage *bmp;
	if (!g && GdipCreateBitmapFromScan0(1, 1, 0, 0x26200A, NULL, &bmp) == 0) GdipGetImageGraphicsContext(bmp, &g);
	return g;
}

/* No wrapping, no clipping, trailing spaces measured. */
GpStringFormat *text_format(void)
{
	static GpStringFormat *f;
	if (!f) GdipCreateStringFormat(0x1000 | 0x4000 | 0x800, 0, &f);
	return f;
}

GpFont *handle_font(void *h)
{
	gdiobj *o = obj_find(h);
	if (!o) return h;
	if (o->kind != KIND_FONT) return NULL;
	if (!o->font) {
		GpFontFamily *fam;
		if (GdipGetGenericFontFamilySansSerif(&fam) == 0) GdipCreateFont(fam, 8.25f, 0, 3, &o->font);
	}
	return o->font;
}

/* The DC's state lives as long as libgdiplus's graphics: cairo drops the user data set on the graphics'
 * cairo context (its second field) when the graphics is deleted, and the state goes with it. */
typedef struct { int unused; } cairo_user_data_key_t;
int cairo_set_user_data(void *cr, const cairo_user_data_key_t *key, void *data, void (*destroy)(void *));
void *cairo_get_user_data(void *cr, const cairo_user_data_key_t *key);
static const cairo_user_data_key_t dc_key;

static void dc_gone(void *hdc)
{
	w32_lock();
	for (int i = 0; i < NDC; i++)
		if (dcs[i].hdc == hdc) {
			if (dcs[i].clip) GdipDeleteRegion(dcs[i].clip);
			memset(&dcs[i], 0, sizeof dcs[i]);
		}
	w32_unlock();
}

dcstate *dc_get(void *hdc)
{
	dcstate *dc = dcs;
	stock_init();
	for (int i = 0; i < NDC; i++) {
		if (dcs[i].hdc == hdc) { dcs[i].used = ++clock_; return &dcs[i]; }
		if (dcs[i].used < dc->used) dc = &dcs[i];
	}
	/* A DC not seen before (or the least used one's slot) starts with GDI's defaults. */
	if (dc->clip) GdipDeleteRegion(dc->clip);
	memset(dc, 0, sizeof *dc);
	void *ct = hdc ? ((void **)hdc)[1] : NULL;
	if (ct && !cairo_get_user_data(ct, &dc_key)) cairo_set_user_data(ct, &dc_key, hdc, dc_gone);
	dc->hdc = hdc;
	dc->used = ++clock_;
	dc->font = &stock[13];
	dc->brush = &stock[0];
	dc->pen = &stock[7];
	dc->bk_color = 0xFFFFFF;
	dc->bk_mode = OPAQUE;
	return dc;
}

GpFont *dc_font(dcstate *dc)
{
	return handle_font(dc->font);
}

/* A graphics on the DC's surface, clipped to the DC's clip region and to clip when given. */
GpGraphics *dc_begin(dcstate *dc, const RECT *clip)
{
	GpGraphics *g = NULL;
	if (GdipCreateFromHDC(dc->hdc, &g) != 0) return NULL;
	if (dc->clip) GdipSetClipRegion(g, dc->clip, CombineModeReplace);
	if (clip) GdipSetClipRectI(g, clip->left, clip->top, clip->right - clip->left, clip->bottom - clip->top, CombineModeIntersect);
	return g;
}

void dc_fill(GpGraphics *g, uint32_t colorref, int x, int y, int w, int h)
{
	GpBrush *b;
	if (colorref == NO_COLOR || w <= 0 || h <= 0 || GdipCreateSolidFill(argb(colorref), &b) != 0) return;
	GdipFillRectangleI(g, b, x, y, w, h);
	GdipDeleteBrush(b);
}

static int rgn_type(GpRegion *r)
{
	static GpMatrix *m;
	unsigned n = 0;
	if (!m) GdipCreateMatrix(&m);
	if (GdipGetRegionScansCount(r, &n, m) != 0) return ERROR_RGN;
	return n == 0 ? NULLREGION : n == 1 ? SIMPLEREGION : COMPLEXREGION;
}

static GpRegion *clip_or_infinite(dcstate *dc)
{
	GpRegion *r = dc->clip;
	if (!r) GdipCreateRegion(&r);
	return r;
}

static int select_clip(void *hdc, void *hrgn, int mode)
{
	static const int modes[] = { 0, CombineModeIntersect, CombineModeUnion, CombineModeXor, CombineModeExclude };
	dcstate *dc = dc_get(hdc);
	gdiobj *o = obj_find(hrgn);
	if (o && o->kind != KIND_REGION) return ERROR_RGN;
	if (mode == RGN_COPY) {
		if (dc->clip) GdipDeleteRegion(dc->clip);
		dc->clip = NULL;
		if (!o) return SIMPLEREGION;
		GdipCloneRegion(o->rgn, &dc->clip);
	} else {
		if (!o || mode < RGN_AND || mode > RGN_DIFF) return ERROR_RGN;
		dc->clip = clip_or_infinite(dc);
		GdipCombineRegionRegion(dc->clip, o->rgn, modes[mode]);
	}
	return rgn_type(dc->clip);
}

void *SelectObject(void *hdc, void *h)
{
	void *old = NULL;
	gdiobj *o;
	if (!hdc || !h) return NULL;
	w32_lock();
	dcstate *dc = dc_get(hdc);
	o = obj_find(h);
	if (!o || o->kind == KIND_FONT) { old = dc->font; dc->font = h; }
	else if (o->kind == KIND_BRUSH) { old = dc->brush; dc->brush = o; }
	else if (o->kind == KIND_PEN) { old = dc->pen; dc->pen = o; }
	else old = (void *)(intptr_t)select_clip(hdc, h, RGN_COPY);
	w32_unlock();
	return old;
}

int DeleteObject(void *h)
{
	w32_lock();
	gdiobj *o = obj_find(h), **p;
	/* A font handle from Font.ToHfont is the Font's own GpFont*, which its Font frees. */
	if (o && !o->stock) {
		for (p = &objects; *p != o; p = &(*p)->next) ;
		*p = o->next;
		for (int i = 0; i < NDC; i++) {
			if (dcs[i].brush == o) dcs[i].brush = &stock[0];
			if (dcs[i].pen == o) dcs[i].pen = &stock[7];
		}
		if (o->rgn) GdipDeleteRegion(o->rgn);
		free(o);
	}
	w32_unlock();
	return h != NULL;
}

void *GetStockObject(int i)
{
	w32_lock();
	gdiobj *o = i >= 0 && i < 20 ? obj_find(&stock[i]) : NULL;
	w32_unlock();
	return o;
}

void *CreateSolidBrush(uint32_t color)
{
	w32_lock();
	gdiobj *o = obj_new(KIND_BRUSH);
	o->color = color & 0xFFFFFF;
	w32_unlock();
	return o;
}

void *CreateRectRgn(int l, int t, int r, int b)
{
	GpRect rc = { l < r ? l : r, t < b ? t : b, abs(r - l), abs(b - t) };
	w32_lock();
	gdiobj *o = obj_new(KIND_REGION);
	if (rc.Width && rc.Height) GdipCreateRegionRectI(&rc, &o->rgn);
	else { GdipCreateRegion(&o->rgn); GdipSetEmpty(o->rgn); }
	w32_unlock();
	return o;
}

void *CreateRectRgnIndirect(const RECT *rc)
{
	return CreateRectRgn(rc->left, rc->top, rc->right, rc->bottom);
}

int ExtSelectClipRgn(void *hdc, void *hrgn, int mode)
{
	w32_lock();
	int r = select_clip(hdc, hrgn, mode);
	w32_unlock();
	return r;
}

int SelectClipRgn(void *hdc, void *hrgn)
{
	return ExtSelectClipRgn(hdc, hrgn, RGN_COPY);
}

/* 1 with a copy of the clip region in hrgn, 0 when the DC has none, -1 on error. */
int GetClipRgn(void *hdc, void *hrgn)
{
	int r = -1;
	w32_lock();
	dcstate *dc = dc_get(hdc);
	gdiobj *o = obj_find(hrgn);
	if (o && o->kind == KIND_REGION) {
		r = dc->clip != NULL;
		if (r) { GdipDeleteRegion(o->rgn); GdipCloneRegion(dc->clip, &o->rgn); }
	}
	w32_unlock();
	return r;
}

int ExcludeClipRect(void *hdc, int l, int t, int r, int b)
{
	GpRect rc = { l, t, r - l, b - t };
	w32_lock();
	dcstate *dc = dc_get(hdc);
	dc->clip = clip_or_infinite(dc);
	if (rc.Width > 0 && rc.Height > 0) GdipCombineRegionRectI(dc->clip, &rc, CombineModeExclude);
	int type = rgn_type(dc->clip);
	w32_unlock();
	return type;
}

/* Sets one of the DC's values and answers the one it had. */
static uint32_t dc_set(void *hdc, size_t field, uint32_t v)
{
	w32_lock();
	uint32_t *p = (uint32_t *)((char *)dc_get(hdc) + field), old = *p;
	*p = v;
	w32_unlock();
	return old;
}

uint32_t SetTextColor(void *hdc, uint32_t color) { return dc_set(hdc, offsetof(dcstate, text_color), color & 0xFFFFFF); }
unsigned SetTextAlign(void *hdc, unsigned mode) { return dc_set(hdc, offsetof(dcstate, align), mode); }

int SetBkMode(void *hdc, int mode)
{
	return mode == TRANSPARENT || mode == OPAQUE ? (int)dc_set(hdc, offsetof(dcstate, bk_mode), mode) : 0;
}

/* A font's LOGFONT (A: 60 bytes, W: 92) or a brush's LOGBRUSH; with no buffer, the size it needs. */
static intptr_t get_object(void *h, int cb, void *buf, int wide)
{
	unsigned char lf[92];
	int size = 0;
	w32_lock();
	gdiobj *o = obj_find(h);
	if (!o || o->kind == KIND_FONT) {
		GpFont *f = handle_font(h);
		size = wide ? 92 : 60;
		if (buf && (wide ? GdipGetLogFontW(f, mem_graphics(), lf) : GdipGetLogFontA(f, mem_graphics(), lf)) != 0) size = 0;
	} else if (o->kind == KIND_BRUSH) {
		struct { uint32_t style, color; uintptr_t hatch; } lb = { o->color == NO_COLOR, o->color == NO_COLOR ? 0 : o->color, 0 };
		size = sizeof lb;
		memcpy(lf, &lb, size);
	}
	w32_unlock();
	if (!buf) return size;
	if (size > cb) size = cb;
	memcpy(buf, lf, size);
	return size;
}

intptr_t GetObject(void *h, int cb, void *buf) { return get_object(h, cb, buf, 0); }
intptr_t GetObjectA(void *h, int cb, void *buf) { return get_object(h, cb, buf, 0); }
intptr_t GetObjectW(void *h, int cb, void *buf) { return get_object(h, cb, buf, 1); }
