/*
 * Stand-in for the two INI-file functions of Windows' kernel32 that Profile (src/FenvoVel)
 * calls, built as libkernel32.so so that Mono finds it for [DllImport("kernel32")] on Linux.
 * ANSI strings, as Profile declares them; lines are "key=value" under "[section]".
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* Reads the whole file into a NUL-ended buffer, or returns NULL when it cannot be read. */
static char *read_file(const char *path, long *len)
{
    FILE *f = fopen(path, "rb");
    char *buf;

    if (f == NULL)
    {
        return NULL;
    }
    fseek(f, 0, SEEK_END);
    *len = ftell(f);
    fseek(f, 0, SEEK_SET);
    buf = malloc(*len + 1);
    *len = (long)fread(buf, 1, *len, f);
    buf[*len] = '\0';
    fclose(f);
    return buf;
}

/* Compares the text from s to e, spaces around it left out, with name, ignoring case. */
static int same_name(const char *s, const char *e, const char *name)
{
    while (s < e && (*s == ' ' || *s == '\t'))
    {
        s++;
    }
    while (e > s && (e[-1] == ' ' || e[-1] == '\t' || e[-1] == '\r'))
    {
        e--;
    }
    return (size_t)(e - s) == strlen(name) && strncasecmp(s, name, e - s) == 0;
}

/*
 * Finds key in [section] of buf. Sets *line and *line_end to the key's line (NULL when the key
 * is missing) and *section_end to where the section's last key line ends (NULL when the section
 * is missing).
 */
static void find_key(char *buf, const char *section, const char *key,
                     char **line, char **line_end, char **section_end)
{
    int in_section = 0;
    char *p = buf;

    *line = NULL;
    *section_end = NULL;
    while (*p != '\0')
    {
        char *end = strchr(p, '\n');
        char *next = end ? end + 1 : p + strlen(p);
        char *s = p;

        end = end ? end : next;
        while (s < end && (*s == ' ' || *s == '\t'))
        {
            s++;
        }
        if (*s == '[')
        {
            char *close = memchr(s, ']', end - s);
            in_section = close != NULL && same_name(s + 1, close, section);
            if (in_section)
            {
                *section_end = next;
            }
        }
        else if (in_section && s < end && *s != ';')
        {
            char *eq = memchr(s, '=', end - s);
            *section_end = next;
            if (eq != NULL && same_name(s, eq, key))
            {
                *line = p;
                *line_end = next;
                return;
            }
        }
        p = next;
    }
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *ret, int size, const char *file)
{
    long len;
    char *buf = read_file(file, &len);
    char *line = NULL, *line_end, *section_end;
    const char *value = def ? def : "";
    size_t value_len = strlen(value);
    int copied;

    if (buf != NULL)
    {
        find_key(buf, section, key, &line, &line_end, &section_end);
    }
    if (line != NULL)
    {
        char *e = line_end;
        value = strchr(line, '=') + 1;
        while (*value == ' ' || *value == '\t')
        {
            value++;
        }
        while (e > value && (e[-1] == '\n' || e[-1] == '\r' || e[-1] == ' ' || e[-1] == '\t'))
        {
            e--;
        }
        value_len = e - value;
    }
    if (size <= 0)
    {
        free(buf);
        return 0;
    }
    copied = value_len < (size_t)size ? (int)value_len : size - 1;
    memcpy(ret, value, copied);
    ret[copied] = '\0';
    free(buf);
    return copied;
}

long WritePrivateProfileString(const char *section, const char *key, const char *value,
                               const char *file)
{
    long len = 0;
    char *buf = read_file(file, &len);
    char *line = NULL, *line_end = NULL, *section_end = NULL;
    char *head, *tail;
    FILE *f;

    if (buf == NULL)
    {
        buf = calloc(1, 1);
    }
    find_key(buf, section, key, &line, &line_end, &section_end);
    /* The new line goes in place of the old one, after the section's last key, or at the end. */
    head = line ? line : (section_end ? section_end : buf + len);
    tail = line ? line_end : head;
    f = fopen(file, "wb");
    if (f == NULL)
    {
        free(buf);
        return 0;
    }
    fwrite(buf, 1, head - buf, f);
    if (section_end == NULL)
    {
        fprintf(f, "%s[%s]\r\n", (len > 0 && buf[len - 1] != '\n') ? "\r\n" : "", section);
    }
    else if (head > buf && head[-1] != '\n')
    {
        fputs("\r\n", f);
    }
    fprintf(f, "%s=%s\r\n", key, value);
    fwrite(tail, 1, buf + len - tail, f);
    fclose(f);
    free(buf);
    return 1;
}
