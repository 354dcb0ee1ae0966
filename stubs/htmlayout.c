/* Stand-in for the native HTML layout engine that HTMLayout's Module calls through its externs.
 * It is not the engine and paints nothing: it keeps a real DOM with libxml2's HTML parser and tree,
 * sends the window's notifications, and hit-tests and dispatches events on a plain layout in which
 * each element with text of its own (or an img, input, button, textarea, select or widget) takes
 * the next line of 20 px. Element handles are small integers, never reused. */
#define _GNU_SOURCE
#include <libxml/HTMLparser.h>
#include <libxml/HTMLtree.h>
#include <libxml/tree.h>
#include <ctype.h>
#include <iconv.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

enum { OK, INVALID_HWND, INVALID_HANDLE, INVALID_PARAMETER = 4, OPERATION_FAILED };
enum { MOUSE = 1, KEY = 2, FOCUS = 4, SCROLL = 8, TIMER = 0x10, SIZE = 0x20, BEHAVIOR_EVENT = 0x100,
	METHOD_CALL = 0x200, SINKING = 0x8000 };
enum { BUTTON_CLICK = 0, POPUP_READY = 8, POPUP_DISMISSED = 9, HYPERLINK_CLICK = 128 };
enum { MOUSE_ENTER, MOUSE_LEAVE, MOUSE_MOVE, MOUSE_UP, MOUSE_DOWN, MOUSE_DCLICK };
enum { STATE_HOVER = 2, STATE_FOCUS = 8 };
enum { LINE = 20, TEXT_EDIT_SET_SELECTION = 4, WM_NOTIFY = 0x4E };
enum { HLN_CREATE_CONTROL = 0xB00, HLN_LOAD_DATA, HLN_CONTROL_CREATED, HLN_DOCUMENT_COMPLETE = 0xB04,
	HLN_DESTROY_CONTROL = 0xB06, HLN_ATTACH_BEHAVIOR };

typedef int (*event_proc)(void *tag, void *he, unsigned group, void *prms);
typedef int (*element_callback)(void *he, void *param);
typedef int (*notify_callback)(unsigned msg, unsigned wparam, intptr_t lparam, void *param);

typedef struct { void *hwndFrom; uintptr_t idFrom; unsigned code; } NMHDR;
typedef struct { NMHDR hdr; void *element, *inHwndParent, *outControlHwnd; } NMHL_CREATE_CONTROL;
typedef struct { NMHDR hdr; void *element, *inoutControlHwnd; } NMHL_DESTROY_CONTROL;
typedef struct { NMHDR hdr; const unsigned short *uri; void *outData; unsigned outDataSize, dataType;
	void *principal; } NMHL_LOAD_DATA;
typedef struct { NMHDR hdr; void *element; const char *behaviorName; void *elementProc, *elementTag;
	unsigned elementEvents; } NMHL_ATTACH_BEHAVIOR;

typedef struct handler { event_proc proc; void *tag; unsigned groups; struct handler *next; } handler;

typedef struct {
	xmlNodePtr node;	/* NULL once the element is deleted: its handle is dead */
	unsigned state, uses, timer, sel_start, sel_end;
	long long due;
	void *control;		/* a <widget>'s control, from the host */
	handler *handlers;
	void *buf;		/* the last string handed out about this element */
} element;

typedef struct window {
	void *hwnd;
	htmlDocPtr doc;
	notify_callback cb;
	void *param;
	int focus, hover, pressed, scroll, height;
	unsigned keys;
	struct window *next;
} window;

typedef struct posted { int he, code, source, reason; struct posted *next; } posted;
typedef struct { int *v, n, cap; } list;

static element **elems;
static int nelems, capelems;
static window *windows;
static posted *queue;
static int capture;

/* ---- handles ---- */

static int handle_of(xmlNodePtr n)
{
	if(!n || n->type != XML_ELEMENT_NODE)
		return 0;
	if(!n->_private) {
		if(nelems + 1 >= capelems)
			elems = realloc(elems, (capelems = capelems ? capelems * 2 : 64) * sizeof *elems);
		elems[++nelems] = calloc(1, sizeof(element));
		elems[nelems]->node = n;
		n->_private = (void *)(intptr_t)nelems;
	}
	return (int)(intptr_t)n->_private;
}

#define H(n) ((void *)(intptr_t)handle_of(n))
/* Declares e, the element of handle he, and answers INVALID_HANDLE for a dead or unknown one. */
#define ELEMENT(e, he) element *e = get(he); if(!e) return INVALID_HANDLE

static element *get(void *he)
{
	intptr_t h = (intptr_t)he;
	return (h > 0 && h <= nelems && elems[h]->node) ? elems[h] : NULL;
}

static int live(int h) { return get((void *)(intptr_t)h) != NULL; }

static void kill(xmlNodePtr n)
{
	for(xmlNodePtr c = n->children; c; c = c->next)
		kill(c);
	if(n->type == XML_ELEMENT_NODE && n->_private)
		elems[(intptr_t)n->_private]->node = NULL;
}

static void drop(xmlNodePtr n)
{
	xmlUnlinkNode(n);
	kill(n);
	xmlFreeNode(n);
}

static void push(list *l, int h)
{
	if(l->n == l->cap)
		l->v = realloc(l->v, (l->cap = l->cap ? l->cap * 2 : 32) * sizeof(int));
	l->v[l->n++] = h;
}

/* Appends the element descendants of n in document order, down to depth levels (0: all). */
static void collect(xmlNodePtr n, list *l, int depth)
{
	for(xmlNodePtr c = n->children; c; c = c->next)
		if(c->type == XML_ELEMENT_NODE) {
			push(l, handle_of(c));
			if(depth != 1)
				collect(c, l, depth ? depth - 1 : 0);
		}
}

/* The root and its element descendants; none when the document has lost its root. */
static list all(xmlNodePtr root)
{
	list l = { 0 };
	if(root) {
		push(&l, handle_of(root));
		collect(root, &l, 0);
	}
	return l;
}

static int is(xmlNodePtr n, const char *names)
{
	char name[64];
	snprintf(name, sizeof name, " %s ", (const char *)n->name);
	return strcasestr(names, name) != NULL;
}

static void *keep(element *e, void *s)
{
	free(e->buf);
	return e->buf = s;
}

/* ---- text ---- */

static void *convert(const char *to, const char *from, const void *in, size_t n)
{
	iconv_t cd = iconv_open(to, from);
	size_t left = n * 2 + 4;
	char *out = calloc(1, left), *o = out, *i = (char *)in;
	left -= 4;
	iconv(cd, &i, &n, &o, &left);
	iconv_close(cd);
	return out;
}

static unsigned short *utf16(const char *s) { return convert("UTF-16LE", "UTF-8", s, strlen(s)); }

static char *utf8(const unsigned short *s)
{
	size_t n = 0;
	while(s[n])
		n++;
	return convert("UTF-8", "UTF-16LE", s, n * 2);
}

static char *attr(xmlNodePtr n, const char *name) { return (char *)xmlGetProp(n, BAD_CAST name); }

/* The next declaration of an inline style from s: name and value, trimmed; NULL at the end. */
static const char *declaration(const char *s, char *name, char *value)
{
	while(*s == ';' || isspace((unsigned char)*s))
		s++;
	if(!*s)
		return NULL;
	const char *end = s + strcspn(s, ";"), *colon = s + strcspn(s, ":");
	const char *part[2][2] = { { s, colon < end ? colon : end }, { colon < end ? colon + 1 : end, end } };
	char *out[2] = { name, value };
	for(int i = 0; i < 2; i++) {
		const char *b = part[i][0], *e = part[i][1];
		while(b < e && isspace((unsigned char)*b))
			b++;
		while(e > b && isspace((unsigned char)e[-1]))
			e--;
		snprintf(out[i], 256, "%.*s", (int)(e - b), b);
	}
	return end;
}

/* ---- selectors ---- */

typedef struct { const char *s, *e; char comb; } part;

static int word(const char *s, const char *e)
{
	const char *b = s;
	while(s < e && (isalnum((unsigned char)*s) || *s == '-' || *s == '_'))
		s++;
	return s - b;
}

static int attr_is(xmlNodePtr n, const char *name, int nl, const char *v, int vl, int is_class)
{
	char key[64];
	snprintf(key, sizeof key, "%.*s", nl, name);
	char *value = attr(n, key), *s = value;
	int hit = value && !v;
	while(s && v && *s && !hit) {
		int len = is_class ? (int)strcspn(s, " \t\r\n") : (int)strlen(s);
		hit = len == vl && !strncmp(s, v, vl);
		s += len;
		s += strspn(s, " \t\r\n");
	}
	xmlFree(value);
	return hit;
}

/* 1 if n matches the compound selector [s, e), 0 if not, -1 if it does not parse (n NULL: checks). */
static int compound(xmlNodePtr n, const char *s, const char *e)
{
	int ok = 1, len = word(s, e);
	if(len)
		ok = n && strlen((const char *)n->name) == (size_t)len && !strncasecmp((const char *)n->name, s, len);
	s += len ? len : (s < e && *s == '*');
	while(s < e) {
		char kind = *s++;
		const char *b = s, *v = NULL;
		int vl = 0;
		if(!(len = word(s, e)) || (kind != '#' && kind != '.' && kind != '['))
			return -1;
		s += len;
		if(kind == '[') {
			if(s < e && *s == '=') {
				char q = *++s;
				v = (q == '"' || q == '\'') ? ++s : s;
				while(s < e && *s != ((q == '"' || q == '\'') ? q : ']'))
					s++;
				vl = s - v;
				s += (q == '"' || q == '\'') && s < e;
			}
			if(s >= e || *s++ != ']')
				return -1;
		}
		if(n && ok)
			ok = kind == '[' ? attr_is(n, b, len, v, vl, 0) : attr_is(n, kind == '#' ? "id" : "class",
				kind == '#' ? 2 : 5, b, len, kind == '.');
	}
	return n ? ok : 1;
}

/* Splits one selector of a list into its compounds; their count, or -1 if it does not parse. */
static int split(const char *s, const char *e, part *p)
{
	int n = 0;
	char comb = 0;
	while(s < e) {
		if(isspace((unsigned char)*s) || *s == '>') {
			if(*s == '>' && (!n || comb == '>'))
				return -1;
			if(n)
				comb = (*s == '>') ? '>' : (comb ? comb : ' ');
			s++;
			continue;
		}
		const char *b = s;
		while(s < e && !isspace((unsigned char)*s) && *s != '>')
			s = (*s == '[' && memchr(s, ']', e - s)) ? (const char *)memchr(s, ']', e - s) + 1 : s + 1;
		if(n == 16 || compound(NULL, b, s) < 0)
			return -1;
		p[n].s = b;
		p[n].e = s;
		p[n++].comb = comb;
		comb = 0;
	}
	return (n && comb != '>') ? n : -1;
}

static int complex(xmlNodePtr n, part *p, int i)
{
	if(compound(n, p[i].s, p[i].e) != 1)
		return 0;
	if(i == 0)
		return 1;
	for(xmlNodePtr a = n->parent; a && a->type == XML_ELEMENT_NODE; a = a->parent) {
		if(complex(a, p, i - 1))
			return 1;
		if(p[i].comb == '>')
			return 0;
	}
	return 0;
}

/* 1 if n matches the selector list css, 0 if not, -1 if it does not parse (n NULL: only checks). */
static int matches(xmlNodePtr n, const char *css)
{
	int hit = 0;
	for(const char *s = css;; s++) {
		const char *e = s;
		while(*e && *e != ',')
			e = (*e == '[' && strchr(e, ']')) ? strchr(e, ']') + 1 : e + 1;
		part p[16];
		int k = split(s, e, p);
		if(k < 0)
			return -1;
		hit = hit || (n && complex(n, p, k - 1));
		if(!*(s = e))
			return hit;
	}
}

/* ---- windows and events ---- */

static window *win(void *hwnd, int make)
{
	window *w = windows;
	while(w && w->hwnd != hwnd)
		w = w->next;
	if(!w && make && hwnd) {
		w = calloc(1, sizeof *w);
		w->hwnd = hwnd;
		w->next = windows;
		windows = w;
	}
	return w;
}

static int notify(window *w, void *nm, unsigned code)
{
	NMHDR *hdr = nm;
	hdr->hwndFrom = w->hwnd;
	hdr->code = code;
	return w->cb ? w->cb(WM_NOTIFY, 0, (intptr_t)nm, w->param) : 0;
}

/* The element's own handlers of the group, until one handles it. */
static int call(int h, unsigned group, void *prms)
{
	for(handler *x = elems[h]->handlers; x && live(h); x = x->next)
		if((x->groups & group) && x->proc(x->tag, (void *)(intptr_t)h, group, prms))
			return 1;
	return 0;
}

/* Sinking from the root down to the target in prms[1], then bubbling back up. */
static int dispatch(unsigned group, int *prms)
{
	list path = { 0 };
	unsigned cmd = prms[0];
	int handled = 0;
	for(xmlNodePtr n = elems[prms[1]]->node; n && n->type == XML_ELEMENT_NODE; n = n->parent)
		push(&path, handle_of(n));
	for(int i = path.n - 1; i >= 0 && !handled; i--) {
		prms[0] = cmd | SINKING;
		handled = call(path.v[i], group, prms);
	}
	for(int i = 0; i < path.n && !handled; i++) {
		prms[0] = cmd;
		handled = call(path.v[i], group, prms);
	}
	free(path.v);
	return handled;
}

static int behavior_event(int target, int code, int source, int reason)
{
	int prms[4] = { code, target, source, reason };
	return dispatch(BEHAVIOR_EVENT, prms);
}

static void attach(int h, event_proc proc, void *tag, unsigned groups)
{
	handler *x = calloc(1, sizeof *x), **end = &elems[h]->handlers;
	int attached = 1;
	x->proc = proc;
	x->tag = tag;
	x->groups = groups;
	while(*end)
		end = &(*end)->next;
	*end = x;
	proc(tag, (void *)(intptr_t)h, 0, &attached);
}

/* The nearest of n and its ancestors that passes test. */
static int nearest(int h, int (*test)(xmlNodePtr))
{
	for(xmlNodePtr n = live(h) ? elems[h]->node : NULL; n && n->type == XML_ELEMENT_NODE; n = n->parent)
		if(test(n))
			return handle_of(n);
	return 0;
}

static int is_link(xmlNodePtr n) { return is(n, " a ") && xmlHasProp(n, BAD_CAST "href"); }

static int is_button(xmlNodePtr n)
{
	char *type = attr(n, "type");
	char t[64];
	snprintf(t, sizeof t, " %s ", type ? type : "");
	int hit = is(n, " button ") || (is(n, " input ") && strcasestr(" button submit reset ", t) && type);
	xmlFree(type);
	return hit;
}

static int takes_focus(xmlNodePtr n)
{
	if(is_link(n) || is(n, " button input textarea select widget ") || xmlHasProp(n, BAD_CAST "tabindex"))
		return 1;
	for(handler *x = n->_private ? elems[(intptr_t)n->_private]->handlers : NULL; x; x = x->next)
		if(x->groups & FOCUS)
			return 1;
	return 0;
}

static int has_line(xmlNodePtr n)
{
	if(is(n, " img input button textarea select widget "))
		return 1;
	for(xmlNodePtr c = n->children; c; c = c->next)
		if(c->type == XML_TEXT_NODE && c->content[strspn((char *)c->content, " \t\r\n")])
			return 1;
	return 0;
}

/* With h: the top of h's line, or -1. Without: the element whose line holds y, or the root. */
static int layout(window *w, int h, int y)
{
	list l = all(xmlDocGetRootElement(w->doc));
	int line = 0, found = h ? -1 : l.v[0];
	for(int i = 0; i < l.n; i++)
		if(has_line(elems[l.v[i]]->node)) {
			if(h ? l.v[i] == h : line == y / LINE) {
				found = h ? line * LINE : l.v[i];
				break;
			}
			line++;
		}
	free(l.v);
	return found;
}

static void click(int h, int reason)
{
	int link = nearest(h, is_link), button = link ? 0 : nearest(h, is_button);
	if(link || button)
		behavior_event(link ? link : button, link ? HYPERLINK_CLICK : BUTTON_CLICK, link ? link : button, reason);
}

static void set_focus(window *w, int h)
{
	int old = w->focus;
	if(!h || h == old)
		return;
	w->focus = h;
	if(live(old)) {
		int prms[2] = { 0, old };
		elems[old]->state &= ~STATE_FOCUS;
		dispatch(FOCUS, prms);
	}
	int prms[2] = { 1, h };
	elems[h]->state |= STATE_FOCUS;
	dispatch(FOCUS, prms);
}

static int mouse(window *w, int h, unsigned cmd, int x, int y, int buttons)
{
	int top = layout(w, h, 0);
	int prms[8] = { cmd, h, x, y + w->scroll - (top < 0 ? 0 : top), x, y + w->scroll, buttons, w->keys };
	return dispatch(MOUSE, prms);
}

static int in_window(window *w, int h) { return live(h) && elems[h]->node->doc == w->doc; }

static long long now(void)
{
	struct timespec t;
	clock_gettime(CLOCK_MONOTONIC, &t);
	return t.tv_sec * 1000LL + t.tv_nsec / 1000000;
}

/* Fires the window's due timers and delivers the events posted to it. */
static void deliver(window *w)
{
	for(int h = 1; h <= nelems; h++)
		if(in_window(w, h) && elems[h]->timer && elems[h]->due <= now()) {
			if(!call(h, TIMER, NULL))
				elems[h]->timer = 0;
			elems[h]->due = now() + elems[h]->timer;
		}
	posted *p = queue, *next;
	queue = NULL;
	for(; p; p = next) {
		next = p->next;
		if(in_window(w, p->he))
			behavior_event(p->he, p->code, p->source, p->reason);
		else if(live(p->he)) {
			posted **end = &queue;
			while(*end)
				end = &(*end)->next;
			*end = p;
			p->next = NULL;
			continue;
		}
		free(p);
	}
}

/* Ends the window's document: handlers are detached and controls destroyed. */
static void end_document(window *w, int tell)
{
	if(!w->doc)
		return;
	list l = all(xmlDocGetRootElement(w->doc));
	for(int i = 0; tell && i < l.n; i++) {
		element *e = elems[l.v[i]];
		for(handler *x = e->handlers; x; x = x->next) {
			int detached = 0;
			x->proc(x->tag, (void *)(intptr_t)l.v[i], 0, &detached);
		}
		if(e->control) {
			NMHL_DESTROY_CONTROL nm = { { 0 }, (void *)(intptr_t)l.v[i], e->control };
			notify(w, &nm, HLN_DESTROY_CONTROL);
		}
	}
	free(l.v);
	/* A document begins like a node, and its children are there with or without a root. */
	kill((xmlNodePtr)w->doc);
	xmlFreeDoc(w->doc);
	w->doc = NULL;
	w->focus = w->hover = w->pressed = w->scroll = 0;
}

static void load_data(window *w, xmlNodePtr n, const char *name, unsigned type)
{
	char *uri = attr(n, name);
	NMHL_LOAD_DATA nm = { { 0 }, utf16(uri), NULL, 0, type, H(n) };
	notify(w, &nm, HLN_LOAD_DATA);
	free((void *)nm.uri);
	xmlFree(uri);
}

/* ---- exports: elements ---- */

int HTMLayout_UseElement(void *he)
{
	element *e = get(he);
	return e ? (e->uses++, OK) : INVALID_HANDLE;
}

int HTMLayout_UnuseElement(void *he)
{
	element *e = get(he);
	return e ? (e->uses -= e->uses > 0, OK) : INVALID_HANDLE;
}

int HTMLayoutCreateElement(const char *tag, const unsigned short *text, void **he)
{
	if(!tag || !he)
		return INVALID_PARAMETER;
	xmlNodePtr n = xmlNewNode(NULL, BAD_CAST tag);
	if(text) {
		char *t = utf8(text);
		xmlAddChild(n, xmlNewText(BAD_CAST t));
		free(t);
	}
	*he = H(n);
	return OK;
}

int HTMLayoutGetParentElement(void *he, void **parent)
{
	ELEMENT(e, he);
	if(!parent)
		return INVALID_PARAMETER;
	*parent = H(e->node->parent);
	return OK;
}

int HTMLayoutGetChildrenCount(void *he, unsigned *count)
{
	ELEMENT(e, he);
	if(!count)
		return INVALID_PARAMETER;
	*count = xmlChildElementCount(e->node);
	return OK;
}

int HTMLayoutGetNthChild(void *he, unsigned n, void **child)
{
	ELEMENT(e, he);
	xmlNodePtr c = xmlFirstElementChild(e->node);
	while(c && n--)
		c = xmlNextElementSibling(c);
	if(!c || !child)
		return INVALID_PARAMETER;
	*child = H(c);
	return OK;
}

int HTMLayoutInsertElement(void *he, void *parent, unsigned index)
{
	element *e = get(he), *p = get(parent);
	if(!e || !p)
		return INVALID_HANDLE;
	for(xmlNodePtr a = p->node; a; a = a->parent)
		if(a == e->node)
			return INVALID_PARAMETER;
	xmlUnlinkNode(e->node);
	xmlNodePtr c = xmlFirstElementChild(p->node);
	while(c && index--)
		c = xmlNextElementSibling(c);
	if(c)
		xmlAddPrevSibling(c, e->node);
	else
		xmlAddChild(p->node, e->node);
	return OK;
}

int HTMLayoutDetachElement(void *he)
{
	ELEMENT(e, he);
	xmlUnlinkNode(e->node);
	xmlSetTreeDoc(e->node, NULL);
	return OK;
}

int HTMLayoutDeleteElement(void *he)
{
	ELEMENT(e, he);
	drop(e->node);
	return OK;
}

int HTMLayoutUpdateElement(void *he, int render_now)
{
	return get(he) ? OK : INVALID_HANDLE;
}

int HTMLayoutGetElementInnerText(void *he, unsigned char **text)
{
	ELEMENT(e, he);
	if(!text)
		return INVALID_PARAMETER;
	*text = keep(e, xmlNodeGetContent(e->node));
	return OK;
}

int HTMLayoutSetElementInnerText(void *he, const unsigned char *text, unsigned length)
{
	ELEMENT(e, he);
	if(!text)
		return INVALID_PARAMETER;
	while(e->node->children)
		drop(e->node->children);
	xmlAddChild(e->node, xmlNewTextLen(text, length));
	return OK;
}

int HTMLayoutSetElementHtml(void *he, const unsigned char *html, unsigned length, unsigned where)
{
	ELEMENT(e, he);
	xmlNodePtr n = e->node, first = n->children, anchor = n, body = NULL;
	if(!html || where > 5 || (where >= 3 && (!n->parent || n->parent->type != XML_ELEMENT_NODE)))
		return INVALID_PARAMETER;
	xmlBufferPtr b = xmlBufferCreate();
	xmlBufferCat(b, BAD_CAST "<body>");
	xmlBufferAdd(b, html, length);
	htmlDocPtr doc = htmlReadMemory((const char *)xmlBufferContent(b), xmlBufferLength(b), NULL, "UTF-8",
		HTML_PARSE_NOERROR | HTML_PARSE_NOWARNING | HTML_PARSE_NONET);
	xmlBufferFree(b);
	for(xmlNodePtr c = doc ? xmlDocGetRootElement(doc)->children : NULL; c; c = c->next)
		body = is(c, " body ") ? c : body;
	if(where == 0)
		while(n->children)
			drop(n->children);
	for(xmlNodePtr c = body ? body->children : NULL; c; c = c->next) {
		xmlNodePtr copy = xmlDocCopyNode(c, n->doc, 1);
		if(where == 1 && first)
			xmlAddPrevSibling(first, copy);
		else if(where <= 2)
			xmlAddChild(n, copy);
		else if(where <= 4)
			xmlAddPrevSibling(n, copy);
		else
			anchor = xmlAddNextSibling(anchor, copy);
	}
	if(where == 3)
		drop(n);
	xmlFreeDoc(doc);
	return OK;
}

int HTMLayoutGetAttributeByName(void *he, const char *name, const unsigned short **value)
{
	ELEMENT(e, he);
	if(!name || !value)
		return INVALID_PARAMETER;
	char *v = attr(e->node, name);
	*value = v ? keep(e, utf16(v)) : NULL;
	xmlFree(v);
	return OK;
}

int HTMLayoutSetAttributeByName(void *he, const char *name, const unsigned short *value)
{
	ELEMENT(e, he);
	if(!name)
		return INVALID_PARAMETER;
	char *v = value ? utf8(value) : NULL;
	if(v)
		xmlSetProp(e->node, BAD_CAST name, BAD_CAST v);
	else
		xmlUnsetProp(e->node, BAD_CAST name);
	free(v);
	return OK;
}

int HTMLayoutGetAttributeCount(void *he, unsigned *count)
{
	ELEMENT(e, he);
	if(!count)
		return INVALID_PARAMETER;
	*count = 0;
	for(xmlAttrPtr a = e->node->properties; a; a = a->next)
		++*count;
	return OK;
}

int HTMLayoutGetNthAttribute(void *he, unsigned n, const char **name, const unsigned short **value)
{
	ELEMENT(e, he);
	xmlAttrPtr a = e->node->properties;
	while(a && n--)
		a = a->next;
	if(!a || !name || !value)
		return INVALID_PARAMETER;
	char *v = (char *)xmlNodeGetContent((xmlNodePtr)a);
	*name = (const char *)a->name;
	*value = keep(e, utf16(v ? v : ""));
	xmlFree(v);
	return OK;
}

int HTMLayoutClearAttributes(void *he)
{
	ELEMENT(e, he);
	while(e->node->properties)
		xmlRemoveProp(e->node->properties);
	return OK;
}

int HTMLayoutGetStyleAttribute(void *he, const char *name, const unsigned short **value)
{
	ELEMENT(e, he);
	if(!name || !value)
		return INVALID_PARAMETER;
	char *style = attr(e->node, "style"), n[256], v[256];
	*value = NULL;
	for(const char *s = style; s && (s = declaration(s, n, v));)
		if(!strcasecmp(n, name))
			*value = keep(e, utf16(v));
	xmlFree(style);
	return OK;
}

int HTMLayoutSetStyleAttribute(void *he, const char *name, const unsigned short *value)
{
	ELEMENT(e, he);
	if(!name)
		return INVALID_PARAMETER;
	char *style = attr(e->node, "style"), n[256], v[256], *nv = value ? utf8(value) : NULL;
	xmlBufferPtr b = xmlBufferCreate();
	for(const char *s = style; s && (s = declaration(s, n, v));)
		if(strcasecmp(n, name))
			xmlBufferCCat(b, n), xmlBufferCCat(b, ": "), xmlBufferCCat(b, v), xmlBufferCCat(b, "; ");
	if(nv)
		xmlBufferCCat(b, name), xmlBufferCCat(b, ": "), xmlBufferCCat(b, nv), xmlBufferCCat(b, ";");
	xmlSetProp(e->node, BAD_CAST "style", xmlBufferContent(b));
	xmlBufferFree(b);
	xmlFree(style);
	free(nv);
	return OK;
}

int HTMLayoutGetElementState(void *he, unsigned *state)
{
	ELEMENT(e, he);
	if(!state)
		return INVALID_PARAMETER;
	*state = e->state;
	return OK;
}

int HTMLayoutSetElementState(void *he, unsigned set, unsigned clear, int update)
{
	ELEMENT(e, he);
	e->state = (e->state & ~clear) | set;
	return OK;
}

int HTMLayoutSelectElements(void *he, const char *css, element_callback cb, void *param)
{
	ELEMENT(e, he);
	if(!css || !cb || matches(NULL, css) < 0)
		return INVALID_PARAMETER;
	list l = { 0 };
	collect(e->node, &l, 0);
	for(int i = 0; i < l.n; i++)
		if(live(l.v[i]) && matches(elems[l.v[i]]->node, css) == 1 && cb((void *)(intptr_t)l.v[i], param))
			break;
	free(l.v);
	return OK;
}

int HTMLayoutVisitElements(void *he, const char *tag, const char *name, const unsigned short *value,
	element_callback cb, void *param, unsigned depth)
{
	ELEMENT(e, he);
	if(!cb)
		return INVALID_PARAMETER;
	char *v = value ? utf8(value) : NULL;
	list l = { 0 };
	collect(e->node, &l, depth);
	for(int i = 0; i < l.n; i++) {
		xmlNodePtr n = live(l.v[i]) ? elems[l.v[i]]->node : NULL;
		if(n && (!tag || !strcasecmp(tag, (const char *)n->name))
			&& (!name || attr_is(n, name, strlen(name), v, v ? strlen(v) : 0, 0))
			&& cb((void *)(intptr_t)l.v[i], param))
			break;
	}
	free(l.v);
	free(v);
	return OK;
}

int HTMLayoutSelectParent(void *he, const char *css, unsigned depth, void **found)
{
	ELEMENT(e, he);
	if(!css || !found || matches(NULL, css) < 0)
		return INVALID_PARAMETER;
	*found = NULL;
	unsigned i = 0;
	for(xmlNodePtr n = e->node; n && n->type == XML_ELEMENT_NODE && (!depth || i < depth); n = n->parent, i++)
		if(matches(n, css) == 1) {
			*found = H(n);
			break;
		}
	return OK;
}

int HTMLayoutCallBehaviorMethod(void *he, unsigned *prms)
{
	ELEMENT(e, he);
	if(!prms)
		return INVALID_PARAMETER;
	if(call((int)(intptr_t)he, METHOD_CALL, prms))
		return OK;
	if(!is(e->node, " input textarea ") || prms[0] != TEXT_EDIT_SET_SELECTION)
		return OPERATION_FAILED;
	char *v = is(e->node, " input ") ? attr(e->node, "value") : (char *)xmlNodeGetContent(e->node);
	unsigned length = v ? xmlUTF8Strlen(BAD_CAST v) : 0;
	e->sel_start = prms[1] < length ? prms[1] : length;
	e->sel_end = prms[2] < length ? prms[2] : length;
	xmlFree(v);
	return OK;
}

int HTMLayoutAttachEventHandlerEx(void *he, event_proc proc, void *tag, unsigned groups)
{
	if(!get(he))
		return INVALID_HANDLE;
	if(!proc)
		return INVALID_PARAMETER;
	attach((int)(intptr_t)he, proc, tag, groups);
	return OK;
}

int HTMLayoutSetCapture(void *he)
{
	if(!get(he))
		return INVALID_HANDLE;
	capture = (int)(intptr_t)he;
	return OK;
}

int ReleaseCapture(void)
{
	capture = 0;
	return 1;
}

int HTMLayoutSetTimer(void *he, unsigned ms)
{
	ELEMENT(e, he);
	e->timer = ms;
	e->due = now() + ms;
	return OK;
}

int HTMLayoutPostEvent(void *he, unsigned code, void *source, unsigned reason)
{
	if(!get(he))
		return INVALID_HANDLE;
	posted *p = calloc(1, sizeof *p), **end = &queue;
	*p = (posted){ (int)(intptr_t)he, code, (int)(intptr_t)source, reason, NULL };
	while(*end)
		end = &(*end)->next;
	*end = p;
	return OK;
}

int HTMLayoutShowPopup(void *he, void *anchor, unsigned placement)
{
	if(!get(he) || !get(anchor))
		return INVALID_HANDLE;
	behavior_event((int)(intptr_t)he, POPUP_READY, (int)(intptr_t)anchor, 2);
	return OK;
}

int HTMLayoutHidePopup(void *he)
{
	if(!get(he))
		return INVALID_HANDLE;
	behavior_event((int)(intptr_t)he, POPUP_DISMISSED, (int)(intptr_t)he, 2);
	return OK;
}

int HTMLayoutScrollToView(void *he, int top)
{
	element *e = get(he);
	window *w = e && e->node->doc ? windows : NULL;
	while(w && w->doc != e->node->doc)
		w = w->next;
	if(!w)
		return e ? INVALID_PARAMETER : INVALID_HANDLE;
	int y = layout(w, (int)(intptr_t)he, 0), root = handle_of(xmlDocGetRootElement(w->doc));
	if(y >= 0 && (top || y < w->scroll))
		w->scroll = y;
	else if(y >= 0 && y + LINE > w->scroll + w->height)
		w->scroll = y + LINE - w->height;
	int prms[4] = { 6, root, w->scroll, 1 };
	call(root, SCROLL, prms);
	return OK;
}

/* ---- exports: windows ---- */

int HTMLayoutSetCallback(void *hwnd, notify_callback cb, void *param)
{
	window *w = win(hwnd, 1);
	if(!w)
		return INVALID_HWND;
	end_document(w, 0);
	w->cb = cb;
	w->param = param;
	return OK;
}

int HTMLayoutGetRootElement(void *hwnd, void **root)
{
	window *w = win(hwnd, 0);
	if(!w || !w->doc)
		return INVALID_HWND;
	if(!root)
		return INVALID_PARAMETER;
	*root = H(xmlDocGetRootElement(w->doc));
	return OK;
}

int HTMLayoutLoadHtml(void *hwnd, const unsigned char *html, unsigned length)
{
	window *w = win(hwnd, 1);
	char name[256], value[256];
	if(!w)
		return INVALID_HWND;
	if(!html)
		return INVALID_PARAMETER;
	end_document(w, 1);
	w->doc = htmlReadMemory((const char *)html, length, NULL, "UTF-8",
		HTML_PARSE_NOERROR | HTML_PARSE_NOWARNING | HTML_PARSE_NONET);
	if(!w->doc)
		w->doc = htmlNewDocNoDtD(NULL, NULL);
	if(!xmlDocGetRootElement(w->doc))
		xmlDocSetRootElement(w->doc, xmlNewNode(NULL, BAD_CAST "html"));
	list l = all(xmlDocGetRootElement(w->doc));
	for(int i = 0; i < l.n; i++) {
		xmlNodePtr n = live(l.v[i]) ? elems[l.v[i]]->node : NULL;
		char *rel = n ? attr(n, "rel") : NULL, *style = n ? attr(n, "style") : NULL;
		if(n && is(n, " widget ")) {
			NMHL_CREATE_CONTROL nm = { { 0 }, H(n), hwnd, NULL };
			notify(w, &nm, HLN_CREATE_CONTROL);
			if(nm.outControlHwnd && nm.outControlHwnd != (void *)1 && live(l.v[i])) {
				elems[l.v[i]]->control = nm.outControlHwnd;
				notify(w, &nm, HLN_CONTROL_CREATED);
			}
		}
		if(n && is(n, " img ") && xmlHasProp(n, BAD_CAST "src"))
			load_data(w, n, "src", 1);
		if(n && is(n, " link ") && rel && !strcasecmp(rel, "stylesheet") && xmlHasProp(n, BAD_CAST "href"))
			load_data(w, n, "href", 2);
		for(const char *s = style; s && (s = declaration(s, name, value));) {
			for(char *b = strcasecmp(name, "behavior") ? NULL : strtok(value, " ,"); b; b = strtok(NULL, " ,")) {
				NMHL_ATTACH_BEHAVIOR nm = { { 0 }, H(n), b, NULL, NULL, 0 };
				notify(w, &nm, HLN_ATTACH_BEHAVIOR);
				if(nm.elementProc && live(l.v[i]))
					attach(l.v[i], (event_proc)nm.elementProc, nm.elementTag, nm.elementEvents);
			}
		}
		xmlFree(rel);
		xmlFree(style);
	}
	free(l.v);
	NMHDR done = { 0 };
	notify(w, &done, HLN_DOCUMENT_COMPLETE);
	return OK;
}

int HTMLayoutProc(void *hwnd, unsigned msg, unsigned wparam, int lparam)
{
	window *w = win(hwnd, 0);
	if(!w || !w->doc)
		return 0;
	deliver(w);
	int x = (short)(lparam & 0xFFFF), y = (short)((lparam >> 16) & 0xFFFF);
	int root = handle_of(xmlDocGetRootElement(w->doc));
	if(msg == 0x0005) {
		list l = all(xmlDocGetRootElement(w->doc));
		w->height = y;
		for(int i = 0; i < l.n; i++)
			call(l.v[i], SIZE, NULL);
		free(l.v);
	}
	else if(msg >= 0x0200 && msg <= 0x0203 && root) {
		int h = in_window(w, capture) ? capture : layout(w, 0, y + w->scroll);
		int buttons = msg == 0x0200 ? (wparam & 3) | (wparam & 0x10 ? 4 : 0) : 1;
		if(msg == 0x0200 && h != w->hover) {
			if(live(w->hover)) {
				elems[w->hover]->state &= ~STATE_HOVER;
				mouse(w, w->hover, MOUSE_LEAVE, x, y, buttons);
			}
			elems[w->hover = h]->state |= STATE_HOVER;
			mouse(w, h, MOUSE_ENTER, x, y, buttons);
		}
		mouse(w, h, msg == 0x0200 ? MOUSE_MOVE : msg == 0x0201 ? MOUSE_DOWN : msg == 0x0202 ? MOUSE_UP
			: MOUSE_DCLICK, x, y, buttons);
		if(msg == 0x0201) {
			set_focus(w, nearest(h, takes_focus));
			w->pressed = h;
		}
		if(msg == 0x0202 && h == w->pressed && live(h))
			click(h, 0);
		w->pressed = msg == 0x0202 ? 0 : w->pressed;
	}
	else if(msg >= 0x0100 && msg <= 0x0102) {
		unsigned bit = wparam == 0x10 ? 2 : wparam == 0x11 ? 1 : wparam == 0x12 ? 4 : 0;
		if(msg == 0x0100)
			w->keys |= bit;
		else if(msg == 0x0101)
			w->keys &= ~bit;
		int h = in_window(w, w->focus) ? w->focus : root;
		int prms[4] = { msg - 0x0100, h, wparam, w->keys };
		if(h && !dispatch(KEY, prms) && msg == 0x0100 && (wparam == 0x0D || wparam == 0x20) && h == w->focus)
			click(h, 1);
	}
	return 0;
}
