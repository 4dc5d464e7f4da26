/*
 * Kernel32 stand-in for Mono on Linux: the six Kernel32.dll exports that SystemCore imports.
 * SystemCore.dll.config maps "Kernel32.dll" to this library on every OS but Windows.
 * LoadLibrary, GetProcAddress and FreeLibrary hand on to dlopen, dlsym and dlclose; the three
 * private-profile calls read and write the INI file themselves: "[section]" and "key=value" lines,
 * names compared without case.
 */
#include <ctype.h>
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

void *LoadLibrary(const char *fileName)
{
    return dlopen(fileName, RTLD_NOW);
}

void *GetProcAddress(void *module, const char *methodName)
{
    return dlsym(module, methodName);
}

int FreeLibrary(void *module)
{
    return dlclose(module) == 0;
}

/* The file's lines, without their line ends. */
typedef struct { char **lines; int count; } Ini;

static void ini_free(Ini *ini)
{
    for (int i = 0; i < ini->count; i++)
        free(ini->lines[i]);
    free(ini->lines);
}

/* Reads the file; a missing file reads as no lines. */
static void ini_read(const char *fileName, Ini *ini)
{
    ini->lines = NULL;
    ini->count = 0;
    FILE *file = fopen(fileName, "r");
    if (file == NULL)
        return;
    char *line = NULL;
    size_t size = 0;
    ssize_t length;
    while ((length = getline(&line, &size, file)) >= 0) {
        while (length > 0 && (line[length - 1] == '\n' || line[length - 1] == '\r'))
            line[--length] = '\0';
        ini->lines = realloc(ini->lines, sizeof(char *) * (ini->count + 1));
        ini->lines[ini->count++] = strdup(line);
    }
    free(line);
    fclose(file);
}

/* Copies text without its surrounding blanks into out, of size outSize. */
static void trim_copy(const char *begin, const char *end, char *out, size_t outSize)
{
    while (begin < end && isspace((unsigned char)*begin))
        begin++;
    while (end > begin && isspace((unsigned char)end[-1]))
        end--;
    size_t length = (size_t)(end - begin);
    if (length >= outSize)
        length = outSize - 1;
    memcpy(out, begin, length);
    out[length] = '\0';
}

/* The section a "[name]" line opens, in name; 0 when the line opens none. */
static int section_of(const char *line, char *name, size_t nameSize)
{
    while (isspace((unsigned char)*line))
        line++;
    const char *close = strchr(line, ']');
    if (*line != '[' || close == NULL)
        return 0;
    trim_copy(line + 1, close, name, nameSize);
    return 1;
}

/* The key of a "key=value" line, in key, and where its value starts; NULL when it has none. */
static const char *key_of(const char *line, char *key, size_t keySize)
{
    const char *equal = strchr(line, '=');
    if (equal == NULL)
        return NULL;
    trim_copy(line, equal, key, keySize);
    return equal + 1;
}

/* Finds the line of section (its header in *header) and of key in it; -1 where missing. */
static int ini_find(const Ini *ini, const char *section, const char *key, int *header)
{
    char name[1024];
    int inSection = 0;
    *header = -1;
    for (int i = 0; i < ini->count; i++) {
        if (section_of(ini->lines[i], name, sizeof name)) {
            inSection = strcasecmp(name, section) == 0;
            if (inSection && *header < 0)
                *header = i;
        }
        else if (inSection && key_of(ini->lines[i], name, sizeof name) != NULL && strcasecmp(name, key) == 0)
            return i;
    }
    return -1;
}

/* The value of key, or NULL where the file, section or key is missing; the caller frees it. */
static char *ini_value(const char *section, const char *key, const char *fileName)
{
    Ini ini;
    int header;
    char *value = NULL;
    ini_read(fileName, &ini);
    int line = ini_find(&ini, section, key, &header);
    if (line >= 0) {
        char key_[1024];
        const char *begin = key_of(ini.lines[line], key_, sizeof key_);
        size_t size = strlen(begin) + 1;
        value = malloc(size);
        trim_copy(begin, begin + strlen(begin), value, size);
    }
    ini_free(&ini);
    return value;
}

unsigned int GetPrivateProfileString(const char *section, const char *key, const char *defaultValue,
                                     char *value, unsigned int maxLength, const char *fileName)
{
    if (value == NULL || maxLength == 0)
        return 0;
    char *found = ini_value(section, key, fileName);
    const char *text = found != NULL ? found : (defaultValue != NULL ? defaultValue : "");
    size_t length = strlen(text);
    if (length >= maxLength)
        length = maxLength - 1;
    memcpy(value, text, length);
    value[length] = '\0';
    free(found);
    return (unsigned int)length;
}

int GetPrivateProfileInt(const char *section, const char *key, int defaultValue, const char *fileName)
{
    char *found = ini_value(section, key, fileName);
    if (found == NULL)
        return defaultValue;
    int value = (int)strtol(found, NULL, 10);
    free(found);
    return value;
}

int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *fileName)
{
    Ini ini;
    int header;
    ini_read(fileName, &ini);
    int line = ini_find(&ini, section, key, &header);
    char *text = NULL;
    if (value != NULL) {
        text = malloc(strlen(key) + strlen(value) + 2);
        sprintf(text, "%s=%s", key, value);
    }

    FILE *file = fopen(fileName, "w");
    if (file == NULL) {
        free(text);
        ini_free(&ini);
        return 0;
    }
    /* A new key goes after the last line of its section that is not blank. */
    int insertAfter = -1;
    if (line < 0 && header >= 0) {
        char name[1024];
        insertAfter = header;
        for (int i = header + 1; i < ini.count && !section_of(ini.lines[i], name, sizeof name); i++)
            if (ini.lines[i][strspn(ini.lines[i], " \t")] != '\0')
                insertAfter = i;
    }
    for (int i = 0; i < ini.count; i++) {
        if (i != line)
            fprintf(file, "%s\n", ini.lines[i]);
        else if (text != NULL)
            fprintf(file, "%s\n", text);
        if (i == insertAfter && text != NULL)
            fprintf(file, "%s\n", text);
    }
    if (header < 0 && text != NULL)
        fprintf(file, "[%s]\n%s\n", section, text);
    int ok = fclose(file) == 0;
    free(text);
    ini_free(&ini);
    return ok;
}
