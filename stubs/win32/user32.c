/* Stand-in for user32.dll (Windows USER) under Mono: rectangle fill, frame, focus rectangle and inflate on a
 * device context of this library (gdi32.c), a plain caret and the mouse cursor info. The caret is not drawn:
 * like Windows' it belongs to the calling thread, and its window, size, position, hide count and the blink
 * time are kept here, which GetCaretPos answers. */
#include <dlfcn.h>
#include "win32.h"

typedef struct { int32_t x, y; } POINT;

static int fill_rect(void *hdc, const RECT *rc, void *hbr, int frame)
{
	w32_lock();
	gdiobj *o = obj_find(hbr);
	dcstate *dc = dc_get(hdc);
	GpGraphics *g = o && o->kind == KIND_BRUSH ? dc_begin(dc, NULL) : NULL;
	if (g) {
		int l = rc->left, t = rc->top, w = rc->right - l, h = rc->bottom - t;
		if (!frame) dc_fill(g, o->color, l, t, w, h);
		else if (w > 0 && h > 0) {
			dc_fill(g, o->color, l, t, w, 1);
			dc_fill(g, o->color, l, rc->bottom - 1, w, 1);
			dc_fill(g, o->color, l, t, 1, h);
			dc_fill(g, o->color, rc->right - 1, t, 1, h);
		}
		GdipDeleteGraphics(g);
	}
	w32_unlock();
	return g != NULL;
}

int FillRect(void *hdc, const RECT *rc, void *hbr) { return fill_rect(hdc, rc, hbr, 0); }
int FrameRect(void *hdc, const RECT *rc, void *hbr) { return fill_rect(hdc, rc, hbr, 1); }

/* A dotted frame one pixel inside the rectangle's right and bottom edges. */
int DrawFocusRect(void *hdc, const RECT *rc)
{
	GpPen *pen;
	w32_lock();
	GpGraphics *g = dc_begin(dc_get(hdc), NULL);
	if (g && GdipCreatePen1(0xFF000000u, 1.0f, 2, &pen) == 0) {
		GdipSetPenDashStyle(pen, 2);
		GdipDrawRectangleI(g, pen, rc->left, rc->top, rc->right - rc->left - 1, rc->bottom - rc->top - 1);
		GdipDeletePen(pen);
	}
	if (g) GdipDeleteGraphics(g);
	w32_unlock();
	return g != NULL;
}

int InflateRect(RECT *rc, int dx, int dy)
{
	if (!rc) return 0;
	rc->left -= dx; rc->right += dx;
	rc->top -= dy; rc->bottom += dy;
	return 1;
}

static __thread struct { void *hwnd; int exists, x, y, w, h, hidden; } caret;
static unsigned blink_time = 530;

/* A new caret replaces the thread's old one and starts hidden; width 0 takes the border width, 1. */
int CreateCaret(void *hwnd, void *bitmap, int w, int h)
{
	if (!hwnd) return 0;
	caret.hwnd = hwnd;
	caret.exists = 1;
	caret.w = w ? w : 1;
	caret.h = h ? h : 1;
	caret.hidden = 1;
	return 1;
}

int DestroyCaret(void)
{
	int had = caret.exists;
	caret.exists = 0;
	caret.hwnd = 0;
	return had;
}

/* Hiding accumulates: each HideCaret needs its own ShowCaret before the caret shows. */
static int owns(void *hwnd) { return caret.exists && (!hwnd || hwnd == caret.hwnd); }
int HideCaret(void *hwnd) { if (!owns(hwnd)) return 0; caret.hidden++; return 1; }
int ShowCaret(void *hwnd) { if (!owns(hwnd)) return 0; if (caret.hidden) caret.hidden--; return 1; }

int SetCaretPos(int x, int y)
{
	if (!caret.exists) return 0;
	caret.x = x;
	caret.y = y;
	return 1;
}

int GetCaretPos(POINT *p)
{
	if (!p) return 0;
	p->x = caret.x;
	p->y = caret.y;
	return 1;
}

int SetCaretBlinkTime(unsigned ms) { blink_time = ms; return 1; }
unsigned GetCaretBlinkTime(void) { return blink_time; }

/* Mono's X11 driver never hides the mouse pointer (Cursor.Hide does nothing there), so the cursor always
 * shows; its screen position comes from the X server named by DISPLAY. */
typedef struct { int32_t cbSize, flags; void *hCursor; POINT pt; } CURSORINFO;

int GetCursorInfo(CURSORINFO *ci)
{
	static void *dpy, *(*open_display)(const char *);
	static unsigned long (*root_window)(void *);
	static int (*query_pointer)(void *, unsigned long, unsigned long *, unsigned long *, int *, int *, int *, int *, unsigned *);
	unsigned long root, child;
	int rx = 0, ry = 0, wx, wy;
	unsigned mask;
	if (!ci || ci->cbSize != sizeof *ci) return 0;
	w32_lock();
	if (!open_display) {
		void *x11 = dlopen("libX11.so.6", RTLD_LAZY);
		if (x11) {
			open_display = (void *(*)(const char *))dlsym(x11, "XOpenDisplay");
			root_window = (unsigned long (*)(void *))dlsym(x11, "XDefaultRootWindow");
			query_pointer = (int (*)(void *, unsigned long, unsigned long *, unsigned long *, int *, int *, int *, int *, unsigned *))dlsym(x11, "XQueryPointer");
			if (open_display && root_window && query_pointer) dpy = open_display(NULL);
		}
	}
	if (dpy) query_pointer(dpy, root_window(dpy), &root, &child, &rx, &ry, &wx, &wy, &mask);
	w32_unlock();
	ci->flags = 1;
	ci->hCursor = 0;
	ci->pt.x = rx;
	ci->pt.y = ry;
	return 1;
}
