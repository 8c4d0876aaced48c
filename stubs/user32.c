/*
 * Stand-in for user32.dll, the Win32 library that Mono on Linux lacks.
 * Only the two exports BlogReader calls: SendMessage (LVIItem's comment indent,
 * ListViewItemComparer's sort marks) and ShowWindow (frmTaskbarNotifier).
 * There are no native windows under Mono: both calls go back into the running runtime
 * through Mono's embedding API and act on the Windows Forms control whose handle they get.
 * Built by stubs/Stubs.csproj into libuser32.so beside BlogReader.exe; Mono finds it
 * for both "user32.dll" and "user32".
 */
#include <stdint.h>
#include <string.h>
#include <mono/jit/jit.h>
#include <mono/metadata/assembly.h>
#include <mono/metadata/debug-helpers.h>

#define LVM_SETITEMA (0x1000 + 6)
#define LVIF_INDENT 0x0010

/* The native LVITEM, up to iIndent (LVIItem.LVITEM mirrors it). */
typedef struct {
    int mask;
    int iItem;
    int iSubItem;
    unsigned int state;
    unsigned int stateMask;
    void *pszText;
    int cchTextMax;
    int iImage;
    intptr_t lParam;
    int iIndent;
} LVITEM;

static void find_forms(MonoAssembly *assembly, void *image)
{
    MonoImage *candidate = mono_assembly_get_image(assembly);
    if (strcmp(mono_image_get_name(candidate), "System.Windows.Forms") == 0)
        *(MonoImage **)image = candidate;
}

/* Invokes the System.Windows.Forms method that desc names ("Class:Method(args)") on target. */
static MonoObject *invoke(const char *desc, void *target, void **args)
{
    MonoImage *image = NULL;
    MonoMethodDesc *method_desc;
    MonoMethod *method;
    MonoObject *result, *exception = NULL;
    mono_assembly_foreach((MonoFunc)find_forms, &image);
    if (image == NULL)
        return NULL;
    method_desc = mono_method_desc_new(desc, 1);
    method = mono_method_desc_search_in_image(method_desc, image);
    mono_method_desc_free(method_desc);
    if (method == NULL)
        return NULL;
    result = mono_runtime_invoke(method, target, args, &exception);
    return exception == NULL ? result : NULL;
}

static MonoObject *control_from_handle(void *hWnd)
{
    void *args[] = { &hWnd };
    return invoke("System.Windows.Forms.Control:FromHandle(intptr)", NULL, args);
}

/* LVM_SETITEMA with LVIF_INDENT sets IndentCount of row iItem; any other message answers 0. */
intptr_t SendMessage(void *hWnd, int msg, intptr_t wParam, void *lParam)
{
    LVITEM *item = lParam;
    MonoObject *listView, *items, *row;
    void *index[] = { &item->iItem };
    void *indent[] = { &item->iIndent };
    (void)wParam;
    if (msg != LVM_SETITEMA || (item->mask & LVIF_INDENT) == 0)
        return 0;
    if ((listView = control_from_handle(hWnd)) == NULL
        || (items = invoke("System.Windows.Forms.ListView:get_Items()", listView, NULL)) == NULL
        || (row = invoke("System.Windows.Forms.ListView/ListViewItemCollection:get_Item(int)", items, index)) == NULL)
        return 0;
    /* Mono lays the rows out again on EndUpdate, not when IndentCount changes: the pair makes
       the new indent show at once. */
    invoke("System.Windows.Forms.ListView:BeginUpdate()", listView, NULL);
    invoke("System.Windows.Forms.ListViewItem:set_IndentCount(int)", row, indent);
    invoke("System.Windows.Forms.ListView:EndUpdate()", listView, NULL);
    return 1;
}

/* Shows the control whose handle it gets (the notice form). Nonzero: it was found. */
int ShowWindow(void *hWnd, int nCmdShow)
{
    MonoObject *form = control_from_handle(hWnd);
    (void)nCmdShow;
    if (form == NULL)
        return 0;
    invoke("System.Windows.Forms.Control:Show()", form, NULL);
    return 1;
}
