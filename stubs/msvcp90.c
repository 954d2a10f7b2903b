/* A stand-in for the Visual C++ runtime (msvcr90, msvcp90): the members that Module1.cs calls
 * through DllImport "msvcp90", written for Linux. Module1 keeps native pointers in 32-bit ints,
 * so every address handed out here comes from one mapping below 2 GiB. */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <unistd.h>

enum { ARENA_SIZE = 64 << 20, HEADER = 16 };

typedef struct Block { struct Block *next; } Block;

static char *arenaNext, *arenaEnd;
static Block *freeBlocks[32];

static int mapArena(void)
{
    for (uintptr_t hint = 0x10000000; hint + ARENA_SIZE <= 0x80000000u; hint += ARENA_SIZE) {
        void *arena = mmap((void *)hint, ARENA_SIZE, PROT_READ | PROT_WRITE,
                           MAP_PRIVATE | MAP_ANONYMOUS | MAP_NORESERVE | MAP_FIXED_NOREPLACE, -1, 0);
        if (arena == (void *)hint) {
            arenaNext = arena;
            arenaEnd = arenaNext + ARENA_SIZE;
            return 1;
        }
        if (arena != MAP_FAILED) /* a kernel that ignores the flag put it elsewhere */
            munmap(arena, ARENA_SIZE);
    }
    return 0;
}

/* Blocks come in powers of two; a freed block waits in its size's list for the next request. */
static void *lowAlloc(size_t size)
{
    int sizeClass = 5;
    char *block;
    if (size > ARENA_SIZE - HEADER)
        return NULL;
    while (((size_t)1 << sizeClass) < size + HEADER)
        sizeClass++;
    if (freeBlocks[sizeClass]) {
        block = (char *)freeBlocks[sizeClass];
        freeBlocks[sizeClass] = freeBlocks[sizeClass]->next;
    } else {
        if (!arenaNext && !mapArena())
            return NULL;
        if ((size_t)(arenaEnd - arenaNext) < ((size_t)1 << sizeClass))
            return NULL;
        block = arenaNext;
        arenaNext += (size_t)1 << sizeClass;
    }
    *(int *)block = sizeClass;
    return block + HEADER;
}

static void lowFree(void *memory)
{
    if (memory) {
        Block *block = (Block *)((char *)memory - HEADER);
        int sizeClass = *(int *)block;
        block->next = freeBlocks[sizeClass];
        freeBlocks[sizeClass] = block;
    }
}

void *new(unsigned size) { return lowAlloc(size); }
void delete(void *memory) { lowFree(memory); }

/* allocator<char> */
char *allocate(void *self, unsigned count) { return lowAlloc(count); }
void deallocate(void *self, char *memory, unsigned count) { lowFree(memory); }
unsigned maxSize(void *self) { return 0xFFFFFFFFu; }

/* A container's first 4 bytes hold its first iterator's address; an iterator holds its container
 * at +0 and the next iterator at +4, all as 32-bit ints. */
void *containerConstruct(int32_t *self)
{
    *self = 0;
    return self;
}

void containerOrphanAll(int32_t *self)
{
    int32_t iterator = *self;
    while (iterator != 0) {
        int32_t *fields = (int32_t *)(intptr_t)iterator;
        iterator = fields[1];
        fields[0] = 0;
        fields[1] = 0;
    }
    *self = 0;
}

void containerDestruct(int32_t *self) { containerOrphanAll(self); }

/* std::string, within the 32 bytes that Module1 gives it. */
typedef struct { char *text; size_t length, capacity; } String;
_Static_assert(sizeof(String) <= 32, "std::string has 32 bytes");

static void stringReserve(String *self, size_t length)
{
    size_t capacity = self->capacity ? self->capacity : 16;
    char *text;
    if (length < self->capacity)
        return;
    while (capacity <= length)
        capacity *= 2;
    text = lowAlloc(capacity);
    if (self->text)
        memcpy(text, self->text, self->length + 1);
    lowFree(self->text);
    self->text = text;
    self->capacity = capacity;
}

String *stringConstructText(String *self, const char *text)
{
    size_t length = strlen(text);
    self->text = NULL;
    self->capacity = 0;
    stringReserve(self, length);
    memcpy(self->text, text, length + 1);
    self->length = length;
    return self;
}

/* The default constructor; _Has_debug_it is a one-byte struct passed by value. */
String *stringConstructEmpty(String *self, char hasDebugIt) { return stringConstructText(self, ""); }

String *stringAppendChar(String *self, char ch)
{
    stringReserve(self, self->length + 1);
    self->text[self->length++] = ch;
    self->text[self->length] = '\0';
    return self;
}

const char *stringCStr(String *self) { return self->text; }
unsigned stringLength(String *self) { return (unsigned)self->length; }

/* Returns the position of ch at or after offset, or npos (all bits set). */
unsigned stringFind(String *self, char ch, unsigned offset)
{
    const char *found;
    if (offset >= self->length)
        return 0xFFFFFFFFu;
    found = memchr(self->text + offset, ch, self->length - offset);
    return found ? (unsigned)(found - self->text) : 0xFFFFFFFFu;
}

void stringDestruct(String *self)
{
    lowFree(self->text);
    self->text = NULL;
    self->length = self->capacity = 0;
}

/* ifstream: the file and the stream state, within std.basic_ifstream's 16 bytes. Its istream
 * and ios_base share its address. */
typedef struct { FILE *file; int state; } InputFile;
_Static_assert(sizeof(InputFile) <= 16, "std.basic_ifstream has 16 bytes");
enum { EOF_BIT = 1, FAIL_BIT = 2 };

/* Only input files are opened here (mode ios_base::in); protection and flags change nothing. */
InputFile *fileConstruct(InputFile *self, const char *name, int mode, int protection, int flags)
{
    self->file = fopen(name, "r");
    self->state = self->file ? 0 : FAIL_BIT;
    return self;
}

void fileDestruct(InputFile *self)
{
    if (self->file)
        fclose(self->file);
    self->file = NULL;
}

unsigned char iosGood(InputFile *self) { return self->state == 0; }

int streamGet(InputFile *self)
{
    int ch = self->state == 0 ? fgetc(self->file) : EOF;
    if (ch == EOF)
        self->state |= EOF_BIT | FAIL_BIT;
    return ch;
}

int streamPeek(InputFile *self)
{
    int ch = self->state == 0 ? fgetc(self->file) : EOF;
    if (ch == EOF)
        self->state |= EOF_BIT;
    else
        ungetc(ch, self->file);
    return ch;
}

/* Pointer encoding: an XOR with a cookie made once per process. */
static uintptr_t pointerCookie(void)
{
    static uintptr_t cookie;
    if (!cookie)
        cookie = ((uintptr_t)getpid() << 20 ^ (uintptr_t)&cookie) | 1;
    return cookie;
}

void *_encode_pointer(void *pointer) { return (void *)((uintptr_t)pointer ^ pointerCookie()); }
void *_decode_pointer(void *pointer) { return (void *)((uintptr_t)pointer ^ pointerCookie()); }
void *_encoded_null(void) { return _encode_pointer(NULL); }

/* Ends the runtime without ending the process: the streams are flushed. */
void _cexit(void) { fflush(NULL); }

void _amsg_exit(int errorNumber)
{
    fprintf(stderr, "runtime error %d\n", errorNumber);
    _exit(255);
}

void terminate(void) { abort(); }
