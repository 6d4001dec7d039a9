/*
 * Stand-in for the Windows DLLs that the programs call through P/Invoke: msi.dll (the database
 * calls hand on to Debian's libmsi, so real packages are read; Windows Installer itself records
 * what it installs in a state file), dwmapi.dll (desktop composition is off), user32.dll
 * (window calls do nothing; GetKeyState reads the X display) and wintrust.dll (no file has a
 * trusted signature). Mono maps the DLL names to this library with <dllmap> in each exe's .config.
 * Strings: CharSet.Auto arrives as UTF-8, CharSet.Unicode as UTF-16.
 */
#include <libmsi.h>
#include <X11/Xlib.h>
#include <X11/keysym.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#define ERROR_SUCCESS 0
#define ERROR_OPEN_FAILED 110
#define ERROR_MORE_DATA 234
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_BAD_QUERY_SYNTAX 1615
#define ERROR_FUNCTION_FAILED 1627
#define ERROR_INSTALL_PACKAGE_OPEN_FAILED 1619
#define TRUST_E_NOSIGNATURE 0x800B0100u

/* ---- msi.dll: database calls (UTF-8) ---- */

uint32_t MsiOpenDatabase(const char *path, void *persist, void **database)
{
    *database = libmsi_database_new(path, LIBMSI_DB_FLAGS_READONLY, NULL, NULL);
    return *database ? ERROR_SUCCESS : ERROR_OPEN_FAILED;
}

uint32_t MsiDatabaseOpenView(void *database, const char *query, void **view)
{
    *view = libmsi_query_new(database, query, NULL);
    return *view ? ERROR_SUCCESS : ERROR_BAD_QUERY_SYNTAX;
}

uint32_t MsiViewExecute(void *view, void *record)
{
    return libmsi_query_execute(view, record, NULL) ? ERROR_SUCCESS : ERROR_FUNCTION_FAILED;
}

uint32_t MsiViewFetch(void *view, void **record)
{
    *record = libmsi_query_fetch(view, NULL);
    return *record ? ERROR_SUCCESS : ERROR_NO_MORE_ITEMS;
}

void *MsiCreateRecord(uint32_t count)
{
    return libmsi_record_new(count);
}

uint32_t MsiRecordSetString(void *record, uint32_t field, const char *value)
{
    return libmsi_record_set_string(record, field, value) ? ERROR_SUCCESS : ERROR_FUNCTION_FAILED;
}

/* *size holds the buffer's capacity on entry and the length without the terminator on return. */
uint32_t MsiRecordGetString(void *record, uint32_t field, char *buffer, uint32_t *size)
{
    gchar *value = libmsi_record_get_string(record, field);
    uint32_t length = value ? strlen(value) : 0;
    uint32_t result = ERROR_MORE_DATA;
    if (buffer && *size > length) {
        memcpy(buffer, value ? value : "", length + 1);
        result = ERROR_SUCCESS;
    }
    *size = length;
    g_free(value);
    return result;
}

uint32_t MsiCloseHandle(void *handle)
{
    if (handle)
        g_object_unref(handle);
    return ERROR_SUCCESS;
}

/* ---- Windows Installer: installed products in the state file ---- */

static const char *state_file(void)
{
    const char *file = getenv("MSI_STANDIN_STATE");
    return file && *file ? file : "/var/tmp/msi-standin-state";
}

static char *property(LibmsiDatabase *database, const char *name)
{
    char *value = NULL;
    LibmsiQuery *query = libmsi_query_new(database, "SELECT `Value` FROM `Property` WHERE `Property` = ?", NULL);
    LibmsiRecord *params = libmsi_record_new(1);
    libmsi_record_set_string(params, 1, name);
    if (query && libmsi_query_execute(query, params, NULL)) {
        LibmsiRecord *row = libmsi_query_fetch(query, NULL);
        if (row) {
            value = libmsi_record_get_string(row, 1);
            g_object_unref(row);
        }
    }
    g_object_unref(params);
    if (query)
        g_object_unref(query);
    return value;
}

/* Each line of the state file: "<ProductCode> <UpgradeCode>". */
uint32_t MsiInstallProduct(const gunichar2 *package, const gunichar2 *commandLine)
{
    char *path = g_utf16_to_utf8(package, -1, NULL, NULL, NULL);
    LibmsiDatabase *database = path ? libmsi_database_new(path, LIBMSI_DB_FLAGS_READONLY, NULL, NULL) : NULL;
    g_free(path);
    if (!database)
        return ERROR_INSTALL_PACKAGE_OPEN_FAILED;
    char *productCode = property(database, "ProductCode");
    char *upgradeCode = property(database, "UpgradeCode");
    g_object_unref(database);
    if (!productCode) {
        g_free(upgradeCode);
        return ERROR_INSTALL_PACKAGE_OPEN_FAILED;
    }
    char line[256], installed = 0;
    FILE *f = fopen(state_file(), "r");
    while (f && fgets(line, sizeof line, f))
        installed |= g_ascii_strncasecmp(line, productCode, strlen(productCode)) == 0;
    if (f)
        fclose(f);
    f = installed ? NULL : fopen(state_file(), "a");
    if (f) {
        fprintf(f, "%s %s\n", productCode, upgradeCode ? upgradeCode : "");
        fclose(f);
    }
    g_free(productCode);
    g_free(upgradeCode);
    return installed || f ? ERROR_SUCCESS : ERROR_FUNCTION_FAILED;
}

uint32_t MsiEnumRelatedProducts(const char *upgradeCode, uint32_t reserved, uint32_t index, char *productCode)
{
    char line[256], product[128], upgrade[128];
    uint32_t result = ERROR_NO_MORE_ITEMS;
    FILE *f = fopen(state_file(), "r");
    while (f && fgets(line, sizeof line, f)) {
        if (sscanf(line, "%127s %127s", product, upgrade) == 2 && g_ascii_strcasecmp(upgrade, upgradeCode) == 0 && index-- == 0) {
            strcpy(productCode, product);
            result = ERROR_SUCCESS;
            break;
        }
    }
    if (f)
        fclose(f);
    return result;
}

/* ---- dwmapi.dll ---- */

int32_t DwmIsCompositionEnabled(int32_t *enabled)
{
    *enabled = 0;
    return 0;
}

/* ---- user32.dll ---- */

int32_t ReleaseCapture(void)
{
    return 1;
}

intptr_t SendMessage(void *window, int32_t message, intptr_t wParam, intptr_t lParam)
{
    return 0;
}

/* The high bit tells that the key is down, as on Windows. Shift, Control and Alt are known. */
int16_t GetKeyState(int32_t virtualKey)
{
    KeySym left, right;
    switch (virtualKey) {
    case 0x10: left = XK_Shift_L; right = XK_Shift_R; break;
    case 0x11: left = XK_Control_L; right = XK_Control_R; break;
    case 0x12: left = XK_Alt_L; right = XK_Alt_R; break;
    default: return 0;
    }
    Display *display = XOpenDisplay(NULL);
    if (!display)
        return 0;
    char keys[32];
    XQueryKeymap(display, keys);
    KeyCode l = XKeysymToKeycode(display, left), r = XKeysymToKeycode(display, right);
    int down = (keys[l / 8] >> (l % 8) & 1) | (keys[r / 8] >> (r % 8) & 1);
    XCloseDisplay(display);
    return down ? (int16_t)0x8000 : 0;
}

/* ---- wintrust.dll ---- */

uint32_t WinVerifyTrust(void *window, void *action, void *data)
{
    return TRUST_E_NOSIGNATURE;
}
