/*
 * Stand-in for the Windows kernel32 INI functions that IniFile.cs imports:
 * GetPrivateProfileString and WritePrivateProfileString. Built into libkernel32.so in the
 * program folder, where Mono finds it for [DllImport("kernel32")].
 * Sections and keys are matched without regard to case; a missing file, section or key gives the
 * default; a write creates the file, section or key as needed, updates a key in place and keeps
 * every other line. Paths arrive with backslashes and are turned into '/'.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

#define MAX_LINES 4096
#define MAX_LINE 1024

static void unix_path(const char *in, char *out, size_t size)
{
    size_t i;
    for (i = 0; in[i] && i < size - 1; i++) out[i] = (in[i] == '\\') ? '/' : in[i];
    out[i] = 0;
}

static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s)) s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1])) *--end = 0;
    return s;
}

/* reads the file into lines (without line ends); returns the count, 0 when missing */
static int read_lines(const char *path, char lines[][MAX_LINE])
{
    char file[4096];
    int count = 0;
    FILE *f;
    unix_path(path, file, sizeof(file));
    f = fopen(file, "r");
    if (!f) return 0;
    while (count < MAX_LINES && fgets(lines[count], MAX_LINE, f)) {
        lines[count][strcspn(lines[count], "\r\n")] = 0;
        count++;
    }
    fclose(f);
    return count;
}

/* the section name when the line is "[name]", else NULL */
static char *section_of(char *line, char *buf)
{
    char *s;
    strcpy(buf, line);
    s = trim(buf);
    if (*s != '[' || s[strlen(s) - 1] != ']') return NULL;
    s[strlen(s) - 1] = 0;
    return trim(s + 1);
}

/* the value when the line is "key=value" for this key, else NULL */
static char *value_of(char *line, const char *key, char *buf)
{
    char *eq;
    strcpy(buf, line);
    eq = strchr(buf, '=');
    if (!eq) return NULL;
    *eq = 0;
    if (strcasecmp(trim(buf), key) != 0) return NULL;
    return trim(eq + 1);
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret, int size, const char *path)
{
    static char lines[MAX_LINES][MAX_LINE];
    char buf[MAX_LINE];
    const char *result = def ? def : "";
    int count = read_lines(path, lines), in_section = 0, i;
    char *name, *value;

    for (i = 0; i < count; i++) {
        if ((name = section_of(lines[i], buf)) != NULL) {
            in_section = (strcasecmp(name, section) == 0);
        } else if (in_section && (value = value_of(lines[i], key, buf)) != NULL) {
            result = value;
            break;
        }
    }
    if (size < 1) return 0;
    strncpy(ret, result, size - 1);
    ret[size - 1] = 0;
    return (int)strlen(ret);
}

long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *path)
{
    static char lines[MAX_LINES][MAX_LINE];
    char buf[MAX_LINE], file[4096];
    int count = read_lines(path, lines), in_section = 0, found_section = -1, last = -1, i;
    char *name;
    FILE *f;

    for (i = 0; i < count; i++) {
        if ((name = section_of(lines[i], buf)) != NULL) {
            in_section = (strcasecmp(name, section) == 0);
            if (in_section) { found_section = i; last = i; }
        } else if (in_section) {
            if (value_of(lines[i], key, buf) != NULL) {
                snprintf(lines[i], MAX_LINE, "%s=%s", key, val ? val : "");
                goto write;
            }
            if (trim(strcpy(buf, lines[i]))[0]) last = i;
        }
    }

    if (count + 2 >= MAX_LINES) return 0;
    if (found_section < 0) {
        if (count > 0 && lines[count - 1][0]) lines[count++][0] = 0;
        snprintf(lines[count++], MAX_LINE, "[%s]", section);
        last = count - 1;
    }
    /* the new key goes after the last line of its section */
    for (i = count; i > last + 1; i--) strcpy(lines[i], lines[i - 1]);
    snprintf(lines[last + 1], MAX_LINE, "%s=%s", key, val ? val : "");
    count++;

write:
    unix_path(path, file, sizeof(file));
    f = fopen(file, "w");
    if (!f) return 0;
    for (i = 0; i < count; i++) fprintf(f, "%s\r\n", lines[i]);
    fclose(f);
    return 1;
}
