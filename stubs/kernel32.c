/*
 * Stand-in for the four Win32 profile functions of kernel32 that IniFileBase declares, for
 * machines without Windows: built as libkernel32.so, which .NET loads for [DllImport("kernel32")].
 * Strings arrive as UTF-8; section and key names match without regard to case, spaces around
 * names and values are trimmed, and lines starting with ';' are comments.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

enum { OTHER, HEADER, ENTRY };

typedef struct
{
    const char *start;      /* the raw line, without its '\n' */
    size_t      len;
    int         kind;
    const char *name;       /* section name or key, trimmed */
    size_t      name_len;
    const char *value;      /* an entry's value, trimmed */
    size_t      value_len;
    int         in_section; /* the line belongs to the section asked for (its header too) */
} line_t;

typedef struct
{
    char   *text;
    line_t *lines;
    int     count;
} ini_t;

static void trim(const char **s, size_t *n)
{
    while (*n > 0 && isspace((unsigned char)**s))
    {
        (*s)++;
        (*n)--;
    }
    while (*n > 0 && isspace((unsigned char)(*s)[*n - 1]))
        (*n)--;
}

static int same(const char *a, size_t n, const char *b)
{
    size_t m = strlen(b);

    trim(&b, &m);
    return n == m && strncasecmp(a, b, n) == 0;
}

/* Reads the file into lines and marks those of the section; a missing file has none. */
static void load(const char *path, const char *section, ini_t *ini)
{
    FILE   *file = fopen(path, "rb");
    size_t  size = 0;
    int     in = 0;

    memset(ini, 0, sizeof(*ini));
    if (file != NULL)
    {
        fseek(file, 0, SEEK_END);
        size = (size_t)ftell(file);
        fseek(file, 0, SEEK_SET);
    }
    ini->text = malloc(size + 1);
    ini->lines = malloc((size + 1) * sizeof(line_t));
    if (file != NULL)
    {
        size = fread(ini->text, 1, size, file);
        fclose(file);
    }
    ini->text[size] = '\0';

    for (char *p = ini->text; p < ini->text + size;)
    {
        char   *end = memchr(p, '\n', (size_t)(ini->text + size - p));
        line_t *line = &ini->lines[ini->count++];
        const char *s = p;
        size_t  n;

        if (end == NULL)
            end = ini->text + size;
        memset(line, 0, sizeof(*line));
        line->start = p;
        line->len = (size_t)(end - p);
        n = line->len;
        trim(&s, &n);
        if (n > 0 && s[0] == '[' && memchr(s, ']', n) != NULL)
        {
            line->kind = HEADER;
            line->name = s + 1;
            line->name_len = (size_t)((const char *)memchr(s, ']', n) - line->name);
            trim(&line->name, &line->name_len);
            in = section != NULL && same(line->name, line->name_len, section);
        }
        else if (n > 0 && s[0] != ';' && memchr(s, '=', n) != NULL)
        {
            line->kind = ENTRY;
            line->name = s;
            line->name_len = (size_t)((const char *)memchr(s, '=', n) - s);
            line->value = s + line->name_len + 1;
            line->value_len = n - line->name_len - 1;
            trim(&line->name, &line->name_len);
            trim(&line->value, &line->value_len);
        }
        line->in_section = in;
        p = end + 1;
    }
}

static void unload(ini_t *ini)
{
    free(ini->lines);
    free(ini->text);
}

/* Adds s and its NUL to a list that ends in two NULs; what does not fit is cut. */
static void list_add(char *buf, int size, int *pos, const char *s, size_t n)
{
    int room = size - *pos - 2;

    if (room < 0)
        return;
    if ((size_t)room < n)
        n = (size_t)room;
    memcpy(buf + *pos, s, n);
    *pos += (int)n;
    buf[(*pos)++] = '\0';
}

static int list_end(char *buf, int size, int pos)
{
    if (pos < size)
        buf[pos] = '\0';
    return pos;
}

int GetPrivateProfileSectionNames(char *buf, int size, const char *path)
{
    ini_t   ini;
    int     pos = 0;

    load(path, NULL, &ini);
    for (int i = 0; i < ini.count; i++)
        if (ini.lines[i].kind == HEADER)
            list_add(buf, size, &pos, ini.lines[i].name, ini.lines[i].name_len);
    unload(&ini);
    return list_end(buf, size, pos);
}

int GetPrivateProfileSection(const char *section, char *buf, int size, const char *path)
{
    ini_t   ini;
    int     pos = 0;

    load(path, section, &ini);
    for (int i = 0; i < ini.count; i++)
    {
        line_t *line = &ini.lines[i];

        if (line->in_section && line->kind == ENTRY)
        {
            char   *entry = malloc(line->name_len + line->value_len + 2);
            int     n = sprintf(entry, "%.*s=%.*s", (int)line->name_len, line->name, (int)line->value_len, line->value);

            list_add(buf, size, &pos, entry, (size_t)n);
            free(entry);
        }
    }
    unload(&ini);
    return list_end(buf, size, pos);
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *buf, int size, const char *path)
{
    ini_t       ini;
    const char *value = def != NULL ? def : "";
    size_t      n = strlen(value);

    load(path, section, &ini);
    for (int i = 0; i < ini.count; i++)
    {
        line_t *line = &ini.lines[i];

        if (line->in_section && line->kind == ENTRY && same(line->name, line->name_len, key))
        {
            value = line->value;
            n = line->value_len;
            break;
        }
    }
    if (n > (size_t)size - 1)
        n = (size_t)size - 1;
    memcpy(buf, value, n);
    buf[n] = '\0';
    unload(&ini);
    return (int)n;
}

/*
 * With a value, replaces the key's line or adds one at the end of the section, adding the section
 * at the end of the file when missing; a null value removes the key, a null key the section.
 */
long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *path)
{
    ini_t   ini;
    FILE   *file;
    int     replace = -1;
    int     last = -1;

    load(path, section, &ini);
    for (int i = 0; i < ini.count; i++)
    {
        line_t *line = &ini.lines[i];
        size_t  n = line->len;
        const char *s = line->start;

        trim(&s, &n);
        if (line->in_section && n > 0)
            last = i;
        if (key != NULL && replace < 0 && line->in_section && line->kind == ENTRY && same(line->name, line->name_len, key))
            replace = i;
    }

    file = fopen(path, "wb");
    if (file == NULL)
    {
        unload(&ini);
        return 0;
    }
    for (int i = 0; i < ini.count; i++)
    {
        line_t *line = &ini.lines[i];

        if (line->in_section && (key == NULL || (val == NULL && line->kind == ENTRY && same(line->name, line->name_len, key))))
            continue;
        if (i == replace)
            fprintf(file, "%s=%s\n", key, val);
        else
            fprintf(file, "%.*s\n", (int)line->len, line->start);
        if (i == last && replace < 0 && key != NULL && val != NULL)
            fprintf(file, "%s=%s\n", key, val);
    }
    if (last < 0 && key != NULL && val != NULL)
        fprintf(file, "[%s]\n%s=%s\n", section, key, val);
    fclose(file);
    unload(&ini);
    return 1;
}
