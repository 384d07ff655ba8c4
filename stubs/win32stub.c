/*
 * Stand-in for the Windows user32 and gdi32 calls the program makes, for running under Mono on
 * X11 (Windows only has the real ones). stubs/Mono.targets builds it into the output as
 * libwin32stub.so and maps user32.dll and gdi32.dll to it in OCRNotesTray.exe.config.
 *
 * Global hotkeys: RegisterHotKey grabs the key on the X root window (XGrabKey) over its own display
 * connection, watched by a thread; a press posts WM_HOTKEY to the registering window the way Mono's
 * Windows Forms posts messages: an X ClientMessage of type _SWF_PostMessageAtom holding the window
 * handle, the message, wParam (the id) and lParam (key << 16 | modifiers).
 *
 * Screen capture: GetDesktopWindow gives the X root window; a DC is a small struct holding the
 * selected bitmap; CreateCompatibleBitmap makes a libgdiplus bitmap over its own pixel buffer (what
 * Mono's Image.FromHbitmap takes as an HBITMAP); BitBlt reads the root window with XGetImage into
 * that buffer. libgdiplus must already be started, as it is once the program has drawn anything.
 */
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <X11/keysym.h>
#include <poll.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>

#define WM_HOTKEY 0x0312
#define MOD_ALT 1
#define MOD_CONTROL 2
#define MOD_SHIFT 4
#define MOD_WIN 8
#define MAX_HOTKEYS 32
#define MOD_MASKS (ShiftMask | ControlMask | Mod1Mask | Mod4Mask)

typedef struct { int used; Window hwnd; int id; unsigned mods, vk, xmods; KeyCode keycode; } Hotkey;

static Display *dpy;
static Atom post_atom;
static Hotkey hotkeys[MAX_HOTKEYS];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static XErrorHandler previous_handler;
static int grab_failed;
/* Caps Lock and Num Lock must not stop the hotkey, so each grab is repeated with them */
static const unsigned lock_masks[] = { 0, LockMask, Mod2Mask, LockMask | Mod2Mask };

static KeySym vk_to_keysym(unsigned vk)
{
    if (vk >= 'A' && vk <= 'Z') return XK_a + (vk - 'A');
    if (vk >= '0' && vk <= '9') return XK_0 + (vk - '0');
    if (vk >= 0x70 && vk <= 0x87) return XK_F1 + (vk - 0x70);
    if (vk >= 0x60 && vk <= 0x69) return XK_KP_0 + (vk - 0x60);
    switch (vk) {
    case 0x08: return XK_BackSpace; case 0x09: return XK_Tab; case 0x0D: return XK_Return;
    case 0x13: return XK_Pause; case 0x1B: return XK_Escape; case 0x20: return XK_space;
    case 0x21: return XK_Prior; case 0x22: return XK_Next; case 0x23: return XK_End; case 0x24: return XK_Home;
    case 0x25: return XK_Left; case 0x26: return XK_Up; case 0x27: return XK_Right; case 0x28: return XK_Down;
    case 0x2C: return XK_Print; case 0x2D: return XK_Insert; case 0x2E: return XK_Delete;
    }
    return NoSymbol;
}

static int on_grab_error(Display *d, XErrorEvent *e)
{
    if (d != dpy) return previous_handler(d, e);
    grab_failed = 1;
    return 0;
}

static void post_hotkey(Hotkey *h)
{
    XEvent ev = { 0 };
    ev.xclient.type = ClientMessage;
    ev.xclient.window = h->hwnd;
    ev.xclient.message_type = post_atom;
    ev.xclient.format = 32;
    ev.xclient.data.l[0] = h->hwnd;
    ev.xclient.data.l[1] = WM_HOTKEY;
    ev.xclient.data.l[2] = h->id;
    ev.xclient.data.l[3] = (h->vk << 16) | h->mods;
    XSendEvent(dpy, h->hwnd, False, NoEventMask, &ev);
    XFlush(dpy);
}

static void *watch_keys(void *unused)
{
    struct pollfd p = { ConnectionNumber(dpy), POLLIN, 0 };
    for (;;) {
        poll(&p, 1, 100);
        pthread_mutex_lock(&lock);
        while (XPending(dpy)) {
            XEvent ev;
            XNextEvent(dpy, &ev);
            if (ev.type != KeyPress) continue;
            for (int i = 0; i < MAX_HOTKEYS; i++)
                if (hotkeys[i].used && hotkeys[i].keycode == ev.xkey.keycode
                    && hotkeys[i].xmods == (ev.xkey.state & MOD_MASKS))
                    post_hotkey(&hotkeys[i]);
        }
        pthread_mutex_unlock(&lock);
    }
    return NULL;
}

/* Called with the lock held */
static int open_display(void)
{
    if (dpy) return 1;
    if (!(dpy = XOpenDisplay(NULL))) return 0;
    post_atom = XInternAtom(dpy, "_SWF_PostMessageAtom", False);
    pthread_t thread;
    pthread_create(&thread, NULL, watch_keys, NULL);
    pthread_detach(thread);
    return 1;
}

static void grab(Hotkey *h, int on)
{
    Window root = DefaultRootWindow(dpy);
    for (int i = 0; i < 4; i++) {
        if (on) XGrabKey(dpy, h->keycode, h->xmods | lock_masks[i], root, False, GrabModeAsync, GrabModeAsync);
        else XUngrabKey(dpy, h->keycode, h->xmods | lock_masks[i], root);
    }
}

int RegisterHotKey(Window hwnd, int id, unsigned mods, unsigned vk)
{
    int ok = 0;
    pthread_mutex_lock(&lock);
    KeySym sym = vk_to_keysym(vk);
    if (sym != NoSymbol && open_display()) {
        Hotkey h = { 1, hwnd, id, mods, vk, 0, XKeysymToKeycode(dpy, sym) };
        if (mods & MOD_ALT) h.xmods |= Mod1Mask;
        if (mods & MOD_CONTROL) h.xmods |= ControlMask;
        if (mods & MOD_SHIFT) h.xmods |= ShiftMask;
        if (mods & MOD_WIN) h.xmods |= Mod4Mask;
        int slot = -1;
        for (int i = 0; i < MAX_HOTKEYS; i++) {
            if (hotkeys[i].used && hotkeys[i].keycode == h.keycode && hotkeys[i].xmods == h.xmods) { slot = -1; break; }
            if (!hotkeys[i].used && slot < 0) slot = i;
        }
        if (h.keycode && slot >= 0) {
            /* A key another program holds answers BadAccess: then the hotkey is refused */
            grab_failed = 0;
            previous_handler = XSetErrorHandler(on_grab_error);
            grab(&h, 1);
            XSync(dpy, False);
            XSetErrorHandler(previous_handler);
            if (grab_failed) grab(&h, 0);
            else { hotkeys[slot] = h; ok = 1; }
            XFlush(dpy);
        }
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

int UnregisterHotKey(Window hwnd, int id)
{
    int found = 0;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_HOTKEYS; i++)
        if (hotkeys[i].used && hotkeys[i].hwnd == hwnd && hotkeys[i].id == id) {
            grab(&hotkeys[i], 0);
            hotkeys[i].used = 0;
            found = 1;
        }
    if (found) XFlush(dpy);
    pthread_mutex_unlock(&lock);
    return found;
}

/* ---- Screen capture ---- */

#define PixelFormat32bppARGB 0x26200A
#define MAX_BITMAPS 16

extern int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, uint8_t *scan0, void **bitmap);
extern int GdipDisposeImage(void *image);

typedef struct { Window window; void *bitmap; } DC;
typedef struct { void *bitmap; uint32_t *pixels; int width, height; } Bitmap;

static Bitmap bitmaps[MAX_BITMAPS];

static Bitmap *find_bitmap(void *bitmap)
{
    for (int i = 0; i < MAX_BITMAPS; i++)
        if (bitmaps[i].bitmap && bitmaps[i].bitmap == bitmap) return &bitmaps[i];
    return NULL;
}

Window GetDesktopWindow(void)
{
    pthread_mutex_lock(&lock);
    Window root = open_display() ? DefaultRootWindow(dpy) : 0;
    pthread_mutex_unlock(&lock);
    return root;
}

DC *GetWindowDC(Window window)
{
    DC *dc = calloc(1, sizeof(DC));
    dc->window = window;
    return dc;
}

DC *CreateCompatibleDC(DC *unused) { return calloc(1, sizeof(DC)); }

int ReleaseDC(Window unused, DC *dc) { free(dc); return 1; }

int DeleteDC(DC *dc) { free(dc); return 1; }

void *CreateCompatibleBitmap(DC *unused, int width, int height)
{
    Bitmap *slot = NULL;
    for (int i = 0; !slot && i < MAX_BITMAPS; i++)
        if (!bitmaps[i].bitmap) slot = &bitmaps[i];
    if (!slot || width <= 0 || height <= 0) return NULL;
    uint32_t *pixels = calloc((size_t)width * height, 4);
    void *bitmap = NULL;
    if (GdipCreateBitmapFromScan0(width, height, width * 4, PixelFormat32bppARGB, (uint8_t *)pixels, &bitmap) != 0) {
        free(pixels);
        return NULL;
    }
    *slot = (Bitmap){ bitmap, pixels, width, height };
    return bitmap;
}

void *SelectObject(DC *dc, void *bitmap)
{
    void *old = dc->bitmap;
    dc->bitmap = bitmap;
    return old;
}

int DeleteObject(void *bitmap)
{
    Bitmap *b = find_bitmap(bitmap);
    if (!b) return 0;
    GdipDisposeImage(b->bitmap);
    free(b->pixels);
    *b = (Bitmap){ 0 };
    return 1;
}

/* Copies the part of the source window that lies on the screen into the selected bitmap */
int BitBlt(DC *dest, int x, int y, int width, int height, DC *src, int x_src, int y_src, unsigned rop)
{
    Bitmap *b = dest ? find_bitmap(dest->bitmap) : NULL;
    if (!b || !src || !src->window) return 0;
    pthread_mutex_lock(&lock);
    int ok = 0;
    if (open_display()) {
        int left = x_src < 0 ? 0 : x_src, top = y_src < 0 ? 0 : y_src;
        int right = x_src + width, bottom = y_src + height;
        if (right > DisplayWidth(dpy, DefaultScreen(dpy))) right = DisplayWidth(dpy, DefaultScreen(dpy));
        if (bottom > DisplayHeight(dpy, DefaultScreen(dpy))) bottom = DisplayHeight(dpy, DefaultScreen(dpy));
        XImage *image = right > left && bottom > top
            ? XGetImage(dpy, src->window, left, top, right - left, bottom - top, AllPlanes, ZPixmap) : NULL;
        if (image) {
            for (int row = 0; row < bottom - top; row++)
                for (int col = 0; col < right - left; col++) {
                    int bx = x + left - x_src + col, by = y + top - y_src + row;
                    if (bx >= 0 && by >= 0 && bx < b->width && by < b->height)
                        b->pixels[by * b->width + bx] = 0xFF000000u | (XGetPixel(image, col, row) & 0xFFFFFF);
                }
            XDestroyImage(image);
            ok = 1;
        }
    }
    pthread_mutex_unlock(&lock);
    return ok;
}
