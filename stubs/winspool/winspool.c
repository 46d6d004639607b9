/* Stand-in for the Windows print spooler (winspool.drv), for the tests only.
 * Each printer is a file "<name>.cfg" in the folder set by winspool_folder(), holding the
 * printer's stored configuration block: GetPrinterA reports its size and copies it, SetPrinter
 * writes it back, OpenPrinterW fails for a printer with no file. As in Windows, SetPrinter needs
 * a handle opened with PRINTER_ACCESS_ADMINISTER in the defaults. The bytes of raw print jobs
 * (WritePrinter) are appended to "<name>.raw" beside it. winspool_open_handles() counts the
 * handles not closed yet. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { char cfg[4096]; char raw[4096]; int administer; } printer;
typedef struct { void *datatype; void *devmode; uint32_t access; } printer_defaults;

static char folder[4096] = ".";
static int open_handles;

void winspool_folder(const char *path) { snprintf(folder, sizeof folder, "%s", path); }
int winspool_open_handles(void) { return open_handles; }

static long file_size(const char *path)
{
    FILE *f = fopen(path, "rb");
    long size;
    if (!f) return -1;
    fseek(f, 0, SEEK_END);
    size = ftell(f);
    fclose(f);
    return size;
}

int OpenPrinterW(const uint16_t *name, printer **handle, const printer_defaults *defaults)
{
    char narrow[1024];
    size_t i = 0;
    printer *p;
    for (; name[i] && i < sizeof narrow - 1; i++) narrow[i] = (char)name[i];
    narrow[i] = 0;
    p = calloc(1, sizeof *p);
    snprintf(p->cfg, sizeof p->cfg, "%s/%s.cfg", folder, narrow);
    snprintf(p->raw, sizeof p->raw, "%s/%s.raw", folder, narrow);
    if (file_size(p->cfg) < 0) { free(p); *handle = NULL; return 0; }
    p->administer = defaults && (defaults->access & 0x4);
    open_handles++;
    *handle = p;
    return 1;
}

int ClosePrinter(printer *p) { free(p); open_handles--; return 1; }

int GetPrinterA(printer *p, int level, void *buffer, int size, int *needed)
{
    long have = file_size(p->cfg);
    FILE *f;
    (void)level;
    *needed = (int)have;
    if (!buffer || size < have) return 0;
    f = fopen(p->cfg, "rb");
    if (!f) return 0;
    fread(buffer, 1, (size_t)have, f);
    fclose(f);
    return 1;
}

int SetPrinter(printer *p, int level, const void *buffer, int command)
{
    long have = file_size(p->cfg);
    FILE *f;
    (void)level; (void)command;
    if (!p->administer) return 0;
    f = fopen(p->cfg, "wb");
    if (!f) return 0;
    fwrite(buffer, 1, (size_t)have, f);
    fclose(f);
    return 1;
}

int StartDocPrinterW(printer *p, int level, void *docinfo) { (void)p; (void)level; (void)docinfo; return 1; }
int StartPagePrinter(printer *p) { (void)p; return 1; }
int EndPagePrinter(printer *p) { (void)p; return 1; }
int EndDocPrinter(printer *p) { (void)p; return 1; }

int WritePrinter(printer *p, const void *bytes, int count, int *written)
{
    FILE *f = fopen(p->raw, "ab");
    if (!f) return 0;
    *written = (int)fwrite(bytes, 1, (size_t)count, f);
    fclose(f);
    return 1;
}
