/*
 * Stand-in for Ace32.dll, the ACE archiver's Windows library, which can't be had here.
 * It exports ACEInitDll, ACEAdd and ACEExtract with the library's structures and codes and
 * calls back as the library does, but keeps its own plain archive layout, not the ACE format:
 *
 *   archive: "ACESTAND", comment length (u32), comment, then each file:
 *   file:    name length (u16), name, size (u64), compressed size (u64), CRC-32 (u32),
 *            then blocks of compressed length (u32), raw length (u32) and raw deflate data.
 *
 * Numbers are little-endian as the machine writes them.
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <zlib.h>

typedef uint32_t ULONG;
typedef int32_t BOOL;
typedef uint64_t DWORDLONG;
typedef int (*CALLBACKPROC)(void *data);

typedef struct { char *Buf; ULONG BufSize, State; } sACECommentStruc;

typedef struct {
    void *Obj;
    ULONG MaxArchiveTestBytes, MaxFileBufSize;
    sACECommentStruc Comment;
    char *DecryptPassword;
    BOOL UseVBStructures;
    char Reserved1[60];
    char *EncryptPassword, *TempDir, *KeyPath, *UserAV, *IsGeneralKey;
    void *OwnerWindow;
    ULONG CompressionLevel;
    char Reserved2[56];
    CALLBACKPROC InfoCallbackProc, ErrorCallbackProc, RequestCallbackProc, StateCallbackProc;
    char Reserved3[64];
} sACEGlobalDataStruc;

typedef struct { sACEGlobalDataStruc GlobalData; char Reserved[64]; } sACEInitDllStruc;

typedef struct {
    char *ArchiveName;
    ULONG VolumeNumber, Flags, HostCreated, TimeCreated, VersionCreated, VersionExtract;
    char *AV;
    char Reserved[64];
} sACEArchiveDataStruc;

typedef struct {
    char *SourceFileName, *DestinationFileName;
    ULONG Flags, CRC32, Method, Dictionary;
    DWORDLONG CompressedSize, Size;
    ULONG Time, Attributes;
    char Reserved[64];
} sACEFileDataStruc;

typedef struct {
    void *Addr;
    ULONG Size;
    DWORDLONG TotalProcessedSize, TotalCompressedSize, TotalSize;
    DWORDLONG FileProcessedSize, FileCompressedSize, FileSize;
} sACEProgressDataStruc;

typedef struct {
    char *SourceDir, *FileList, *ExcludeList;
    BOOL FullMatch, RecurseSubDirs;
    char Reserved[60];
} sACEFilesStruc;

typedef struct {
    sACEFilesStruc Files;
    char *DestinationDir;
    BOOL ExcludePath;
    char *DecryptPassword;
    char Reserved[64];
} sACEExtractStruc;

typedef struct { BOOL DoUse, DoUseDelta, DoUseExe, DoUsePic, DoUseSound; char Reserved[64]; } sACEV20CompressionStruc;

typedef struct {
    ULONG Level, Dictionary;
    sACEV20CompressionStruc V20Compression;
    BOOL TestAfter;
    char Reserved[64];
} sACECompressParamsStruc;

typedef struct {
    sACEFilesStruc Files;
    char *DestinationDir;
    int32_t Mode, SavePath;
    char *EncryptPassword, *DecryptPassword;
    sACECompressParamsStruc CompressParams;
    BOOL MainComment, Solid, Lock, RecoveryRecord, AV;
    int64_t VolumeSize;
    char *SFXName;
    ULONG TimeSet;
    char Reserved[64];
} sACEAddStruc;

/* One layout serves every callback structure: each begins with these four fields, and
 * the fields after them stand where the structure of each StructureType has them. */
#define CALLBACK_HEAD ULONG StructureType, Code, Operation; sACEGlobalDataStruc *GlobalData; sACEArchiveDataStruc *ArchiveData
typedef struct { CALLBACK_HEAD; void *Pointer; } sACECallbackPointerStruc;            /* types 1, 2, 3, 5 */
typedef struct { CALLBACK_HEAD; sACEFileDataStruc *FileData; sACEProgressDataStruc *ProgressData; } sACECallbackProgressStruc;
typedef struct { CALLBACK_HEAD; sACEFileDataStruc *FileData; BOOL CRCOk; } sACECallbackCRCCheckStruc;

#define BLOCK 65536
#define MAGIC "ACESTAND"

static sACEGlobalDataStruc *global;

/* Calls a callback with the given structure; returns 1 when it answers cancel (2). */
static int call(CALLBACKPROC proc, void *data, int *answer)
{
    int a = proc ? proc(data) : 0;
    if (answer)
        *answer = a;
    return a == 2;
}

static int callback(CALLBACKPROC proc, ULONG type, ULONG code, ULONG op, sACEArchiveDataStruc *archive, void *pointer, int *answer)
{
    sACECallbackPointerStruc c = { type, code, op, global, archive, pointer };
    return call(proc, &c, answer);
}

/* Reports an error; returns the call's result code, or 255 when the callback cancels. */
static int error(ULONG type, ULONG code, ULONG op, sACEArchiveDataStruc *archive, void *pointer, int result)
{
    return callback(global->ErrorCallbackProc, type, code, op, archive, pointer, NULL) ? 255 : result;
}

static int progress(ULONG op, sACEArchiveDataStruc *archive, sACEFileDataStruc *file, DWORDLONG done)
{
    sACEProgressDataStruc p = { 0 };
    sACECallbackProgressStruc c = { 7, 1056, op, global, archive, file, &p };
    p.FileProcessedSize = p.TotalProcessedSize = done;
    p.FileSize = p.TotalSize = file->Size;
    p.FileCompressedSize = p.TotalCompressedSize = file->CompressedSize;
    return call(global->StateCallbackProc, &c, NULL);
}

/* The name as stored: with its path, less a leading drive and root, or bare. */
static const char *stored_name(const char *name, int with_path)
{
    const char *bare = name;
    for (const char *p = name; *p; p++)
        if (*p == '/' || *p == '\\')
            bare = p + 1;
    if (!with_path)
        return bare;
    if (name[0] && name[1] == ':')
        name += 2;
    while (*name == '/' || *name == '\\')
        name++;
    return name;
}

static void make_dirs(char *path)
{
    for (char *p = path + 1; *p; p++)
        if (*p == '/') {
            *p = 0;
            mkdir(path, 0777);
            *p = '/';
        }
}

static int add_file(FILE *out, const char *name, sACEAddStruc *add, sACEArchiveDataStruc *archive)
{
    static unsigned char raw[BLOCK], packed[BLOCK + BLOCK / 8 + 64];
    char stored[4096];
    struct stat st;
    sACEFileDataStruc file = { 0 };
    FILE *in = fopen(name, "rb");
    const char *dir = add->DestinationDir ? add->DestinationDir : "";
    int result = 0;

    snprintf(stored, sizeof stored, "%s%s%s", dir, *dir ? "/" : "", stored_name(name, add->SavePath == 1));
    file.SourceFileName = stored;
    file.DestinationFileName = (char *)name;
    if (!in || fstat(fileno(in), &st) != 0) {
        if (in)
            fclose(in);
        return error(2, 584, 4, archive, &file, 5);
    }
    file.Size = st.st_size;
    if (callback(global->StateCallbackProc, 2, 1040, 4, archive, &file, NULL)) {
        fclose(in);
        return 255;
    }

    uint16_t length = strlen(stored);
    fwrite(&length, 2, 1, out);
    fwrite(stored, 1, length, out);
    long header = ftell(out);
    fwrite(&file.Size, 8, 1, out);
    fwrite(&file.CompressedSize, 8, 1, out);
    fwrite(&file.CRC32, 4, 1, out);

    z_stream z = { 0 };
    deflateInit2(&z, add->CompressParams.Level, Z_DEFLATED, -15, 8, Z_DEFAULT_STRATEGY);
    uLong crc = crc32(0, NULL, 0);
    DWORDLONG done = 0;
    size_t n;
    while ((n = fread(raw, 1, BLOCK, in)) > 0) {
        deflateReset(&z);
        z.next_in = raw;
        z.avail_in = n;
        z.next_out = packed;
        z.avail_out = sizeof packed;
        deflate(&z, Z_FINISH);
        uint32_t sizes[2] = { (uint32_t)z.total_out, (uint32_t)n };
        fwrite(sizes, 4, 2, out);
        fwrite(packed, 1, sizes[0], out);
        crc = crc32(crc, raw, n);
        done += n;
        file.CompressedSize += 8 + sizes[0];
        if (progress(4, archive, &file, done)) {
            result = 255;
            break;
        }
    }
    deflateEnd(&z);
    if (ferror(in))
        result = error(2, 584, 4, archive, &file, 6);
    fclose(in);

    file.CRC32 = crc;
    long end = ftell(out);
    fseek(out, header + 8, SEEK_SET);
    fwrite(&file.CompressedSize, 8, 1, out);
    fwrite(&file.CRC32, 4, 1, out);
    fseek(out, end, SEEK_SET);
    return result;
}

int ACEInitDll(sACEInitDllStruc *init)
{
    global = &init->GlobalData;
    return 0;
}

int ACEAdd(char *archiveName, sACEAddStruc *add)
{
    sACEArchiveDataStruc archive = { archiveName };
    int result = 0;

    if (!global)
        return 128;
    if (add->SFXName && *add->SFXName)
        return error(5, 640, 4, &archive, add->SFXName, 5);
    if (callback(global->StateCallbackProc, 1, 1024, 4, &archive, NULL, NULL))
        return 255;

    FILE *out = fopen(archiveName, "wb");
    if (!out)
        return error(1, 546, 4, &archive, NULL, 7);
    uint32_t length = 0;
    if (add->MainComment && global->Comment.Buf)
        length = strnlen(global->Comment.Buf, global->Comment.BufSize);
    fwrite(MAGIC, 1, 8, out);
    fwrite(&length, 4, 1, out);
    fwrite(global->Comment.Buf, 1, length, out);

    char *list = strdup(add->Files.FileList ? add->Files.FileList : "");
    for (char *name = strtok(list, "\r"); name && result == 0; name = strtok(NULL, "\r"))
        result = add_file(out, name, add, &archive);
    free(list);
    if (fclose(out) != 0 && result == 0)
        result = 7;
    return result;
}

/* Extracts the file whose name was read; returns a result code, or -1 when the archive has ended. */
static int extract_file(FILE *in, sACEExtractStruc *extract, sACEArchiveDataStruc *archive)
{
    static unsigned char raw[BLOCK], packed[BLOCK + BLOCK / 8 + 64];
    char stored[65536], path[8192];
    uint16_t length;
    sACEFileDataStruc file = { 0 };
    int answer;

    if (fread(&length, 2, 1, in) != 1)
        return -1;
    file.SourceFileName = stored;
    file.DestinationFileName = path;
    stored[fread(stored, 1, length, in)] = 0;
    if (fread(&file.Size, 8, 1, in) != 1 || fread(&file.CompressedSize, 8, 1, in) != 1 || fread(&file.CRC32, 4, 1, in) != 1)
        return error(2, 576, 3, archive, &file, 6);
    const char *dir = extract->DestinationDir ? extract->DestinationDir : "";
    snprintf(path, sizeof path, "%s%s%s", dir, *dir ? "/" : "", stored_name(stored, !extract->ExcludePath));

    struct stat st;
    if (stat(path, &st) == 0) {
        if (callback(global->RequestCallbackProc, 2, 832, 3, archive, &file, &answer))
            return 255;
        if (answer == 1)
            return fseek(in, file.CompressedSize, SEEK_CUR) == 0 ? 0 : 6;
    }
    make_dirs(path);
    FILE *out = fopen(path, "wb");
    if (!out)
        return error(2, 584, 3, archive, &file, 7);
    if (callback(global->StateCallbackProc, 2, 1040, 3, archive, &file, NULL)) {
        fclose(out);
        return 255;
    }

    z_stream z = { 0 };
    inflateInit2(&z, -15);
    uLong crc = crc32(0, NULL, 0);
    DWORDLONG done = 0;
    int result = 0;
    while (done < file.Size) {
        uint32_t sizes[2];
        if (fread(sizes, 4, 2, in) != 2 || sizes[0] > sizeof packed || sizes[1] > BLOCK
            || fread(packed, 1, sizes[0], in) != sizes[0]) {
            result = 6;
            break;
        }
        inflateReset(&z);
        z.next_in = packed;
        z.avail_in = sizes[0];
        z.next_out = raw;
        z.avail_out = sizes[1];
        if (inflate(&z, Z_FINISH) != Z_STREAM_END || z.total_out != sizes[1]) {
            result = 6;
            break;
        }
        fwrite(raw, 1, sizes[1], out);
        crc = crc32(crc, raw, sizes[1]);
        done += sizes[1];
        if (progress(3, archive, &file, done)) {
            result = 255;
            break;
        }
    }
    inflateEnd(&z);
    fclose(out);
    if (result == 6)
        return error(2, 576, 3, archive, &file, 6);
    if (result)
        return result;

    sACECallbackCRCCheckStruc c = { 8, 1072, 3, global, archive, &file, crc == file.CRC32 };
    if (call(global->StateCallbackProc, &c, NULL))
        return 255;
    return c.CRCOk ? 0 : 9;
}

int ACEExtract(char *archiveName, sACEExtractStruc *extract)
{
    sACEArchiveDataStruc archive = { archiveName };
    char magic[8];
    uint32_t length;
    int result;

    if (!global)
        return 128;
    FILE *in = fopen(archiveName, "rb");
    if (!in)
        return error(1, 546, 3, &archive, NULL, 3);
    if (fread(magic, 1, 8, in) != 8 || memcmp(magic, MAGIC, 8) != 0 || fread(&length, 4, 1, in) != 1
        || fseek(in, length, SEEK_CUR) != 0) {
        fclose(in);
        return error(1, 556, 3, &archive, NULL, 10);
    }
    if (callback(global->StateCallbackProc, 1, 1024, 3, &archive, NULL, NULL)) {
        fclose(in);
        return 255;
    }
    while ((result = extract_file(in, extract, &archive)) == 0)
        ;
    fclose(in);
    return result < 0 ? 0 : result;
}
