/*
 * Stand-in for Windows' user32.dll: the window calls the add-ins make, handed on to the functions the
 * Office stand-in (OfficeHost) registers, which answer from its own windows. Built with gcc into the
 * output as libuser32.so, which Mono finds for DllImport("user32.dll").
 */
#include <stddef.h>

typedef void *HWND;
typedef struct { int left, top, right, bottom; } RECT;

static HWND (*find_window)(const char *, const char *);
static HWND (*find_window_ex)(HWND, HWND, const char *, const char *);
static HWND (*get_foreground_window)(void);
static int (*get_window_text)(HWND, char *, int);
static HWND (*set_parent)(HWND, HWND);
static int (*get_client_rect)(HWND, RECT *);
static int (*move_window)(HWND, int, int, int, int, int);

/* Called by the Office stand-in with its functions, in the order of the declarations above. */
void RegisterWindowFunctions(void **functions)
{
    find_window = functions[0];
    find_window_ex = functions[1];
    get_foreground_window = functions[2];
    get_window_text = functions[3];
    set_parent = functions[4];
    get_client_rect = functions[5];
    move_window = functions[6];
}

HWND FindWindow(const char *className, const char *windowName)
{
    return find_window ? find_window(className, windowName) : NULL;
}

HWND FindWindowEx(HWND parent, HWND childAfter, const char *className, const char *windowName)
{
    return find_window_ex ? find_window_ex(parent, childAfter, className, windowName) : NULL;
}

HWND GetForegroundWindow(void)
{
    return get_foreground_window ? get_foreground_window() : NULL;
}

int GetWindowText(HWND window, char *text, int count)
{
    return get_window_text ? get_window_text(window, text, count) : 0;
}

HWND SetParent(HWND child, HWND parent)
{
    return set_parent ? set_parent(child, parent) : NULL;
}

int GetClientRect(HWND window, RECT *rect)
{
    return get_client_rect ? get_client_rect(window, rect) : 0;
}

int MoveWindow(HWND window, int x, int y, int width, int height, int repaint)
{
    return move_window ? move_window(window, x, y, width, height, repaint) : 0;
}
