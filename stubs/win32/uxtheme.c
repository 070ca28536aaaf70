/*
 * Stand-in for Windows' uxtheme.dll (visual styles), built as libuxtheme.so for Mono.
 * No visual-style theme exists on this host: OpenThemeData finds no theme data, so
 * ThemeManager keeps its fallback colour.
 */
#include <stdint.h>
#include <stddef.h>

#define E_HANDLE ((int32_t)0x80070006)

void *OpenThemeData(void *hwnd, const uint16_t *classList)
{
    (void)hwnd;
    (void)classList;
    return NULL;
}

int32_t CloseThemeData(void *hTheme)
{
    return hTheme == NULL ? E_HANDLE : 0;
}

int32_t GetThemeColor(void *hTheme, int32_t partId, int32_t stateId, int32_t propId, uint32_t *color)
{
    (void)hTheme;
    (void)partId;
    (void)stateId;
    (void)propId;
    (void)color;
    return E_HANDLE;
}
