/*
 * Stand-in for Windows Installer's msi.dll, built as libmsi.so for Mono: MsiEnumRelatedProducts
 * and MsiGetProductInfo. The installed products come from the text file named by MSI_PRODUCTS,
 * one product a line, tab-separated: upgrade code, product code, InstalledProductName,
 * VersionString, Language, ProductIcon. Lines starting with # are comments.
 * Strings: MsiEnumRelatedProducts is declared CharSet.Auto, which Mono marshals as 8-bit
 * strings; MsiGetProductInfo is declared CharSet.Unicode, marshalled as UTF-16.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define ERROR_SUCCESS 0
#define ERROR_MORE_DATA 234
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_UNKNOWN_PRODUCT 1605
#define ERROR_UNKNOWN_PROPERTY 1608

#define FIELDS 6
#define GUID_LENGTH 38

static const char *const properties[] = { "InstalledProductName", "VersionString", "Language", "ProductIcon" };

static FILE *open_products(void)
{
    const char *path = getenv("MSI_PRODUCTS");
    return path == NULL ? NULL : fopen(path, "r");
}

/* Reads the next product line into fields (missing trailing fields are empty); 0 at the end. */
static int next_product(FILE *file, char *line, int size, char *fields[FIELDS])
{
    while (fgets(line, size, file) != NULL) {
        char *rest = line;
        int n;

        line[strcspn(line, "\r\n")] = '\0';
        if (line[0] == '#' || line[0] == '\0')
            continue;
        for (n = 0; n < FIELDS; n++)
            fields[n] = rest != NULL ? strsep(&rest, "\t") : "";
        return 1;
    }
    return 0;
}

/* UTF-16 to ASCII, for product codes and property names. */
static void narrow(const uint16_t *wide, char *out, size_t size)
{
    size_t i;
    for (i = 0; i + 1 < size && wide[i] != 0; i++)
        out[i] = wide[i] < 128 ? (char)wide[i] : '?';
    out[i] = '\0';
}

/* UTF-8 to UTF-16 (the Basic Multilingual Plane); writes at most size units when out is set and
 * returns the length in units. */
static int32_t widen(const char *text, uint16_t *out, int32_t size)
{
    const unsigned char *s = (const unsigned char *)text;
    int32_t n = 0;

    while (*s != 0) {
        uint16_t c;
        if (s[0] < 0x80) {
            c = s[0];
            s += 1;
        } else if ((s[0] & 0xE0) == 0xC0 && s[1] != 0) {
            c = (uint16_t)(((s[0] & 0x1F) << 6) | (s[1] & 0x3F));
            s += 2;
        } else if ((s[0] & 0xF0) == 0xE0 && s[1] != 0 && s[2] != 0) {
            c = (uint16_t)(((s[0] & 0x0F) << 12) | ((s[1] & 0x3F) << 6) | (s[2] & 0x3F));
            s += 3;
        } else {
            c = 0xFFFD;
            s += 1;
        }
        if (out != NULL && n < size)
            out[n] = c;
        n++;
    }
    return n;
}

uint32_t MsiEnumRelatedProducts(const char *upgradeCode, uint32_t reserved, uint32_t index, char *productCode)
{
    char line[2048], *fields[FIELDS];
    uint32_t found = 0;
    uint32_t result = ERROR_NO_MORE_ITEMS;
    FILE *file = open_products();
    (void)reserved;

    if (file == NULL)
        return ERROR_NO_MORE_ITEMS;
    while (result != ERROR_SUCCESS && next_product(file, line, sizeof line, fields))
        if (strcasecmp(fields[0], upgradeCode) == 0 && found++ == index) {
            strncpy(productCode, fields[1], GUID_LENGTH);
            productCode[GUID_LENGTH] = '\0';
            result = ERROR_SUCCESS;
        }
    fclose(file);
    return result;
}

int32_t MsiGetProductInfo(const uint16_t *product, const uint16_t *property, uint16_t *value, int32_t *length)
{
    char line[2048], *fields[FIELDS], productCode[64], propertyName[64];
    int32_t result = ERROR_UNKNOWN_PRODUCT;
    FILE *file = open_products();

    if (file == NULL)
        return ERROR_UNKNOWN_PRODUCT;
    narrow(product, productCode, sizeof productCode);
    narrow(property, propertyName, sizeof propertyName);
    while (result == ERROR_UNKNOWN_PRODUCT && next_product(file, line, sizeof line, fields)) {
        size_t i;
        if (strcasecmp(fields[1], productCode) != 0)
            continue;
        result = ERROR_UNKNOWN_PROPERTY;
        for (i = 0; i < sizeof properties / sizeof properties[0]; i++)
            if (strcmp(properties[i], propertyName) == 0) {
                /* The length is in characters, without the terminating zero, both ways. */
                int32_t needed = widen(fields[2 + i], NULL, 0);
                if (value != NULL && needed < *length) {
                    widen(fields[2 + i], value, *length);
                    value[needed] = 0;
                    result = ERROR_SUCCESS;
                } else {
                    result = value == NULL ? ERROR_SUCCESS : ERROR_MORE_DATA;
                }
                *length = needed;
            }
    }
    fclose(file);
    return result;
}
