/* Stand-in for Usp10.dll (Uniscribe) under Mono: itemizing by direction and script with a plain
 * bidirectional resolution, breaks, one glyph per UTF-16 unit (its glyph index is the unit itself, mirrored
 * in right-to-left runs), advances measured with libgdiplus from the font selected into the device context,
 * caret/hit testing over those advances, run reordering by level and drawing with libgdiplus. It does no
 * contextual shaping (Arabic letters keep their isolated forms) and no kerning. */
#include <stdlib.h>
#include <string.h>
#include <math.h>
#include "win32.h"

#define S_OK 0
#define HR(x) ((intptr_t)(int32_t)(x))
#define E_INVALIDARG HR(0x80070057)
#define E_OUTOFMEMORY HR(0x8007000E)
#define E_PENDING HR(0x8000000A)

/* SCRIPT_ANALYSIS: a word of eScript:10, fRTL, fLayoutRTL, fLinkBefore, fLinkAfter, fLogicalOrder,
 * fNoGlyphIndex, then SCRIPT_STATE's word: uBidiLevel:5 and its flags. */
typedef struct { uint16_t a, s; } SCRIPT_ANALYSIS;
typedef struct { int iCharPos; SCRIPT_ANALYSIS a; } SCRIPT_ITEM;
typedef struct { uint32_t w1, w2; } SCRIPT_PROPERTIES;
typedef struct { int du, dv; } GOFFSET;
typedef struct { int a; unsigned b; int c; } ABC;
#define RTL(sa) (((sa)->a >> 10) & 1)
/* SCRIPT_VISATTR: uJustification:4, fClusterStart, fDiacritic, fZeroWidth */
#define VA_CLUSTER 0x10
#define VA_DIACRITIC 0x20
#define VA_ZEROWIDTH 0x40
/* SCRIPT_LOGATTR: fSoftBreak, fWhiteSpace, fCharStop, fWordStop */
#define LA_SOFTBREAK 1
#define LA_WHITE 2
#define LA_CHARSTOP 4
#define LA_WORDSTOP 8

/* Scripts that itemizing gives, the index of the properties table. */
enum { SC_UNDEFINED, SC_LATIN, SC_HEBREW, SC_ARABIC, SC_DIGIT, SC_COUNT };
static SCRIPT_PROPERTIES props[SC_COUNT] = {
	{ 0, 0 },
	{ 0x09, 0 },                                    /* LANG_ENGLISH */
	{ 0x0D | 1u << 17 | 177u << 20, 0 },            /* LANG_HEBREW, fComplex, HEBREW_CHARSET */
	{ 0x01 | 1u << 17 | 178u << 20, 0 },            /* LANG_ARABIC, fComplex, ARABIC_CHARSET */
	{ 1u << 16, 0 },                                /* fNumeric */
};
static const SCRIPT_PROPERTIES *props_table[SC_COUNT] = { &props[0], &props[1], &props[2], &props[3], &props[4] };

/* Bidirectional character types (Unicode's, the few this resolution tells apart). */
enum { L, R, AL, EN, AN, ES, ET, CS, NSM, BN, WS, ON };

static int in(WCHAR c, int a, int b) { return c >= a && c <= b; }

static int white(WCHAR c)
{
	return in(c, 9, 13) || c == ' ' || c == 0x1680 || in(c, 0x2000, 0x2006) || in(c, 0x2008, 0x200A)
		|| c == 0x2028 || c == 0x2029 || c == 0x205F || c == 0x3000;
}

static int bidi_type(WCHAR c)
{
	if (in(c, '0', '9') || in(c, 0x06F0, 0x06F9)) return EN;
	if (in(c, 0x0660, 0x0669) || c == 0x066B || c == 0x066C) return AN;
	if (white(c)) return WS;
	if (c < 0x20 || in(c, 0x7F, 0x9F) || in(c, 0x200B, 0x200D) || in(c, 0x202A, 0x202E) || in(c, 0x2060, 0x2064) || c == 0xFEFF) return BN;
	if (c == 0x200E) return L;
	if (c == 0x200F) return R;
	if (c == '+' || c == '-') return ES;
	if (c == '#' || c == '$' || c == '%' || in(c, 0xA2, 0xA5) || c == 0xB0 || c == 0xB1 || c == 0x2030 || in(c, 0x20A0, 0x20CF)) return ET;
	if (c == ',' || c == '.' || c == '/' || c == ':' || c == 0xA0) return CS;
	if (in(c, 0x0300, 0x036F) || in(c, 0x0591, 0x05BD) || c == 0x05BF || c == 0x05C1 || c == 0x05C2 || c == 0x05C4
		|| c == 0x05C5 || c == 0x05C7 || in(c, 0x0610, 0x061A) || in(c, 0x064B, 0x065F) || c == 0x0670
		|| in(c, 0x06D6, 0x06DC) || in(c, 0x06DF, 0x06E4) || c == 0x06E7 || c == 0x06E8 || in(c, 0x06EA, 0x06ED)
		|| in(c, 0x20D0, 0x20FF) || c == 0xFB1E || in(c, 0xFE00, 0xFE0F) || in(c, 0xFE20, 0xFE2F)) return NSM;
	if (in(c, 0x0590, 0x05FF) || in(c, 0x07C0, 0x085F) || in(c, 0xFB1D, 0xFB4F)) return R;
	if (in(c, 0x0600, 0x07BF) || in(c, 0x0860, 0x08FF) || in(c, 0xFB50, 0xFDFF) || in(c, 0xFE70, 0xFEFE)) return AL;
	if (in(c, 'A', 'Z') || in(c, 'a', 'z') || c == 0xAA || c == 0xB5 || c == 0xBA || (in(c, 0xC0, 0x2AF) && c != 0xD7 && c != 0xF7))
		return L;
	if (c < 0x370 || in(c, 0x2000, 0x2BFF) || in(c, 0x3000, 0x303F) || in(c, 0xFE10, 0xFE6F) || in(c, 0xFF00, 0xFF20)
		|| in(c, 0xFF3B, 0xFF40) || in(c, 0xFF5B, 0xFF65) || in(c, 0xD800, 0xDFFF)) return ON;
	return L;
}

/* A unit that belongs to the cluster of the one before it: a combining mark or a low surrogate. */
static int joins(const WCHAR *s, int i)
{
	return i > 0 && (bidi_type(s[i]) == NSM || (in(s[i], 0xDC00, 0xDFFF) && in(s[i - 1], 0xD800, 0xDBFF)));
}

static int zero_width(WCHAR c) { return c != '\t' && bidi_type(c) == BN; }

/* Embedding levels of a paragraph at level base, by the Unicode bidirectional algorithm's weak, neutral
 * and implicit rules (no explicit embeddings; a mark takes the type before it). */
static void resolve_levels(const WCHAR *s, int n, int base, int override, unsigned char *lev, unsigned char *type)
{
	int i, j, sos = base & 1 ? R : L, last;
	for (i = 0; i < n; i++) {
		type[i] = bidi_type(s[i]);
		if (type[i] == NSM) type[i] = i ? type[i - 1] : sos;                             /* W1 */
	}
	if (override) { memset(lev, base, n); return; }
	for (i = 0, last = sos; i < n; i++) {
		if (type[i] == L || type[i] == R || type[i] == AL) last = type[i];
		else if (type[i] == EN && last == AL) type[i] = AN;                                 /* W2 */
	}
	for (i = 0; i < n; i++) if (type[i] == AL) type[i] = R;                                 /* W3 */
	for (i = 1; i + 1 < n; i++)                                                               /* W4 */
		if ((type[i] == ES && type[i - 1] == EN && type[i + 1] == EN)
			|| (type[i] == CS && (type[i - 1] == EN || type[i - 1] == AN) && type[i + 1] == type[i - 1]))
			type[i] = type[i - 1];
	for (i = 0; i < n; i++) {                                                                 /* W5 */
		if (type[i] != ET) continue;
		for (j = i; j < n && type[j] == ET; j++) ;
		if ((i > 0 && type[i - 1] == EN) || (j < n && type[j] == EN)) memset(type + i, EN, j - i);
		i = j - 1;
	}
	for (i = 0; i < n; i++) if (type[i] == ES || type[i] == ET || type[i] == CS) type[i] = ON;  /* W6 */
	for (i = 0, last = sos; i < n; i++) {                                                     /* W7 */
		if (type[i] == L || type[i] == R) last = type[i];
		else if (type[i] == EN && last == L) type[i] = L;
	}
	for (i = 0; i < n; i++) {                                                                 /* N1, N2 */
		if (type[i] != WS && type[i] != ON && type[i] != BN) continue;
		for (j = i; j < n && (type[j] == WS || type[j] == ON || type[j] == BN); j++) ;
		int before = i ? (type[i - 1] == L ? L : R) : sos, after = j < n ? (type[j] == L ? L : R) : sos;
		memset(type + i, before == after ? before : sos, j - i);
		i = j - 1;
	}
	for (i = 0; i < n; i++)                                                                   /* I1, I2 */
		lev[i] = base + (base & 1 ? type[i] != R : type[i] == R ? 1 : type[i] == L ? 0 : 2);
}

static int script_of(int t)
{
	return t == L ? SC_LATIN : t == R ? SC_HEBREW : t == AL ? SC_ARABIC : t == EN || t == AN ? SC_DIGIT : SC_UNDEFINED;
}

/* Items where the level or the script changes; white space and punctuation join the run they stand in,
 * and digits after Latin letters stay in their item. A closing item marks the end of the text. */
intptr_t ScriptItemize(const WCHAR *s, int n, int max, const void *control, const uint16_t *pstate,
	SCRIPT_ITEM *items, int *count)
{
	uint16_t state = pstate ? *pstate : 0;
	int base = state & 0x1F, i, k;
	if (!s || n <= 0 || !items || max < 2) return E_INVALIDARG;
	unsigned char *lev = malloc(n), *type = malloc(n), *sc = malloc(n);
	resolve_levels(s, n, base, state >> 5 & 1, lev, type);
	for (i = 0; i < n; i++) {
		sc[i] = script_of(bidi_type(s[i]));
		if (i && lev[i] == lev[i - 1] && (sc[i] == SC_UNDEFINED || (sc[i] == SC_DIGIT && sc[i - 1] == SC_LATIN))) sc[i] = sc[i - 1];
	}
	for (i = n - 2; i >= 0; i--) if (sc[i] == SC_UNDEFINED && lev[i] == lev[i + 1]) sc[i] = sc[i + 1];
	for (i = 0, k = 0; i < n; i++) {
		if (i && lev[i] == lev[i - 1] && sc[i] == sc[i - 1]) continue;
		if (k + 1 >= max) { k = -1; break; }
		int rtl = lev[i] & 1, layout = rtl || (sc[i] == SC_DIGIT && lev[i] >= 2);
		items[k].iCharPos = i;
		items[k].a.a = sc[i] | rtl << 10 | layout << 11;
		items[k].a.s = (state & ~0x1F) | lev[i];
		k++;
	}
	free(lev); free(type); free(sc);
	if (k < 0) return E_OUTOFMEMORY;
	memset(&items[k], 0, sizeof items[k]);
	items[k].iCharPos = n;
	if (count) *count = k;
	return S_OK;
}

/* A character stop at each cluster start, white space marked, a word stop (and a line break opportunity)
 * where a word starts. */
intptr_t ScriptBreak(const WCHAR *s, int n, const SCRIPT_ANALYSIS *sa, unsigned char *la)
{
	if (!s || n <= 0 || !sa || !la) return E_INVALIDARG;
	for (int i = 0; i < n; i++) {
		int w = white(s[i]), word = !w && !joins(s, i) && (i == 0 || white(s[i - 1]));
		la[i] = (w ? LA_WHITE : 0) | (joins(s, i) ? 0 : LA_CHARSTOP) | (word ? LA_WORDSTOP : 0) | (word && i ? LA_SOFTBREAK : 0);
	}
	return S_OK;
}

intptr_t ScriptLayout(int n, const unsigned char *levels, int *v2l, int *l2v)
{
	int i, j, lvl, hi = 0, lo = 255;
	if (n <= 0 || !levels) return E_INVALIDARG;
	int *order = malloc(n * sizeof *order);
	for (i = 0; i < n; i++) {
		order[i] = i;
		if (levels[i] > hi) hi = levels[i];
		if (levels[i] < lo) lo = levels[i];
	}
	/* From the highest level down to the lowest odd one, reverse every run of items at that level or higher. */
	for (lvl = hi; lvl >= (lo | 1); lvl--)
		for (i = 0; i < n; i++) {
			if (levels[order[i]] < lvl) continue;
			for (j = i; j < n && levels[order[j]] >= lvl; j++) ;
			for (int a = i, b = j - 1; a < b; a++, b--) { int t = order[a]; order[a] = order[b]; order[b] = t; }
			i = j;
		}
	for (i = 0; i < n; i++) {
		if (v2l) v2l[i] = order[i];
		if (l2v) l2v[order[i]] = i;
	}
	free(order);
	return S_OK;
}

intptr_t ScriptGetProperties(const SCRIPT_PROPERTIES ***table, int *count)
{
	if (table) *table = props_table;
	if (count) *count = SC_COUNT;
	return S_OK;
}

/* SCRIPT_CACHE: the font it was made for and the widths of single units measured with it. */
typedef struct { GpFont *font; float *page[256]; } cache;

static intptr_t get_cache(void *hdc, cache **psc)
{
	if (!psc) return E_INVALIDARG;
	if (*psc) return S_OK;
	if (!hdc) return E_PENDING;
	GpFont *f = dc_font(dc_get(hdc));
	cache *c = calloc(1, sizeof *c);
	if (!f || GdipCloneFont(f, &c->font) != 0) { free(c); return E_INVALIDARG; }
	*psc = c;
	return S_OK;
}

intptr_t ScriptFreeCache(cache **psc)
{
	if (!psc) return E_INVALIDARG;
	w32_lock();
	if (*psc) {
		for (int i = 0; i < 256; i++) free((*psc)->page[i]);
		GdipDeleteFont((*psc)->font);
		free(*psc);
		*psc = NULL;
	}
	w32_unlock();
	return S_OK;
}

static float measure(GpFont *f, const WCHAR *s, int n)
{
	RectF layout = { 0, 0, 0, 0 }, box = { 0, 0, 0, 0 };
	GdipMeasureString(mem_graphics(), s, n, f, &layout, text_format(), &box, NULL, NULL);
	return box.Width;
}

/* Width of a cluster; a tab measures as a space, zero-width characters as nothing. */
static float cluster_width(cache *c, const WCHAR *s, int n)
{
	WCHAR u = s[0] == '\t' ? ' ' : s[0];
	if (n > 1) return measure(c->font, s, n);
	if (zero_width(u)) return 0;
	float **p = &c->page[u >> 8];
	if (!*p) {
		*p = malloc(256 * sizeof **p);
		for (int i = 0; i < 256; i++) (*p)[i] = -1;
	}
	if ((*p)[u & 0xFF] < 0) (*p)[u & 0xFF] = measure(c->font, &u, 1);
	return (*p)[u & 0xFF];
}

static WCHAR mirror(WCHAR c)
{
	static const WCHAR pairs[] = { '(', ')', '[', ']', '{', '}', '<', '>', 0xAB, 0xBB, 0x2039, 0x203A };
	for (int i = 0; i < 12; i++) if (pairs[i] == c) return pairs[i ^ 1];
	return c;
}

/* One glyph per unit in display order (reversed in a right-to-left run); a cluster's units point at the
 * glyph of its first unit. */
intptr_t ScriptShape(void *hdc, cache **psc, const WCHAR *s, int n, int max, SCRIPT_ANALYSIS *sa,
	uint16_t *glyphs, uint16_t *clust, uint16_t *va, int *count)
{
	intptr_t hr;
	if (!s || n <= 0 || !sa || !glyphs || !clust || !va || !count) return E_INVALIDARG;
	if (max < n) return E_OUTOFMEMORY;
	w32_lock();
	hr = get_cache(hdc, psc);
	w32_unlock();
	if (hr) return hr;
	int rtl = RTL(sa), first = 0;
	for (int i = 0; i < n; i++) {
		int g = rtl ? n - 1 - i : i, mark = joins(s, i);
		if (!mark) first = g;
		glyphs[g] = rtl ? mirror(s[i]) : s[i];
		clust[i] = first;
		va[g] = (mark ? 0 : VA_CLUSTER) | (bidi_type(s[i]) == NSM ? VA_DIACRITIC : 0) | (zero_width(s[i]) ? VA_ZEROWIDTH : 0)
			| (mark ? 0 : white(s[i]) ? 4 : 2);
	}
	*count = n;
	return S_OK;
}

/* Advances measured per cluster in reading order, rounded so that they add up to the run's measured width;
 * the units after a cluster's first take none. */
intptr_t ScriptPlace(void *hdc, cache **psc, const uint16_t *glyphs, int n, const uint16_t *va, SCRIPT_ANALYSIS *sa,
	int *adv, GOFFSET *offs, ABC *abc)
{
	intptr_t hr;
	if (!glyphs || n <= 0 || !va || !sa || !adv) return E_INVALIDARG;
	w32_lock();
	hr = get_cache(hdc, psc);
	if (!hr) {
		int rtl = RTL(sa), done = 0;
		float sum = 0;
		WCHAR *text = malloc(n * sizeof *text);
#define V(i) (rtl ? n - 1 - (i) : (i))
		for (int i = 0; i < n; i++) text[i] = glyphs[V(i)];
		for (int i = 0, j; i < n; i = j) {
			for (j = i + 1; j < n && !(va[V(j)] & VA_CLUSTER); j++) adv[V(j)] = 0;
			sum += cluster_width(*psc, text + i, j - i);
			adv[V(i)] = (int)lroundf(sum) - done;
			done += adv[V(i)];
		}
		free(text);
		if (offs) memset(offs, 0, n * sizeof *offs);
		if (abc) { abc->a = 0; abc->b = done; abc->c = 0; }
	}
	w32_unlock();
	return hr;
}

/* Draws each cluster at its advance from x (the run's left end; its right end under TA_RIGHT) with the
 * font selected into the DC, in the DC's text colour, clipped to its clip region (and to rc with
 * ETO_CLIPPED, 4); ETO_OPAQUE (2) fills rc with the background colour first. */
intptr_t ScriptTextOut(void *hdc, cache **psc, int x, int y, unsigned opts, const RECT *rc, const SCRIPT_ANALYSIS *sa,
	const WCHAR *reserved, int ireserved, const uint16_t *glyphs, int n, const int *adv, const int *justify,
	const GOFFSET *offs)
{
	intptr_t hr;
	GpBrush *brush;
	if (!hdc || !sa || !glyphs || n <= 0 || !adv) return E_INVALIDARG;
	w32_lock();
	hr = get_cache(hdc, psc);
	dcstate *dc = dc_get(hdc);
	GpGraphics *g = hr ? NULL : dc_begin(dc, (opts & 4) ? rc : NULL);
	if (g) {
		const int *w = justify ? justify : adv;
		int rtl = RTL(sa), total = 0, *pos = malloc(n * sizeof *pos), len;
		WCHAR *text = malloc(n * sizeof *text);
		GpFont *f = obj_find(dc->font) ? (*psc)->font : dc_font(dc);
		for (int i = 0; i < n; i++) { pos[i] = total; total += w[i]; }
		x -= (dc->align & 6) == 6 ? total / 2 : (dc->align & 2) ? total : 0;
		if ((opts & 2) && rc) dc_fill(g, dc->bk_color, rc->left, rc->top, rc->right - rc->left, rc->bottom - rc->top);
		GdipCreateSolidFill(argb(dc->text_color), &brush);
		for (int i = 0, j; i < n; i = j) {
			for (j = i + 1; j < n && adv[V(j)] == 0; j++) ;
			len = 0;
			for (int k = i; k < j; k++) if (glyphs[V(k)] != '\t' && !zero_width(glyphs[V(k)])) text[len++] = glyphs[V(k)];
			RectF at = { x + pos[V(i)] + (offs ? offs[V(i)].du : 0), y - (offs ? offs[V(i)].dv : 0), 0, 0 };
			if (len) GdipDrawString(g, text, len, f, &at, text_format(), brush);
		}
#undef V
		GdipDeleteBrush(brush);
		GdipDeleteGraphics(g);
		free(pos); free(text);
	}
	w32_unlock();
	return hr ? hr : g ? S_OK : E_INVALIDARG;
}

/* The characters [*cs, *ce) of the cluster holding cp and its glyphs [*gs, *ge). */
static void cluster_of(int cp, int n, int ng, const uint16_t *clust, int rtl, int *cs, int *ce, int *gs, int *ge)
{
	for (*cs = cp; *cs > 0 && clust[*cs - 1] == clust[cp]; (*cs)--) ;
	for (*ce = cp + 1; *ce < n && clust[*ce] == clust[cp]; (*ce)++) ;
	*gs = rtl ? (*ce < n ? clust[*ce] + 1 : 0) : clust[*cs];
	*ge = rtl ? clust[*cs] + 1 : (*ce < n ? clust[*ce] : ng);
}

static int run_width(const int *adv, int from, int to)
{
	int w = 0;
	while (from < to) w += adv[from++];
	return w;
}

/* X of a character's leading (or trailing) edge from the run's left end; the leading edge is the left one
 * in a left-to-right run, the right one in a right-to-left run. A cluster's edges are its first unit's. */
intptr_t ScriptCPtoX(int cp, int trailing, int n, int ng, const uint16_t *clust, const uint16_t *va, const int *adv,
	const SCRIPT_ANALYSIS *sa, int *x)
{
	int cs, ce, gs, ge, rtl;
	if (n <= 0 || ng <= 0 || !clust || !adv || !sa || !x) return E_INVALIDARG;
	rtl = RTL(sa);
	if (cp < 0 || cp >= n) {
		*x = (cp >= n) != rtl ? run_width(adv, 0, ng) : 0;
		return S_OK;
	}
	cluster_of(cp, n, ng, clust, rtl, &cs, &ce, &gs, &ge);
	*x = run_width(adv, 0, (trailing != 0) != rtl ? ge : gs);
	return S_OK;
}

/* The cluster under x and the half it falls in: trailing is 0 on the leading half, else the cluster's
 * length. Before the run it answers -1 and 1, after it n and 0. */
intptr_t ScriptXtoCP(int x, int n, int ng, const uint16_t *clust, const uint16_t *va, const int *adv,
	const SCRIPT_ANALYSIS *sa, int *cp, int *trailing)
{
	int cs, ce, gs, ge, rtl, total;
	if (n <= 0 || ng <= 0 || !clust || !adv || !sa || !cp || !trailing) return E_INVALIDARG;
	rtl = RTL(sa);
	total = run_width(adv, 0, ng);
	*cp = n;
	*trailing = 0;
	if (rtl ? x >= total : x < 0) { *cp = -1; *trailing = 1; }
	else if (x >= 0 && x < total)
		for (int c = 0; c < n; c = ce) {
			cluster_of(c, n, ng, clust, rtl, &cs, &ce, &gs, &ge);
			int left = run_width(adv, 0, gs), width = run_width(adv, gs, ge);
			if (x < left || x >= left + width) continue;
			*cp = cs;
			*trailing = (2 * (x - left) < width) != rtl ? 0 : ce - cs;
			break;
		}
	return S_OK;
}
