/*
 * Small working replacement for the two Win32 profile-string calls of kernel32 that IniFile
 * makes, GetPrivateProfileString and WritePrivateProfileString, for Linux, which has no
 * kernel32. It reads and writes the INI file for real. Section and key names match without
 * regard to case, as on Windows. Built with gcc as libkernel32.so beside the tests, where
 * DllImport("kernel32") finds it.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

/* Reads the whole file into a NUL-terminated buffer; NULL when it cannot be read. */
static char *read_file(const char *fileName)
{
    FILE *file = fopen(fileName, "rb");
    if (file == NULL)
        return NULL;
    fseek(file, 0, SEEK_END);
    long size = ftell(file);
    fseek(file, 0, SEEK_SET);
    char *text = malloc(size + 1);
    text[fread(text, 1, size, file)] = '\0';
    fclose(file);
    return text;
}

/* Cuts the spaces and tabs around [*start, *end). */
static void trim(const char **start, const char **end)
{
    while (*start < *end && (**start == ' ' || **start == '\t'))
        (*start)++;
    while (*end > *start && ((*end)[-1] == ' ' || (*end)[-1] == '\t' || (*end)[-1] == '\r'))
        (*end)--;
}

static int same_name(const char *start, const char *end, const char *name)
{
    size_t length = strlen(name);
    return (size_t)(end - start) == length && strncasecmp(start, name, length) == 0;
}

/* Walks the lines of text. For each line, tells whether it heads a section and, when it is a
   key line of the wanted section, whether its key is the wanted key. The callback stops the
   walk by returning nonzero. */
typedef int (*line_visitor)(const char *line, const char *lineEnd, int isSection,
                            int inSection, int isKey, const char *value, void *state);

static void walk(const char *text, const char *section, const char *key,
                 line_visitor visit, void *state)
{
    int inSection = 0;
    const char *line = text;
    while (*line != '\0')
    {
        const char *lineEnd = strchr(line, '\n');
        if (lineEnd == NULL)
            lineEnd = line + strlen(line);
        const char *start = line, *end = lineEnd;
        trim(&start, &end);
        const char *nameEnd = start < end && *start == '[' ? memchr(start, ']', end - start) : NULL;
        int isSection = nameEnd != NULL;
        int isKey = 0;
        const char *value = NULL;
        if (isSection)
        {
            const char *nameStart = start + 1;
            trim(&nameStart, &nameEnd);
            inSection = same_name(nameStart, nameEnd, section);
        }
        else if (inSection)
        {
            const char *equals = memchr(start, '=', end - start);
            if (equals != NULL)
            {
                const char *keyEnd = equals;
                trim(&start, &keyEnd);
                isKey = same_name(start, keyEnd, key);
                value = equals + 1;
            }
        }
        if (visit(line, lineEnd, isSection, inSection, isKey, value, state))
            return;
        line = *lineEnd == '\n' ? lineEnd + 1 : lineEnd;
    }
}

struct found
{
    const char *value;
    const char *valueEnd;
};

static int find_value(const char *line, const char *lineEnd, int isSection, int inSection,
                      int isKey, const char *value, void *state)
{
    (void)line; (void)isSection; (void)inSection;
    if (!isKey)
        return 0;
    struct found *found = state;
    found->value = value;
    found->valueEnd = lineEnd;
    trim(&found->value, &found->valueEnd);
    return 1;
}

int GetPrivateProfileString(const char *section, const char *key, const char *defaultValue,
                            char *buffer, int size, const char *fileName)
{
    if (size <= 0)
        return 0;
    char *text = read_file(fileName);
    struct found found = { defaultValue, defaultValue + strlen(defaultValue) };
    if (text != NULL)
        walk(text, section, key, find_value, &found);
    size_t count = found.valueEnd - found.value;
    if (count > (size_t)size - 1)
        count = size - 1;
    memcpy(buffer, found.value, count);
    buffer[count] = '\0';
    free(text);
    return (int)count;
}

struct writer
{
    FILE *file;
    const char *key;
    const char *value;
    int sectionSeen;
    int written;
};

static void write_key(struct writer *writer)
{
    fprintf(writer->file, "%s=%s\r\n", writer->key, writer->value);
    writer->written = 1;
}

static int copy_line(const char *line, const char *lineEnd, int isSection, int inSection,
                     int isKey, const char *value, void *state)
{
    (void)value;
    struct writer *writer = state;
    /* Leaving the wanted section without the key: add it at the section's end. */
    if (isSection && writer->sectionSeen && !writer->written)
        write_key(writer);
    if (isSection && inSection)
        writer->sectionSeen = 1;
    if (isKey && !writer->written)
    {
        write_key(writer);
        return 0;
    }
    fwrite(line, 1, lineEnd - line, writer->file);
    if (*lineEnd == '\n')
        fputc('\n', writer->file);
    else if (lineEnd > line)
        fputs("\r\n", writer->file);
    return 0;
}

long WritePrivateProfileString(const char *section, const char *key, const char *value,
                               const char *fileName)
{
    char *text = read_file(fileName);
    FILE *file = fopen(fileName, "wb");
    if (file == NULL)
    {
        free(text);
        return 0;
    }
    struct writer writer = { file, key, value, 0, 0 };
    if (text != NULL)
        walk(text, section, key, copy_line, &writer);
    if (!writer.sectionSeen)
        fprintf(file, "[%s]\r\n", section);
    if (!writer.written)
        write_key(&writer);
    free(text);
    return fclose(file) == 0;
}
