/*
 * Stand-in for kernel32.dll's GetPrivateProfileString (Windows), built into libkernel32.so
 * beside Report1.exe, where Mono finds DllImport("kernel32"). Only that one function.
 */
#include <ctype.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

static char *trim(char *s)
{
    char *e;

    while (isspace((unsigned char)*s))
        s++;
    e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1]))
        *--e = 0;
    return s;
}

/* Copies key of [section] in the ini file at path, else def; gives the length copied. */
int GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret,
    int size, const char *path)
{
    char file[1024], line[1024], *p, *v;
    const char *val = def ? def : "";
    int in = 0, n;
    FILE *f;

    snprintf(file, sizeof file, "%s", path);
    for (p = file; *p; p++)
        if (*p == '\\')
            *p = '/';
    f = fopen(file, "r");
    while (f && fgets(line, sizeof line, f))
    {
        p = trim(line);
        if (*p == '[')
        {
            if ((v = strchr(p, ']')) != NULL)
                *v = 0;
            in = strcasecmp(trim(p + 1), section) == 0;
        }
        else if (in && (v = strchr(p, '=')) != NULL)
        {
            *v = 0;
            if (strcasecmp(trim(p), key) == 0)
            {
                val = trim(v + 1);
                break;
            }
        }
    }
    if (f)
        fclose(f);
    n = strlen(val);
    if (n > size - 1)
        n = size - 1;
    memcpy(ret, val, n);
    ret[n] = 0;
    return n;
}
