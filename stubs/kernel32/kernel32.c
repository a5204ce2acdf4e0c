/* Stand-in for the Windows profile API of kernel32 (GetPrivateProfileString and
   WritePrivateProfileString), so that IniFile runs where there is no Windows. Built with gcc
   into libkernel32.so, which .NET finds for DllImport("kernel32") beside the tests. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

/* Reads the whole file, null-ended; a missing file reads as empty. */
static char *read_file(const char *path)
{
    FILE *f = path ? fopen(path, "rb") : NULL;
    long n = 0;
    char *text;
    if (f)
    {
        fseek(f, 0, SEEK_END);
        n = ftell(f);
        fseek(f, 0, SEEK_SET);
    }
    text = malloc(n + 1);
    if (f)
    {
        n = (long)fread(text, 1, n, f);
        fclose(f);
    }
    text[n] = 0;
    return text;
}

/* Returns the next line at *p and its length without the line end, or NULL at the end. */
static const char *next_line(const char **p, int *n)
{
    const char *line = *p, *end;
    if (!*line)
        return NULL;
    end = strchr(line, '\n');
    *p = end ? end + 1 : line + strlen(line);
    *n = (int)((end ? end : *p) - line);
    if (*n > 0 && line[*n - 1] == '\r')
        (*n)--;
    return line;
}

static void trim(const char **s, int *n)
{
    while (*n > 0 && isspace((unsigned char)**s))
    {
        (*s)++;
        (*n)--;
    }
    while (*n > 0 && isspace((unsigned char)(*s)[*n - 1]))
        (*n)--;
}

/* Names are compared without case. */
static int same(const char *s, int n, const char *name)
{
    return (int)strlen(name) == n && strncasecmp(s, name, n) == 0;
}

/* Returns 1 for a [section] line, 2 for a key=value line, 0 for any other; name and value
   point into the line. */
static int parse(const char *line, int n, const char **name, int *name_len, const char **value, int *value_len)
{
    const char *mark;
    trim(&line, &n);
    if (n > 0 && line[0] == '[')
    {
        mark = memchr(line, ']', n);
        *name = line + 1;
        *name_len = mark ? (int)(mark - line - 1) : n - 1;
        trim(name, name_len);
        return 1;
    }
    mark = memchr(line, '=', n);
    if (!mark)
        return 0;
    *name = line;
    *name_len = (int)(mark - line);
    trim(name, name_len);
    *value = mark + 1;
    *value_len = (int)(line + n - mark - 1);
    trim(value, value_len);
    return 2;
}

/* A list of names, each null-ended, with one more null after the last. */
typedef struct
{
    char *buf;
    int size, len, full;
} list_t;

static void list_add(list_t *l, const char *name, int n)
{
    if (l->full)
        return;
    if (l->len + n + 2 > l->size)
    {
        /* What does not fit is cut, and the list ends in two nulls at size-2. */
        l->full = 1;
        n = l->size - 2 - l->len;
        if (n > 0)
            memcpy(l->buf + l->len, name, n);
        l->len = l->size - 2;
        l->buf[l->len] = l->buf[l->len + 1] = 0;
        return;
    }
    memcpy(l->buf + l->len, name, n);
    l->len += n;
    l->buf[l->len++] = 0;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *buf, int size, const char *path)
{
    char *text;
    const char *p, *line, *name, *value = def ? def : "";
    int n, name_len, value_len = (int)strlen(value), in_section = 0, count;
    list_t list = { buf, size, 0, 0 };

    if (size < 2)
        return 0;
    text = read_file(path);
    p = text;
    while ((line = next_line(&p, &n)))
    {
        const char *v;
        int v_len, kind = parse(line, n, &name, &name_len, &v, &v_len);
        if (kind == 1)
        {
            if (!section)
                list_add(&list, name, name_len);
            else
                in_section = same(name, name_len, section);
        }
        else if (kind == 2 && in_section)
        {
            if (!key)
                list_add(&list, name, name_len);
            else if (same(name, name_len, key))
            {
                value = v;
                value_len = v_len;
                break;
            }
        }
    }

    if (!section || !key)
    {
        if (!list.full)
            buf[list.len] = buf[list.len + 1] = 0;
        count = list.len;
    }
    else
    {
        count = value_len < size - 1 ? value_len : size - 1;
        memcpy(buf, value, count);
        buf[count] = 0;
    }
    free(text);
    return count;
}

/* Sets key=value under [section]; a null key removes the section, a null value the key. */
long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    char *text;
    const char *p, *line, *name, *v;
    int n, name_len, v_len, kind, in_section = 0, done = 0;
    FILE *out;

    if (!section || !path)
        return 0;
    text = read_file(path);
    out = fopen(path, "wb");
    if (!out)
    {
        free(text);
        return 0;
    }
    p = text;
    while ((line = next_line(&p, &n)))
    {
        kind = parse(line, n, &name, &name_len, &v, &v_len);
        if (kind == 1)
        {
            /* A new key goes at the end of its section, before the next one. */
            if (in_section && key && value && !done)
            {
                fprintf(out, "%s=%s\n", key, value);
                done = 1;
            }
            in_section = same(name, name_len, section);
            if (in_section)
            {
                if (!key)
                    continue;
                if (done)
                    in_section = 0;   /* only the first section of that name is changed */
            }
        }
        else if (in_section)
        {
            if (!key)
                continue;
            if (kind == 2 && same(name, name_len, key) && !done)
            {
                if (value)
                    fprintf(out, "%s=%s\n", key, value);
                done = 1;
                continue;
            }
        }
        fprintf(out, "%.*s\n", n, line);
    }
    if (key && value && !done)
    {
        if (!in_section)
            fprintf(out, "[%s]\n", section);
        fprintf(out, "%s=%s\n", key, value);
    }
    fclose(out);
    free(text);
    return 1;
}
