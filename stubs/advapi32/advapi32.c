/*
 * Stand-in for the Windows Credential Manager calls of advapi32 (CredWriteW, CredReadW,
 * CredDeleteW, CredFree) that Docker.Win32Helpers.CredentialStore makes. Each credential is kept
 * in one file, named after its type and target, in the folder ADVAPI32_CREDENTIALS_DIR names
 * (default: ~/.advapi32-credentials). Built by gcc into libadvapi32.so beside the assemblies.
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define ERROR_NOT_FOUND 1168

typedef int BOOL;
typedef uint32_t DWORD;
typedef uint16_t WCHAR;

typedef struct
{
    DWORD dwLowDateTime;
    DWORD dwHighDateTime;
} FILETIME;

typedef struct
{
    DWORD Flags;
    DWORD Type;
    WCHAR *TargetName;
    WCHAR *Comment;
    FILETIME LastWritten;
    DWORD CredentialBlobSize;
    uint8_t *CredentialBlob;
    DWORD Persist;
    DWORD AttributeCount;
    void *Attributes;
    WCHAR *TargetAlias;
    WCHAR *UserName;
} CREDENTIALW;

static size_t wide_length(const WCHAR *text)
{
    size_t length = 0;
    while (text && text[length])
    {
        length++;
    }
    return length;
}

/* The file name keeps letters, digits, '.', '-' and '_' of the target and writes any other
 * character as '%' and four hex digits. */
static void credential_path(const WCHAR *target, DWORD type, char *path, size_t size)
{
    const char *folder = getenv("ADVAPI32_CREDENTIALS_DIR");
    char home_folder[4096];
    if (!folder)
    {
        snprintf(home_folder, sizeof home_folder, "%s/.advapi32-credentials", getenv("HOME"));
        folder = home_folder;
    }
    mkdir(folder, 0700);

    size_t used = (size_t)snprintf(path, size, "%s/%u-", folder, type);
    for (size_t i = 0; i < wide_length(target) && used + 6 < size; i++)
    {
        WCHAR c = target[i];
        if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '.' || c == '-' || c == '_')
        {
            path[used++] = (char)c;
        }
        else
        {
            used += (size_t)snprintf(path + used, size - used, "%%%04X", c);
        }
    }
    path[used] = '\0';
}

/* File layout: user name length in characters, the UTF-16 user name, blob size, the blob. */
BOOL CredWriteW(const CREDENTIALW *credential, DWORD flags)
{
    char path[8192];
    credential_path(credential->TargetName, credential->Type, path, sizeof path);
    FILE *file = fopen(path, "wb");
    if (!file)
    {
        return 0;
    }

    DWORD user_length = (DWORD)wide_length(credential->UserName);
    fwrite(&user_length, sizeof user_length, 1, file);
    fwrite(credential->UserName, sizeof(WCHAR), user_length, file);
    fwrite(&credential->CredentialBlobSize, sizeof credential->CredentialBlobSize, 1, file);
    fwrite(credential->CredentialBlob, 1, credential->CredentialBlobSize, file);
    return fclose(file) == 0;
}

/* The answer is one block (the structure, the target, the user name, the blob), freed by
 * CredFree. */
BOOL CredReadW(const WCHAR *target, DWORD type, DWORD flags, CREDENTIALW **credential)
{
    char path[8192];
    credential_path(target, type, path, sizeof path);
    FILE *file = fopen(path, "rb");
    if (!file)
    {
        errno = ERROR_NOT_FOUND;
        return 0;
    }

    DWORD user_length = 0;
    fread(&user_length, sizeof user_length, 1, file);
    WCHAR *user = calloc(user_length + 1, sizeof(WCHAR));
    fread(user, sizeof(WCHAR), user_length, file);
    DWORD blob_size = 0;
    fread(&blob_size, sizeof blob_size, 1, file);

    size_t target_length = wide_length(target);
    size_t strings_size = (target_length + 1 + user_length + 1) * sizeof(WCHAR);
    CREDENTIALW *answer = calloc(1, sizeof(CREDENTIALW) + strings_size + blob_size);
    answer->Type = type;
    answer->TargetName = (WCHAR *)(answer + 1);
    memcpy(answer->TargetName, target, target_length * sizeof(WCHAR));
    answer->UserName = answer->TargetName + target_length + 1;
    memcpy(answer->UserName, user, user_length * sizeof(WCHAR));
    answer->CredentialBlobSize = blob_size;
    answer->CredentialBlob = (uint8_t *)(answer + 1) + strings_size;
    fread(answer->CredentialBlob, 1, blob_size, file);
    fclose(file);
    free(user);

    *credential = answer;
    return 1;
}

BOOL CredDeleteW(const WCHAR *target, DWORD type, DWORD flags)
{
    char path[8192];
    credential_path(target, type, path, sizeof path);
    if (unlink(path) != 0)
    {
        if (errno == ENOENT)
        {
            errno = ERROR_NOT_FOUND;
        }
        return 0;
    }
    return 1;
}

void CredFree(void *buffer)
{
    free(buffer);
}
