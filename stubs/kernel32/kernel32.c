/*
 * Stand-in for kernel32's GetPrivateProfileString and WritePrivateProfileString, which Mono
 * lacks. GInit and AliV2CR.SIIniFile reach them through [DllImport("kernel32")]; built as
 * libkernel32.so beside the executable. Section and key names match whatever their case, a
 * missing file, section or key gives the default, at most size-1 bytes come back, a write
 * creates the file, the section or the key as needed, and backslashes in a path are taken as '/'.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static char *unix_path(const char *path)
{
    char *p = strdup(path), *c;
    for (c = p; *c; c++)
        if (*c == '\\')
            *c = '/';
    return p;
}

/* The file's whole text, or NULL when it can't be read. */
static char *read_all(const char *path)
{
    char *file = unix_path(path), *buf = NULL;
    FILE *f = fopen(file, "rb");
    long n;
    free(file);
    if (!f)
        return NULL;
    fseek(f, 0, SEEK_END);
    n = ftell(f);
    fseek(f, 0, SEEK_SET);
    buf = malloc(n + 1);
    n = (long)fread(buf, 1, n, f);
    buf[n] = 0;
    fclose(f);
    return buf;
}

/* Trims [*b, *e) of white space. */
static void trim(const char **b, const char **e)
{
    while (*b < *e && isspace((unsigned char)**b))
        (*b)++;
    while (*e > *b && isspace((unsigned char)(*e)[-1]))
        (*e)--;
}

static int same(const char *b, const char *e, const char *name)
{
    size_t n = strlen(name);
    return (size_t)(e - b) == n && strncasecmp(b, name, n) == 0;
}

/*
 * Walks the lines of text. Sets *sec_end to where the section's last non-blank line ends (NULL
 * when there is no such section) and returns the line that holds the key (NULL when none);
 * *val_b and *val_e then bound its value and *line_end is where that line ends.
 */
static const char *find(const char *text, const char *section, const char *key, const char **sec_end,
                        const char **val_b, const char **val_e, const char **line_end)
{
    const char *line = text;
    int in_section = 0;
    *sec_end = NULL;
    while (*line) {
        const char *end = line + strcspn(line, "\n");
        const char *b = line, *e = end, *eq;
        trim(&b, &e);
        if (b < e && *b == '[') {
            const char *nb = b + 1, *ne = memchr(b, ']', e - b);
            if (ne) {
                trim(&nb, &ne);
                in_section = same(nb, ne, section);
                if (in_section)
                    *sec_end = end;
            }
        } else if (in_section && b < e) {
            *sec_end = end;
            eq = memchr(b, '=', e - b);
            if (eq) {
                const char *kb = b, *ke = eq;
                trim(&kb, &ke);
                if (same(kb, ke, key)) {
                    *val_b = eq + 1;
                    *val_e = e;
                    trim(val_b, val_e);
                    *line_end = end;
                    return line;
                }
            }
        }
        line = *end ? end + 1 : end;
    }
    return NULL;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret, int size,
                            const char *path)
{
    char *text = read_all(path);
    const char *sec_end, *b = NULL, *e = NULL, *line_end;
    size_t n;
    if (size <= 0)
        return 0;
    if (!def)
        def = "";
    if (!text || !find(text, section, key, &sec_end, &b, &e, &line_end)) {
        b = def;
        e = def + strlen(def);
    }
    n = (size_t)(e - b);
    if (n > (size_t)size - 1) {
        n = size - 1;
        while (n > 0 && ((unsigned char)b[n] & 0xC0) == 0x80) /* not inside a UTF-8 character */
            n--;
    }
    memcpy(ret, b, n);
    ret[n] = 0;
    free(text);
    return (int)n;
}

long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    char *text = read_all(path), *file = unix_path(path);
    const char *sec_end, *b, *e, *line_end, *line, *head_end, *tail;
    FILE *f = fopen(file, "wb");
    free(file);
    if (!f) {
        free(text);
        return 0;
    }
    if (!text)
        text = strdup("");
    line = find(text, section, key, &sec_end, &b, &e, &line_end);
    if (line) {                      /* replace the key's line */
        head_end = line;
        tail = *line_end ? line_end + 1 : line_end;
    } else if (sec_end) {            /* add the key at the end of its section */
        head_end = tail = *sec_end ? sec_end + 1 : sec_end;
    } else {                         /* add the section at the end of the file */
        head_end = tail = text + strlen(text);
    }
    fwrite(text, 1, head_end - text, f);
    if (head_end > text && head_end[-1] != '\n')
        fputs("\r\n", f);
    if (!line && !sec_end)
        fprintf(f, "[%s]\r\n", section);
    fprintf(f, "%s=%s\r\n", key, value ? value : "");
    fputs(tail, f);
    fclose(f);
    free(text);
    return 1;
}
