/*
 * Stand-in for Windows' user32.dll (built as libuser32.so, which Mono loads for "user32.dll") with
 * Lightroom and the host's "Paddy.exe" window running. Only what Win32Api and XKeys/Driver.cs call.
 *
 * The window tree comes from the text file that PADDY_WINDOWS names, read again whenever the
 * variable names another file. One line a window, or a run of alike sibling windows:
 *     depth class visible count text
 * e.g. "1 Edit 1 1 + 25" (depth 0 is a top-level window; visible is 1 or 0; the text is the rest of
 * the line). EnumChildWindows visits every descendant depth-first in file order. Handles carry the
 * file's generation, so those of an earlier file are no longer windows.
 * Messages other than the text and key messages are written as "text message wParam lParam" lines
 * to the file that PADDY_MESSAGES names, else to standard output.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define WM_SETTEXT 0x000C
#define WM_GETTEXT 0x000D
#define WM_GETTEXTLENGTH 0x000E
#define WM_KEYDOWN 0x0100
#define WM_KEYUP 0x0101

struct window
{
    int depth;
    int visible;
    char cls[256];
    char *text;
};

/* A tree is replaced whole and never freed, so a thread still holding the old one reads valid memory. */
struct tree
{
    char path[4096];
    int generation;
    int count;
    struct window *windows;
};

static struct tree *_tree;

static struct tree *current(void)
{
    const char *path = getenv("PADDY_WINDOWS");
    if (path == NULL)
        path = "";
    if (_tree != NULL && strcmp(_tree->path, path) == 0)
        return _tree;

    struct tree *t = calloc(1, sizeof *t);
    snprintf(t->path, sizeof t->path, "%s", path);
    t->generation = _tree == NULL ? 1 : _tree->generation + 1;
    FILE *f = fopen(path, "r");
    char line[4096];
    while (f != NULL && fgets(line, sizeof line, f) != NULL)
    {
        struct window w;
        int run, used = 0;
        if (sscanf(line, "%d %255s %d %d%n", &w.depth, w.cls, &w.visible, &run, &used) != 4)
            continue;
        char *text = line + used + (line[used] == ' ');
        text[strcspn(text, "\r\n")] = '\0';
        t->windows = realloc(t->windows, (t->count + run) * sizeof *t->windows);
        for (; run > 0; run--)
        {
            w.text = strdup(text);
            t->windows[t->count++] = w;
        }
    }
    if (f != NULL)
        fclose(f);
    _tree = t;
    return t;
}

static intptr_t handle(struct tree *t, int index)
{
    return ((intptr_t)t->generation << 16) | (index + 1);
}

/* The window a handle names, or NULL. */
static struct window *find(struct tree *t, intptr_t hWnd)
{
    int index = (int)(hWnd & 0xFFFF) - 1;
    if ((hWnd >> 16) != t->generation || index < 0 || index >= t->count)
        return NULL;
    return &t->windows[index];
}

intptr_t FindWindow(const char *lpClassName, const char *lpWindowName)
{
    struct tree *t = current();
    for (int i = 0; i < t->count; i++)
    {
        struct window *w = &t->windows[i];
        if (w->depth == 0 && (lpClassName == NULL || strcmp(w->cls, lpClassName) == 0)
            && (lpWindowName == NULL || strcmp(w->text, lpWindowName) == 0))
            return handle(t, i);
    }
    return 0;
}

/* A zero parent stands for the desktop, so every window is visited. */
int EnumChildWindows(intptr_t hWndParent, int (*lpEnumFunc)(intptr_t, int), int lParam)
{
    struct tree *t = current();
    struct window *parent = find(t, hWndParent);
    if (hWndParent != 0 && parent == NULL)
        return 0;
    int depth = parent == NULL ? -1 : parent->depth;
    for (int i = parent == NULL ? 0 : (int)(parent - t->windows) + 1; i < t->count && t->windows[i].depth > depth; i++)
    {
        if (!lpEnumFunc(handle(t, i), lParam))
            break;
    }
    return 1;
}

int GetClassName(intptr_t hWnd, char *lpClassName, int nMaxCount)
{
    struct window *w = find(current(), hWnd);
    if (w == NULL || nMaxCount <= 0)
        return 0;
    snprintf(lpClassName, nMaxCount, "%s", w->cls);
    return (int)strlen(lpClassName);
}

int IsWindow(intptr_t hWnd)
{
    return find(current(), hWnd) != NULL;
}

int IsWindowVisible(intptr_t hWnd)
{
    struct window *w = find(current(), hWnd);
    return w != NULL && w->visible;
}

/* wParam and a plain lParam arrive as 32-bit ints; lParam is a string only for WM_GETTEXT and WM_SETTEXT. */
intptr_t SendMessage(intptr_t hWnd, int Msg, int wParam, intptr_t lParam)
{
    struct window *w = find(current(), hWnd);
    if (w == NULL)
        return 0;
    switch (Msg)
    {
        case WM_GETTEXTLENGTH:
            return (intptr_t)strlen(w->text);
        case WM_GETTEXT:
            if (wParam <= 0)
                return 0;
            snprintf((char *)lParam, wParam, "%s", w->text);
            return (intptr_t)strlen((char *)lParam);
        case WM_SETTEXT:
            w->text = strdup((const char *)lParam);
            return 1;
        case WM_KEYDOWN:
        case WM_KEYUP:
            return 0;
    }
    const char *path = getenv("PADDY_MESSAGES");
    FILE *out = path != NULL ? fopen(path, "a") : stdout;
    if (out == NULL)
        return 0;
    fprintf(out, "%s 0x%X %d %d\n", w->text, Msg, wParam, (int)lParam);
    if (out == stdout)
        fflush(out);
    else
        fclose(out);
    return 0;
}
