/* Stand-in for Windows Installer, msi.dll: the API calls the parts make on an install session, and
   the automation objects (WindowsInstaller.Installer, Database, View, Record) that ole32's
   CoCreateInstance hands out. Built as bin/libwinmsi.so; an assembly maps msi.dll and ole32.dll to it
   with <dllmap>. Real .msi files are read through Debian's libmsi, always read-only (libmsi deletes a
   database opened writable and not committed).
   A session (MsiOpenPackageW) holds the package's Property table plus OriginalDatabase (the package's
   full path), and the Feature table's features with their requested states; an empty path gives an
   empty session. Strings at the API are UTF-16. */
#include <libmsi.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef uint16_t WCHAR;
#define ERROR_SUCCESS 0
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define ERROR_MORE_DATA 234
#define ERROR_UNKNOWN_FEATURE 1606
#define ERROR_INSTALL_PACKAGE_OPEN_FAILED 1619
#define INSTALLSTATE_UNKNOWN (-1)

/* ---- handles: one table for every kind of object (sessions; other kinds, e.g. records, get their own HANDLE_ value) ---- */
enum { HANDLE_SESSION = 1, HANDLE_RECORD };
typedef struct { int kind; void *object; } Handle;
static Handle *handles;
static unsigned handle_count;

static unsigned handle_new(int kind, void *object)
{
    handles = realloc(handles, (handle_count + 1) * sizeof *handles);
    handles[handle_count].kind = kind;
    handles[handle_count].object = object;
    return ++handle_count;                     /* handles are 1-based: 0 means no handle */
}

static void *handle_get(unsigned handle, int kind)
{
    return handle >= 1 && handle <= handle_count && handles[handle - 1].kind == kind ? handles[handle - 1].object : NULL;
}

static char *utf8(const WCHAR *s) { return g_utf16_to_utf8(s, -1, NULL, NULL, NULL); }

/* ---- sessions ---- */
typedef struct { GTree *properties; GTree *features; } Session;   /* name -> value; name -> requested state */

static LibmsiQuery *run_query(LibmsiDatabase *db, const char *sql)
{
    LibmsiQuery *query = libmsi_query_new(db, sql, NULL);
    if (query && !libmsi_query_execute(query, NULL, NULL)) { g_object_unref(query); query = NULL; }
    return query;                              /* NULL when the package has no such table */
}

unsigned MsiOpenPackageW(const WCHAR *packagePath, unsigned *hInstall)
{
    char *path = utf8(packagePath);
    LibmsiDatabase *db = NULL;
    if (*path && !(db = libmsi_database_new(path, LIBMSI_DB_FLAGS_READONLY, NULL, NULL))) {
        g_free(path);
        return ERROR_INSTALL_PACKAGE_OPEN_FAILED;
    }
    Session *session = g_new0(Session, 1);
    session->properties = g_tree_new_full((GCompareDataFunc)strcmp, NULL, g_free, g_free);
    session->features = g_tree_new_full((GCompareDataFunc)strcmp, NULL, g_free, NULL);
    if (db) {
        LibmsiQuery *query;
        LibmsiRecord *row;
        if ((query = run_query(db, "SELECT `Property`, `Value` FROM `Property`"))) {
            while ((row = libmsi_query_fetch(query, NULL))) {
                g_tree_insert(session->properties, libmsi_record_get_string(row, 1), libmsi_record_get_string(row, 2));
                g_object_unref(row);
            }
            g_object_unref(query);
        }
        if ((query = run_query(db, "SELECT `Feature` FROM `Feature`"))) {
            while ((row = libmsi_query_fetch(query, NULL))) {
                g_tree_insert(session->features, libmsi_record_get_string(row, 1), GINT_TO_POINTER(INSTALLSTATE_UNKNOWN));
                g_object_unref(row);
            }
            g_object_unref(query);
        }
        char *full = realpath(path, NULL);
        g_tree_insert(session->properties, g_strdup("OriginalDatabase"), g_strdup(full ? full : path));
        free(full);
        g_object_unref(db);
    }
    g_free(path);
    *hInstall = handle_new(HANDLE_SESSION, session);
    return ERROR_SUCCESS;
}

/* The value goes into szValueBuf when it fits (*pcchValueBuf counts the terminating 0); otherwise as much as
   fits and ERROR_MORE_DATA. *pcchValueBuf always gets the value's length. An unknown property is empty. */
unsigned MsiGetPropertyW(unsigned hInstall, const WCHAR *szName, WCHAR *szValueBuf, unsigned *pcchValueBuf)
{
    Session *session = handle_get(hInstall, HANDLE_SESSION);
    if (!session) return ERROR_INVALID_HANDLE;
    if (!szName || (szValueBuf && !pcchValueBuf)) return ERROR_INVALID_PARAMETER;
    char *name = utf8(szName);
    const char *value = g_tree_lookup(session->properties, name);
    g_free(name);
    glong length;
    WCHAR *wide = g_utf8_to_utf16(value ? value : "", -1, NULL, &length, NULL);
    unsigned result = ERROR_SUCCESS;
    if (szValueBuf && *pcchValueBuf > 0) {
        unsigned copied = (unsigned)length < *pcchValueBuf ? (unsigned)length : *pcchValueBuf - 1;
        memcpy(szValueBuf, wide, copied * sizeof(WCHAR));
        szValueBuf[copied] = 0;
    }
    if (szValueBuf && *pcchValueBuf <= (unsigned)length) result = ERROR_MORE_DATA;
    if (pcchValueBuf) *pcchValueBuf = (unsigned)length;
    g_free(wide);
    return result;
}

/* An empty or null value removes the property. */
unsigned MsiSetPropertyW(unsigned hInstall, const WCHAR *szName, const WCHAR *szValue)
{
    Session *session = handle_get(hInstall, HANDLE_SESSION);
    if (!session) return ERROR_INVALID_HANDLE;
    if (!szName) return ERROR_INVALID_PARAMETER;
    char *name = utf8(szName);
    if (!szValue || !*szValue) {
        g_tree_remove(session->properties, name);
        g_free(name);
    } else
        g_tree_insert(session->properties, name, utf8(szValue));
    return ERROR_SUCCESS;
}

unsigned MsiSetFeatureStateW(unsigned hInstall, const WCHAR *szFeature, int iState)
{
    Session *session = handle_get(hInstall, HANDLE_SESSION);
    if (!session) return ERROR_INVALID_HANDLE;
    if (!szFeature) return ERROR_INVALID_PARAMETER;
    char *feature = utf8(szFeature);
    if (!g_tree_lookup_extended(session->features, feature, NULL, NULL)) {
        g_free(feature);
        return ERROR_UNKNOWN_FEATURE;
    }
    g_tree_insert(session->features, feature, GINT_TO_POINTER(iState));
    return ERROR_SUCCESS;
}

/* ---- records and messages, as DTF (Microsoft.Deployment.WindowsInstaller) uses them for Session.Log ---- */
typedef struct { unsigned count; char **fields; } Record;      /* fields 0..count, 0 the format text */

unsigned MsiCreateRecord(unsigned cParams)
{
    Record *record = g_new0(Record, 1);
    record->count = cParams;
    record->fields = g_new0(char *, cParams + 1);
    return handle_new(HANDLE_RECORD, record);
}

unsigned MsiRecordGetFieldCount(unsigned hRecord)
{
    Record *record = handle_get(hRecord, HANDLE_RECORD);
    return record ? record->count : (unsigned)-1;
}

unsigned MsiRecordSetStringW(unsigned hRecord, unsigned iField, const WCHAR *szValue)
{
    Record *record = handle_get(hRecord, HANDLE_RECORD);
    if (!record) return ERROR_INVALID_HANDLE;
    if (iField > record->count) return ERROR_INVALID_PARAMETER;
    g_free(record->fields[iField]);
    record->fields[iField] = szValue ? utf8(szValue) : NULL;
    return ERROR_SUCCESS;
}

/* Messages go to the session's log, which here is standard output: "Log: TEXT", TEXT being field 0 of the
   record (the caller's message) or, without one, the fields joined. */
int MsiProcessMessage(unsigned hInstall, int eMessageType, unsigned hRecord)
{
    Record *record = handle_get(hRecord, HANDLE_RECORD);
    if (!handle_get(hInstall, HANDLE_SESSION) || !record) return -1;
    printf("Log: ");
    if (record->fields[0]) printf("%s", record->fields[0]);
    else for (unsigned i = 1; i <= record->count; i++) printf(i > 1 ? " %s" : "%s", record->fields[i] ? record->fields[i] : "");
    printf("\n");
    fflush(stdout);
    return 1;                                  /* IDOK */
}

/* No run mode (scheduled, rollback, commit, ...) applies outside a running installation. */
int MsiGetMode(unsigned hInstall, int eRunMode)
{
    return 0;
}

/* A record's handle frees the record; a session stays for the host, which prints it at the end. */
unsigned MsiCloseHandle(unsigned hAny)
{
    Record *record = handle_get(hAny, HANDLE_RECORD);
    if (record) {
        for (unsigned i = 0; i <= record->count; i++) g_free(record->fields[i]);
        g_free(record->fields);
        g_free(record);
        handles[hAny - 1].kind = 0;
    }
    return ERROR_SUCCESS;
}

static gboolean print_property(gpointer name, gpointer value, gpointer unused)
{
    printf("  %s=%s\n", (char *)name, (char *)value);
    return FALSE;
}

static gboolean print_feature(gpointer name, gpointer state, gpointer unused)
{
    static const char *names[] = { "none", "Broken", "Advertised", "Absent", "Local", "Source", "Default" };
    int s = GPOINTER_TO_INT(state);
    printf("  %s: %s\n", (char *)name, s >= -1 && s <= 5 ? names[s + 1] : "?");
    return FALSE;
}

/* The stand-in's own export, for the host: every property NAME=VALUE and every feature's requested state. */
void StandInPrintSession(unsigned hInstall)
{
    Session *session = handle_get(hInstall, HANDLE_SESSION);
    if (!session) return;
    printf("Properties:\n");
    g_tree_foreach(session->properties, print_property, NULL);
    printf("Features (requested state):\n");
    g_tree_foreach(session->features, print_feature, NULL);
    fflush(stdout);
}

/* ---- automation objects: WindowsInstaller.Installer, Database, View, Record ----
   Mono calls a [ComImport] interface through its vtable: IUnknown's three methods, then the interface's
   methods in declaration order (stubs/WindowsInstaller/WindowsInstaller.cs declares them IUnknown-based,
   each returning an HRESULT, its result in a last out argument). Strings are BSTRs (UTF-16 after a 4-byte
   byte length, malloc'd; Mono frees those returned); an `object` argument is a 24-byte VARIANT by value. */
typedef int32_t HRESULT;
#define S_OK 0
#define E_FAIL ((HRESULT)0x80004005)
#define HRESULT_FILE_NOT_FOUND ((HRESULT)0x80070002)
typedef WCHAR *BSTR;
typedef struct { uint16_t vt, reserved[3]; union { int32_t lVal; void *pointers[2]; } value; } VARIANT;

typedef struct Object {
    void **vtable;
    int refs;
    GObject *libmsi;            /* the LibmsiDatabase, LibmsiQuery or LibmsiRecord behind the object */
    struct Object *owner;       /* a view keeps its database alive */
} Object;

static Object *object_new(void **vtable, void *libmsi, Object *owner)
{
    Object *object = calloc(1, sizeof *object);
    object->vtable = vtable;
    object->refs = 1;
    object->libmsi = libmsi;
    object->owner = owner;
    if (owner) owner->refs++;
    return object;
}

static HRESULT query_interface(Object *self, const void *iid, void **out)   /* one interface per object */
{
    self->refs++;
    *out = self;
    return S_OK;
}

static unsigned add_ref(Object *self) { return ++self->refs; }

static unsigned release(Object *self)
{
    unsigned refs = --self->refs;
    if (refs == 0) {
        if (self->libmsi) g_object_unref(self->libmsi);
        if (self->owner) release(self->owner);
        free(self);
    }
    return refs;
}

static BSTR to_bstr(const char *s)
{
    glong length;
    WCHAR *wide = g_utf8_to_utf16(s, -1, NULL, &length, NULL);
    uint32_t *bstr = malloc(sizeof(uint32_t) + (length + 1) * sizeof(WCHAR));
    bstr[0] = length * sizeof(WCHAR);
    memcpy(bstr + 1, wide, (length + 1) * sizeof(WCHAR));
    g_free(wide);
    return (BSTR)(bstr + 1);
}

/* Record: get_StringData(Field) */
static HRESULT record_get_string_data(Object *self, int field, BSTR *out)
{
    char *value = libmsi_record_get_string((LibmsiRecord *)self->libmsi, field);
    *out = to_bstr(value ? value : "");
    g_free(value);
    return S_OK;
}
static void *record_vtable[] = { query_interface, add_ref, release, record_get_string_data };

/* View: Execute(Params), Fetch(), Close() */
static HRESULT view_execute(Object *self, Object *params)           /* the callers pass no parameters */
{
    return libmsi_query_execute((LibmsiQuery *)self->libmsi, NULL, NULL) ? S_OK : E_FAIL;
}

static HRESULT view_fetch(Object *self, Object **out)               /* null after the last row */
{
    LibmsiRecord *row = libmsi_query_fetch((LibmsiQuery *)self->libmsi, NULL);
    *out = row ? object_new(record_vtable, row, NULL) : NULL;
    return S_OK;
}

static HRESULT view_close(Object *self)
{
    libmsi_query_close((LibmsiQuery *)self->libmsi, NULL);
    return S_OK;
}
static void *view_vtable[] = { query_interface, add_ref, release, view_execute, view_fetch, view_close };

/* Database: OpenView(Sql) */
static HRESULT database_open_view(Object *self, BSTR sql, Object **out)
{
    char *text = utf8(sql);
    LibmsiQuery *query = libmsi_query_new((LibmsiDatabase *)self->libmsi, text, NULL);
    g_free(text);
    if (!query) return E_FAIL;
    *out = object_new(view_vtable, query, self);
    return S_OK;
}
static void *database_vtable[] = { query_interface, add_ref, release, database_open_view };

/* Installer: OpenDatabase(DatabasePath, OpenMode); the callers open read-only, and so does this. */
static HRESULT installer_open_database(Object *self, BSTR path, VARIANT openMode, Object **out)
{
    char *file = utf8(path);
    LibmsiDatabase *db = libmsi_database_new(file, LIBMSI_DB_FLAGS_READONLY, NULL, NULL);
    HRESULT error = access(file, F_OK) ? HRESULT_FILE_NOT_FOUND : E_FAIL;   /* Mono: FileNotFoundException */
    g_free(file);
    if (!db) return error;
    *out = object_new(database_vtable, db, NULL);
    return S_OK;
}
static void *installer_vtable[] = { query_interface, add_ref, release, installer_open_database };

/* ole32's CoCreateInstance, for the one class asked for: WindowsInstaller.Installer. Mono ignores
   PreserveSig=false on a DllImport, so this returns the interface pointer itself, not an HRESULT. */
void *CoCreateInstance(const void *rclsid, void *pUnkOuter, uint32_t dwClsContext, const void *riid)
{
    return object_new(installer_vtable, NULL, NULL);
}
