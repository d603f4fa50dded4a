/* Stand-in for the two INI calls of Windows' kernel32 that DT_LispExtension imports
 * (DllImport("kernel32"), ANSI): GetPrivateProfileString and WritePrivateProfileString.
 * Built by stubs/Wmi/Wmi.csproj into bin/libkernel32.so, where Mono finds it. Not the real
 * library; see README. Windows rules: [section] headers, key=value lines, names matched without
 * case and trimmed, lines starting with ';' are comments, a value in matching quotes loses them. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct { char *buf, **line; int n; const char *eol; } Ini;

static char *trim(char *s)
{
    char *e;
    while (isspace((unsigned char)*s)) s++;
    e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
    return s;
}

/* Reads the file as lines (without line ends); a missing file gives no lines. */
static void ini_read(const char *file, Ini *ini)
{
    FILE *f = fopen(file, "rb");
    char *p, *nl;
    long size = 0;
    if (f) { fseek(f, 0, SEEK_END); size = ftell(f); fseek(f, 0, SEEK_SET); }
    ini->buf = malloc(size + 1);
    ini->line = malloc(sizeof(char *) * (size + 1));
    ini->n = 0; ini->eol = "\n";
    if (f) { size = (long)fread(ini->buf, 1, size, f); fclose(f); }
    ini->buf[size] = 0;
    if (strstr(ini->buf, "\r\n")) ini->eol = "\r\n";
    for (p = ini->buf; p < ini->buf + size; p = nl + 1) {
        ini->line[ini->n++] = p;
        if (!(nl = strchr(p, '\n'))) break;
        *nl = 0;
        if (nl > p && nl[-1] == '\r') nl[-1] = 0;
    }
}

static void ini_free(Ini *ini) { free(ini->buf); free(ini->line); }

/* The section name when the line is a header, else NULL (the line is changed). */
static char *header(char *line)
{
    char *s = trim(line), *e;
    if (*s != '[' || !(e = strchr(s, ']'))) return NULL;
    *e = 0;
    return trim(s + 1);
}

/* The key of a key=value line; *value gets the value. NULL for comments and other lines. */
static char *keyof(char *line, char **value)
{
    char *s = trim(line), *eq = strchr(s, '=');
    if (*s == ';' || !eq) return NULL;
    *eq = 0;
    if (value) *value = trim(eq + 1);
    return trim(s);
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *ret, int size, const char *file)
{
    Ini ini;
    const char *found = NULL;
    char *copy = NULL, *val, *k, *h;
    int i, in = 0, len;
    ini_read(file, &ini);
    for (i = 0; i < ini.n && !found; i++) {
        free(copy);
        copy = strdup(ini.line[i]);
        if ((h = header(copy))) in = strcasecmp(h, section) == 0;
        else if (in && (k = keyof(copy, &val)) && strcasecmp(k, key) == 0) found = val;
    }
    if (!found) found = def;
    len = (int)strlen(found);
    if (len >= 2 && (found[0] == '"' || found[0] == '\'') && found[len - 1] == found[0]) { found++; len -= 2; }
    if (len > size - 1) len = size - 1;
    memcpy(ret, found, len);
    ret[len] = 0;
    free(copy);
    ini_free(&ini);
    return len;
}

/* Sets key=value in the section, adding the key after the section's last line or the section at
 * the end of the file (created if missing). */
long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file)
{
    Ini ini;
    FILE *f;
    char *copy, *h, *k;
    int i, in = 0, sec = -1, last = -1, at = -1;
    ini_read(file, &ini);
    for (i = 0; i < ini.n; i++) {
        copy = strdup(ini.line[i]);
        if ((h = header(copy))) { in = strcasecmp(h, section) == 0; if (in && sec < 0) sec = last = i; }
        else if (in && *trim(copy)) {
            last = i;
            if (at < 0 && (k = keyof(copy, NULL)) && strcasecmp(k, key) == 0) at = i;
        }
        free(copy);
    }
    if (!(f = fopen(file, "wb"))) { ini_free(&ini); return 0; }
    for (i = 0; i < ini.n; i++) {
        if (i == at) { fprintf(f, "%s=%s%s", key, value, ini.eol); continue; }
        fprintf(f, "%s%s", ini.line[i], ini.eol);
        if (i == last && at < 0) fprintf(f, "%s=%s%s", key, value, ini.eol);
    }
    if (sec < 0) fprintf(f, "[%s]%s%s=%s%s", section, ini.eol, key, value, ini.eol);
    fclose(f);
    ini_free(&ini);
    return 1;
}
