/*
 * A stand-in for Windows' user32, for running the library under Mono on Linux. It holds only the
 * three functions that src/StereoViewGrab.cs and src/stereoMouseCapt.cs import, done over X11: a
 * window handle is an X window id, as Mono's Windows Forms gives it. The build compiles it into
 * libuser32.so beside stereoToolset.dll, where Mono finds it for "user32.dll". On Windows the real
 * user32 is used.
 */
#include <X11/Xlib.h>

#define SWP_NOSIZE 0x0001
#define SWP_NOMOVE 0x0002

#define VK_LBUTTON 0x01
#define VK_RBUTTON 0x02
#define VK_MBUTTON 0x04

typedef struct
{
    int Left;
    int Top;
    int Right;
    int Bottom;
} RECT;

static Display *display;
static int failed;

static Display *openDisplay(void)
{
    if (display == NULL)
        display = XOpenDisplay(NULL);
    return display;
}

/* A bad window id must fail the call, not end the process as Xlib's own handler does. */
static int onError(Display *errorDisplay, XErrorEvent *error)
{
    failed = 1;
    return 0;
}

int GetWindowRect(Window hWnd, RECT *rect)
{
    XWindowAttributes attributes;
    Window child;
    int x, y;
    int ok;
    Display *d = openDisplay();
    if (d == NULL)
        return 0;

    failed = 0;
    XErrorHandler previous = XSetErrorHandler(onError);
    ok = XGetWindowAttributes(d, hWnd, &attributes)
        && XTranslateCoordinates(d, hWnd, attributes.root, 0, 0, &x, &y, &child);
    XSetErrorHandler(previous);
    if (!ok || failed)
        return 0;

    rect->Left = x;
    rect->Top = y;
    rect->Right = x + attributes.width;
    rect->Bottom = y + attributes.height;
    return 1;
}

/* As on Windows, the position is in the parent window's coordinates; hWndArg, the z-order, is not used. */
int SetWindowPos(Window hWnd, int hWndArg, int Left, int Top, int Width, int Height, int hWndFlags)
{
    XWindowChanges changes;
    unsigned int mask = 0;
    Display *d = openDisplay();
    if (d == NULL)
        return 0;

    if (!(hWndFlags & SWP_NOMOVE))
    {
        changes.x = Left;
        changes.y = Top;
        mask |= CWX | CWY;
    }
    if (!(hWndFlags & SWP_NOSIZE))
    {
        changes.width = Width;
        changes.height = Height;
        mask |= CWWidth | CWHeight;
    }

    failed = 0;
    XErrorHandler previous = XSetErrorHandler(onError);
    XConfigureWindow(d, hWnd, mask, &changes);
    XSync(d, False);
    XSetErrorHandler(previous);
    return !failed;
}

/* A held button answers as on Windows, with the high-order bits set; anything else answers 0. */
short GetKeyState(int virtualKeyCode)
{
    Window root, child;
    int rootX, rootY, x, y;
    unsigned int state;
    unsigned int button;
    Display *d = openDisplay();

    if (virtualKeyCode == VK_LBUTTON)
        button = Button1Mask;
    else if (virtualKeyCode == VK_RBUTTON)
        button = Button3Mask;
    else if (virtualKeyCode == VK_MBUTTON)
        button = Button2Mask;
    else
        return 0;

    if (d == NULL || !XQueryPointer(d, DefaultRootWindow(d), &root, &child, &rootX, &rootY, &x, &y, &state))
        return 0;
    return (state & button) ? (short)0xFF80 : 0;
}
