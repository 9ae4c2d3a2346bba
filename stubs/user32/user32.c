/* Stand-in for Win32 user32.dll (GetActiveWindow, MessageBox): the box is answered by a callback that
   UnityStandIn.NativeMessageBox sets from managed code. Built by start/Start.csproj into libuser32_standin.so. */
#include <stddef.h>

typedef int (*message_box_callback)(void *hwnd, const char *text, const char *caption, unsigned int type);

static message_box_callback callback = NULL;

void standin_set_message_box_callback(message_box_callback cb) { callback = cb; }

void *GetActiveWindow(void) { return NULL; }

/* Without a callback nobody can answer: the box reports IDCANCEL (2). */
int MessageBoxA(void *hwnd, const char *text, const char *caption, unsigned int type)
{
    return callback ? callback(hwnd, text, caption, type) : 2;
}

int MessageBox(void *hwnd, const char *text, const char *caption, unsigned int type)
{
    return MessageBoxA(hwnd, text, caption, type);
}
