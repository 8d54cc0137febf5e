/*
 * Stand-in for the vendor library MeterUsb.dll, which talks to the blood-glucose meter over
 * USB. It is not the vendor's code: the meter's memory is a text file named by the environment
 * variable METERUSB_MEMORY (unset or unreadable: no meter, SearchMeter gives 0). Built with cc
 * into a shared object named MeterUsb.dll beside Report1.exe.
 *
 * The file, one item a line; lines starting with '#' and blank lines are ignored:
 *   search 0x11        SearchMeter's result (0x11: version 1 meter, 0x02: V2 meter)
 *   model 145          QueryMeterModel
 *   name EVG91A-01     the model string (rest of the line)
 *   year 2000          the base year of the readings
 *   size 5             bytes per reading, 5 or 6 (6 carries the user string index)
 *   erase 1            1: QueryMeterClearMemory empties the readings; 0: it gives -1
 *   ustr 0 text        user string 0 to 3 (rest of the line)
 *   2026-12-04 21:40 142 2 0
 *                      a reading: date, time, value in mg/dL, meal type 0-3 and user string
 *                      index 0-3 (both may be left out: 0); readings come newest first
 * Erasing rewrites the file with every line but the readings.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAXREC 1000

struct rec { int y, mo, d, h, mi, v, meal, u; };

static int search, model, year, size, erase, nrec;
static char name[64], ustr[4][64], head[4096];
static struct rec recs[MAXREC];
static const char version[] = "1.0 stand-in";

static void copyline(char *dst, const char *src)
{
    snprintf(dst, 64, "%s", src);
    dst[strcspn(dst, "\r\n")] = 0;
}

/* Reads the memory file afresh; 0 when there is none. */
static int load(void)
{
    const char *path = getenv("METERUSB_MEMORY");
    FILE *f = path ? fopen(path, "r") : NULL;
    char line[256], key[16];
    int n, m, i;
    struct rec r;

    search = model = year = size = erase = nrec = 0;
    name[0] = head[0] = 0;
    memset(ustr, 0, sizeof ustr);
    if (f == NULL)
        return 0;
    while (fgets(line, sizeof line, f))
    {
        if (isdigit((unsigned char)line[0]))
        {
            r.meal = r.u = 0;
            if (nrec < MAXREC && sscanf(line, "%d-%d-%d %d:%d %d %d %d", &r.y, &r.mo, &r.d,
                    &r.h, &r.mi, &r.v, &r.meal, &r.u) >= 6)
                recs[nrec++] = r;
            continue;
        }
        if (strlen(head) + strlen(line) < sizeof head)
            strcat(head, line);
        if (sscanf(line, "%15s %n", key, &n) != 1)
            continue;
        if (!strcmp(key, "search"))
            search = strtol(line + n, NULL, 0);
        else if (!strcmp(key, "model"))
            model = strtol(line + n, NULL, 0);
        else if (!strcmp(key, "name"))
            copyline(name, line + n);
        else if (!strcmp(key, "year"))
            year = atoi(line + n);
        else if (!strcmp(key, "size"))
            size = atoi(line + n);
        else if (!strcmp(key, "erase"))
            erase = atoi(line + n);
        else if (!strcmp(key, "ustr") && sscanf(line + n, "%d %n", &i, &m) == 1)
            copyline(ustr[i & 3], line + n + m);
    }
    fclose(f);
    return 1;
}

int SearchMeter(int nSearchType, int nBtCom)
{
    return load() ? search : 0;
}

unsigned QueryMeterModel(void)
{
    return model;
}

unsigned QueryMeterModelStr(unsigned char *buf)
{
    strcpy((char *)buf, name);
    return strlen(name);
}

int QueryMeterActualRecord(void)
{
    return nrec;
}

int QueryStartDown(void)
{
    return search ? 0 : -1;
}

int QueryStopDown(void)
{
    return 0;
}

int QueryPowerOff(void)
{
    return 0;
}

/* Packs reading nIndex as Form1.backWorkRecordBuf_DoWork unpacks it. */
int QueryRecordBuf(unsigned char *buf, unsigned nIndex)
{
    struct rec *r;

    if (nIndex >= (unsigned)nrec)
        return -3;
    r = &recs[nIndex];
    buf[0] = ((r->y - year) & 0x3F) | (r->meal << 6);
    buf[1] = (r->mo << 4) | (r->h & 0x0F);
    buf[2] = (r->d & 0x1F) | ((r->h & 0x10) << 3);
    buf[3] = r->v & 0xFF;
    buf[4] = (r->mi << 2) | ((r->v >> 8) & 3);
    if (size > 5)
        buf[5] = r->u & 3;
    return 0;
}

int QueryMeterClearMemory(void)
{
    FILE *f;

    if (!load())
        return -2;
    if (!erase)
        return -1;
    f = fopen(getenv("METERUSB_MEMORY"), "w");
    if (f == NULL)
        return -2;
    fputs(head, f);
    fclose(f);
    load();
    return 0;
}

int QueryBTSerial(unsigned char *coms)
{
    return 0;
}

int QueryMeterYearSINCE(void)
{
    return year;
}

int QueryMeterUCNT(void)
{
    int i, n = 0;

    for (i = 0; i < 4; i++)
        n += ustr[i][0] != 0;
    return n;
}

int QueryRecDataSize(void)
{
    return size;
}

int QueryMeterUSTR(unsigned char *buf, int nUID)
{
    strcpy((char *)buf, ustr[nUID & 3]);
    return strlen(ustr[nUID & 3]);
}

int QueryDllVERSION(unsigned char *buf)
{
    if (buf)
        memcpy(buf, version, sizeof version - 1);
    return sizeof version - 1;
}
