/* Stands in for Windows (user32.dll, winmm.dll, dwmapi.dll) under Mono on X11.
 * Hotkeys are X key grabs whose presses are posted to the Form as WM_HOTKEY the way
 * Mono's WinForms posts messages (a "_SWF_PostMessageAtom" ClientMessage); queries
 * (foreground window, client rect, display mode, FindWindow) are answered from the
 * X server; calls that would change Windows change nothing and report success. */
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <X11/XKBlib.h>
#include <X11/keysym.h>
#include <pthread.h>
#include <poll.h>
#include <stddef.h>
#include <stdint.h>
#include <string.h>
#include <stdlib.h>

typedef struct { int32_t left, top, right, bottom; } RECT;

typedef struct {                /* DEVMODEA as the C# side marshals it */
    char pad0[36];
    int16_t dmSize;
    int16_t dmDriverExtra;
    int32_t dmFields;
    char pad1[60];
    int32_t dmBitsPerPel, dmPelsWidth, dmPelsHeight, dmDisplayFlags, dmDisplayFrequency;
    char pad2[32];
} DEVMODEA;
_Static_assert(sizeof(DEVMODEA) == 156, "DEVMODEA size");
_Static_assert(offsetof(DEVMODEA, dmSize) == 36 && offsetof(DEVMODEA, dmFields) == 40, "DEVMODEA head");
_Static_assert(offsetof(DEVMODEA, dmBitsPerPel) == 104 && offsetof(DEVMODEA, dmPelsWidth) == 108 &&
               offsetof(DEVMODEA, dmPelsHeight) == 112 && offsetof(DEVMODEA, dmDisplayFrequency) == 120,
               "DEVMODEA fields");

#define WM_HOTKEY 0x0312
#define MOD_NOREPEAT 0x4000
#define DM_BITSPERPEL 0x40000
#define DM_PELSWIDTH 0x80000
#define DM_PELSHEIGHT 0x100000
#define DM_DISPLAYFREQUENCY 0x400000
#define XMODS (ShiftMask | ControlMask | Mod1Mask | Mod4Mask)

/* ---- X error trap: Mono has its own handler, so ours is only in place around a call ---- */
static pthread_mutex_t trap_lock = PTHREAD_MUTEX_INITIALIZER;
static int (*prev_handler)(Display *, XErrorEvent *);
static Display *trap_dpy;
static int trapped;

static int trap_handler(Display *d, XErrorEvent *e)
{
    if (d == trap_dpy) { trapped = e->error_code; return 0; }
    return prev_handler ? prev_handler(d, e) : 0;
}

static void trap_begin(Display *d)
{
    pthread_mutex_lock(&trap_lock);
    XSync(d, False);
    trap_dpy = d;
    trapped = 0;
    prev_handler = XSetErrorHandler(trap_handler);
}

static int trap_end(Display *d)       /* returns the X error code, 0 if none */
{
    int err;
    XSync(d, False);
    XSetErrorHandler(prev_handler);
    trap_dpy = NULL;
    err = trapped;
    pthread_mutex_unlock(&trap_lock);
    return err;
}

/* ---- the query Display ---- */
static pthread_mutex_t q_lock = PTHREAD_MUTEX_INITIALIZER;
static Display *qdpy;

static Display *query_display(void)   /* call with q_lock held */
{
    if (!qdpy) {
        XInitThreads();
        qdpy = XOpenDisplay(NULL);
    }
    return qdpy;
}

/* ---- hotkeys ---- */
#define MAX_HOTKEYS 32
static struct hotkey { int used, id, norepeat, down; Window hwnd; KeyCode code; unsigned mods; } hk[MAX_HOTKEYS];
static pthread_mutex_t hk_lock = PTHREAD_MUTEX_INITIALIZER;
static Display *hdpy;
static Atom post_atom;
static const unsigned lock_variants[] = { 0, LockMask, Mod2Mask, LockMask | Mod2Mask };

static void post_hotkey(struct hotkey *h)
{
    XEvent ev;
    if (!h->hwnd) return;
    memset(&ev, 0, sizeof ev);
    ev.xclient.type = ClientMessage;
    ev.xclient.window = h->hwnd;
    ev.xclient.message_type = post_atom;
    ev.xclient.format = 32;
    ev.xclient.data.l[0] = (long)h->hwnd;
    ev.xclient.data.l[1] = WM_HOTKEY;
    ev.xclient.data.l[2] = h->id;
    ev.xclient.data.l[3] = 0;
    trap_begin(hdpy);                 /* the Form may be gone already */
    XSendEvent(hdpy, h->hwnd, False, 0, &ev);
    trap_end(hdpy);
}

static void *hotkey_thread(void *arg)
{
    struct pollfd pfd = { ConnectionNumber(hdpy), POLLIN, 0 };
    XEvent ev;
    int i;
    for (;;) {
        pthread_mutex_lock(&hk_lock);
        while (XPending(hdpy)) {
            XNextEvent(hdpy, &ev);
            if (ev.type != KeyPress && ev.type != KeyRelease) continue;
            for (i = 0; i < MAX_HOTKEYS; i++) {
                struct hotkey *h = &hk[i];
                if (!h->used || h->code != ev.xkey.keycode) continue;
                if (ev.type == KeyRelease) h->down = 0;
                else if ((ev.xkey.state & XMODS) == h->mods) {
                    if (!(h->norepeat && h->down)) post_hotkey(h);
                    h->down = 1;
                }
            }
        }
        pthread_mutex_unlock(&hk_lock);
        poll(&pfd, 1, 100);          /* timeout also covers events queued by another thread's XSync */
    }
    return arg;
}

static int hotkey_display(void)       /* call with hk_lock held */
{
    pthread_t t;
    if (hdpy) return 1;
    XInitThreads();
    if (!(hdpy = XOpenDisplay(NULL))) return 0;
    post_atom = XInternAtom(hdpy, "_SWF_PostMessageAtom", False);
    XkbSetDetectableAutoRepeat(hdpy, True, NULL);
    if (pthread_create(&t, NULL, hotkey_thread, NULL)) { XCloseDisplay(hdpy); hdpy = NULL; return 0; }
    pthread_detach(t);
    return 1;
}

static KeySym vk_keysym(unsigned vk)
{
    if (vk >= 0x70 && vk <= 0x87) return XK_F1 + (vk - 0x70);
    if ((vk >= '0' && vk <= '9') || (vk >= 'A' && vk <= 'Z')) return vk;
    return NoSymbol;
}

static void grab(Display *d, struct hotkey *h, int on)
{
    Window root = DefaultRootWindow(d);
    unsigned i;
    for (i = 0; i < sizeof lock_variants / sizeof *lock_variants; i++) {
        if (on) XGrabKey(d, h->code, h->mods | lock_variants[i], root, True, GrabModeAsync, GrabModeAsync);
        else XUngrabKey(d, h->code, h->mods | lock_variants[i], root);
    }
}

int RegisterHotKey(void *hwnd, int id, unsigned mods, unsigned vk)
{
    struct hotkey *slot = NULL, h = { 1, id, (mods & MOD_NOREPEAT) != 0, 0, (Window)hwnd, 0, 0 };
    KeySym sym = vk_keysym(vk);
    int i, ok = 0;

    h.mods = (mods & 1 ? Mod1Mask : 0) | (mods & 2 ? ControlMask : 0) |
             (mods & 4 ? ShiftMask : 0) | (mods & 8 ? Mod4Mask : 0);
    pthread_mutex_lock(&hk_lock);
    if (sym == NoSymbol || !hotkey_display() || !(h.code = XKeysymToKeycode(hdpy, sym))) goto out;
    for (i = 0; i < MAX_HOTKEYS; i++) {
        if (!hk[i].used) { if (!slot) slot = &hk[i]; continue; }
        if ((hk[i].hwnd == h.hwnd && hk[i].id == id) || (hk[i].code == h.code && hk[i].mods == h.mods))
            goto out;                 /* already registered, as Windows refuses it */
    }
    if (!slot) goto out;
    trap_begin(hdpy);
    grab(hdpy, &h, 1);
    if (trap_end(hdpy)) {             /* BadAccess: another client holds this key */
        grab(hdpy, &h, 0);
        XFlush(hdpy);
        goto out;
    }
    *slot = h;
    ok = 1;
out:
    pthread_mutex_unlock(&hk_lock);
    return ok;
}

int UnregisterHotKey(void *hwnd, int id)
{
    int i, ok = 0;
    pthread_mutex_lock(&hk_lock);
    for (i = 0; i < MAX_HOTKEYS; i++) {
        if (hk[i].used && hk[i].hwnd == (Window)hwnd && hk[i].id == id) {
            grab(hdpy, &hk[i], 0);
            XFlush(hdpy);
            hk[i].used = 0;
            ok = 1;
            break;
        }
    }
    pthread_mutex_unlock(&hk_lock);
    return ok;
}

/* ---- queries ---- */
static Window toplevel_of(Display *d, Window w)   /* the ancestor that is a child of the root */
{
    Window root, parent, *kids;
    unsigned n;
    while (w) {
        if (!XQueryTree(d, w, &root, &parent, &kids, &n)) return 0;
        if (kids) XFree(kids);
        if (w == root) return 0;
        if (parent == root) return w;
        w = parent;
    }
    return 0;
}

void *GetForegroundWindow(void)
{
    Display *d;
    Window focus = 0, root, child = 0, top = 0;
    int revert, x, y, wx, wy;
    unsigned m;

    pthread_mutex_lock(&q_lock);
    if ((d = query_display())) {
        root = DefaultRootWindow(d);
        trap_begin(d);
        XGetInputFocus(d, &focus, &revert);
        if (focus == None || focus == PointerRoot || focus == root) {
            if (XQueryPointer(d, root, &root, &child, &x, &y, &wx, &wy, &m)) top = child;
        } else {
            top = toplevel_of(d, focus);
        }
        if (trap_end(d)) top = 0;
    }
    pthread_mutex_unlock(&q_lock);
    return (void *)top;
}

void *GetAncestor(void *hwnd, unsigned flags)   /* GA_ROOT and GA_ROOTOWNER: the top-level */
{
    Window top = 0;
    Display *d;

    pthread_mutex_lock(&q_lock);
    if ((d = query_display())) {
        trap_begin(d);
        top = toplevel_of(d, (Window)hwnd);
        if (trap_end(d)) top = 0;
    }
    pthread_mutex_unlock(&q_lock);
    return (void *)top;
}

int GetClientRect(void *hwnd, RECT *r)
{
    Display *d;
    XWindowAttributes a;
    int ok = 0;

    pthread_mutex_lock(&q_lock);
    if (r && (d = query_display())) {
        trap_begin(d);
        ok = XGetWindowAttributes(d, (Window)hwnd, &a);
        if (trap_end(d)) ok = 0;
        if (ok) { r->left = r->top = 0; r->right = a.width; r->bottom = a.height; }
    }
    pthread_mutex_unlock(&q_lock);
    return ok != 0;
}

void *FindWindow(const char *cls, const char *name)   /* by class, the only way the app asks */
{
    Display *d;
    Window root, parent, *kids = NULL, found = 0;
    unsigned n = 0;
    XClassHint ch;

    pthread_mutex_lock(&q_lock);
    if (cls && (d = query_display())) {
        trap_begin(d);
        if (XQueryTree(d, DefaultRootWindow(d), &root, &parent, &kids, &n)) {
            while (n-- > 0 && !found)     /* topmost first, like the Windows z-order */
                if (XGetClassHint(d, kids[n], &ch)) {
                    if (ch.res_class && !strcmp(ch.res_class, cls)) found = kids[n];
                    XFree(ch.res_name);
                    XFree(ch.res_class);
                }
            if (kids) XFree(kids);
        }
        trap_end(d);
    }
    pthread_mutex_unlock(&q_lock);
    return (void *)found;
}

int EnumDisplaySettings(const char *device, int mode, DEVMODEA *dm)
{
    Display *d;
    int s, ok = 0;

    if (!dm || (mode != -1 && mode != -2 && mode != 0)) return 0;
    pthread_mutex_lock(&q_lock);
    if ((d = query_display())) {
        s = DefaultScreen(d);
        dm->dmPelsWidth = DisplayWidth(d, s);
        dm->dmPelsHeight = DisplayHeight(d, s);
        dm->dmBitsPerPel = DefaultDepth(d, s) == 24 ? 32 : DefaultDepth(d, s);
        dm->dmDisplayFrequency = 60;
        dm->dmFields = DM_BITSPERPEL | DM_PELSWIDTH | DM_PELSHEIGHT | DM_DISPLAYFREQUENCY;
        ok = 1;
    }
    pthread_mutex_unlock(&q_lock);
    return ok;
}

/* ---- calls that would change Windows: no effect, success ---- */
static int cursor_count;
static long thumb_count;

int ShowCursor(int show) { return __sync_add_and_fetch(&cursor_count, show ? 1 : -1); }
int ClipCursor(const RECT *r) { return 1; }
int ShowWindow(void *hwnd, int cmd) { return 1; }
int ChangeDisplaySettings(DEVMODEA *dm, unsigned flags) { return 0; }
int MessageBeep(unsigned type) { return 1; }

unsigned timeBeginPeriod(unsigned period) { return 0; }

int DwmRegisterThumbnail(void *dest, void *src, void **thumb)
{
    if (thumb) *thumb = (void *)__sync_add_and_fetch(&thumb_count, 1);
    return 0;
}
int DwmUpdateThumbnailProperties(void *thumb, const void *props) { return 0; }
int DwmUnregisterThumbnail(void *thumb) { return 0; }
