/*
 * Stand-in for Windows' user32.dll, setupapi.dll and kernel32.dll, for the radio's USB driver
 * and for the MELRORIA radio itself. Not part of the program: it lets PelnoLor run on Linux under
 * Mono, which loads this one library as libuser32.so, libsetupapi.so and libkernel32.so. Only the
 * functions that the program imports are here, with their Win32 meanings; errors go out through
 * errno, which Mono hands to Marshal.GetLastWin32Error.
 *
 * Radios: each file in the folder STUB_RADIOS (default "radios" under the working folder) is one
 * plugged radio; its bytes are the radio's 32 KB EEPROM (a shorter file reads as zero-filled,
 * block writes go back to the file) and its full path is the device path. After the first
 * RegisterDeviceNotification a thread polls the folder: a new file is a DBT_DEVICEARRIVAL, a file
 * gone a DBT_DEVICEREMOVECOMPLETE, sent as WM_DEVICECHANGE to the registered windows. A device
 * list or an interface registration takes the files present as already known, so they raise no
 * arrival.
 *
 * SendMessage hands the message to WindowMessages.Send in Win32Stub.dll (beside this library),
 * through Mono's embedding API; that runs the window's WndProc on its own thread and waits.
 *
 * A command shorter than its form (243 transmit: bandwidth, frequency high and low, power level)
 * is refused with ERROR_INVALID_PARAMETER.
 *
 * The radio answers the commands below (first byte sent, then the reply read). The two sampled
 * readings are computed from the state that earlier commands set and a sample counter n, which
 * counts every sample taken since the last Reset:
 *   241 signal strength: mantissa (frequency code & 0x3F) + n % 8, exponent = bandwidth code, when
 *       the receiver is tuned (command 50 or 254); 0 and 0 when it is not.
 *   253 squelch average: 0x0100 + n % 16 when tuned, 0x0F00 + n % 16 when not (high byte first).
 *   254 error-rate mode: every read then returns the running error count n / 3 (one error in
 *       three samples) as (count >> 7) & 0x0F, count & 0x7F.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <pthread.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

/* Win32 types and numbers */
typedef int BOOL;
typedef unsigned int DWORD;
typedef void *HANDLE;
typedef struct { uint32_t Data1; uint16_t Data2, Data3; uint8_t Data4[8]; } GUID;

#define ERROR_FILE_NOT_FOUND        2
#define ERROR_INVALID_HANDLE        6
#define ERROR_NOT_ENOUGH_MEMORY     8
#define ERROR_INVALID_DATA          13
#define ERROR_NOT_READY             21
#define ERROR_INVALID_FUNCTION      1
#define ERROR_INVALID_PARAMETER     87
#define ERROR_SEM_TIMEOUT           121
#define ERROR_INSUFFICIENT_BUFFER   122
#define ERROR_NO_MORE_ITEMS         259
#define ERROR_DEVICE_NOT_CONNECTED  1167
#define ERROR_INVALID_USER_BUFFER   1784

#define INVALID_HANDLE_VALUE        ((HANDLE) (intptr_t) -1)
#define OPEN_EXISTING               3
#define DIGCF_DEVICEINTERFACE       0x10
#define SPINT_ACTIVE                1
#define WM_DEVICECHANGE             0x0219
#define DBT_DEVICEARRIVAL           0x8000
#define DBT_DEVICEREMOVECOMPLETE    0x8004
#define DBT_DEVTYP_DEVICEINTERFACE  5
#define DBT_DEVTYP_HANDLE           6

typedef struct { DWORD dbch_size, dbch_devicetype, dbch_reserved; } DEV_BROADCAST_HDR;
typedef struct
{
    DWORD dbcc_size, dbcc_devicetype, dbcc_reserved;
    GUID dbcc_classguid;
    char dbcc_name[1];
} DEV_BROADCAST_DEVICEINTERFACE;
typedef struct
{
    DWORD dbch_size, dbch_devicetype, dbch_reserved;
    HANDLE dbch_handle;
    HANDLE dbch_hdevnotify;
    GUID dbch_eventguid;
    int32_t dbch_nameoffset;
    uint8_t dbch_data[1];
} DEV_BROADCAST_HANDLE;
typedef struct { DWORD cbSize; GUID InterfaceClassGuid; DWORD Flags; uintptr_t Reserved; } SP_DEVICE_INTERFACE_DATA;
typedef struct { DWORD cbSize; char DevicePath[1]; } SP_DEVICE_INTERFACE_DETAIL_DATA;

/* The radio's interface GUID {87C4297C-0396-4918-88EF-1DD16885ECE2} and its driver's IOCTLs:
   CTL_CODE(FILE_DEVICE_UNKNOWN, 0x800 + n, METHOD_BUFFERED, FILE_ANY_ACCESS), as in USBDevice */
static const GUID RadioGuid = { 0x87C4297C, 0x0396, 0x4918, { 0x88, 0xEF, 0x1D, 0xD1, 0x68, 0x85, 0xEC, 0xE2 } };
#define IOCTL(n) ((0x22u << 16) | ((0x800u + (n)) << 2))
#define IOCTL_HOOK               IOCTL(0)
#define IOCTL_UNHOOK             IOCTL(1)
#define IOCTL_RESET              IOCTL(2)
#define IOCTL_OUT                IOCTL(3)
#define IOCTL_ENABLE_READ_BLOCK  IOCTL(4)
#define IOCTL_ENABLE_WRITE_BLOCK IOCTL(5)

#define EEPROM_SIZE 32768
#define BLOCK_SIZE  256

/* Mono's embedding API, exported by the mono executable */
typedef struct MonoDomain MonoDomain;
typedef struct MonoThread MonoThread;
typedef struct MonoAssembly MonoAssembly;
typedef struct MonoImage MonoImage;
typedef struct MonoClass MonoClass;
typedef struct MonoMethod MonoMethod;
typedef struct MonoObject MonoObject;
extern MonoDomain *mono_domain_get(void);
extern MonoThread *mono_thread_attach(MonoDomain *domain);
extern void mono_thread_detach(MonoThread *thread);
extern MonoAssembly *mono_domain_assembly_open(MonoDomain *domain, const char *name);
extern MonoImage *mono_assembly_get_image(MonoAssembly *assembly);
extern MonoClass *mono_class_from_name(MonoImage *image, const char *name_space, const char *name);
extern MonoMethod *mono_class_get_method_from_name(MonoClass *klass, const char *name, int param_count);
extern MonoObject *mono_runtime_invoke(MonoMethod *method, void *obj, void **params, MonoObject **exc);
extern void *mono_object_unbox(MonoObject *obj);
extern int mono_runtime_is_shutting_down(void);

typedef struct Radio
{
    char Path[PATH_MAX];
    int Seen;                           /* listed in the radio folder at the last scan */
    int Hooked, Keyed, Tuned, ErrorMode;
    uint8_t Bandwidth, Pattern;
    uint16_t Frequency;
    uint8_t Dac[256];
    unsigned Samples;
    uint8_t Reply[16];
    int ReplyLength;
    int ReadBlock, WriteBlock;          /* enabled block address, or -1 */
    struct Radio *Next;
} Radio;

typedef struct Handle
{
    intptr_t Value;
    Radio *Device;                      /* NULL once the radio is unplugged */
    struct Handle *Next;
} Handle;

typedef struct Notify
{
    intptr_t Value;
    HANDLE hWnd;
    DWORD Type;
    GUID Guid;
    intptr_t DeviceHandle;
    struct Notify *Next;
} Notify;

typedef struct { int Count; char **Paths; } DevInfo;

typedef struct Message
{
    HANDLE hWnd;
    intptr_t WParam;
    void *LParam;
    struct Message *Next;
} Message;

static pthread_mutex_t Lock = PTHREAD_MUTEX_INITIALIZER;
static Radio *Radios;
static Handle *Handles;
static Notify *Notifies;
static intptr_t NextValue = 0x1000;
static MonoDomain *PollDomain;
static int Polling;

static BOOL Fail(int Error)
{
    errno = Error;
    return 0;
}

static HANDLE FailHandle(int Error, HANDLE Value)
{
    errno = Error;
    return Value;
}

/* ---------------------------------------------------------------- messages to windows */

static MonoMethod *SendMethod(MonoDomain *Domain)
{
    static pthread_mutex_t CacheLock = PTHREAD_MUTEX_INITIALIZER;
    static MonoDomain *Domains[8];
    static MonoMethod *Methods[8];
    int i;

    MonoMethod *Method = NULL;

    pthread_mutex_lock(&CacheLock);
    for (i = 0; i < 8 && Domains[i] != NULL; i++)
        if (Domains[i] == Domain)
            Method = Methods[i];

    Dl_info Info;
    char Path[PATH_MAX];
    if (Method != NULL || i == 8 || !dladdr((void *) SendMethod, &Info))
    {
        pthread_mutex_unlock(&CacheLock);
        return Method;
    }
    snprintf(Path, sizeof Path, "%s", Info.dli_fname);
    char *Slash = strrchr(Path, '/');
    snprintf(Slash ? Slash + 1 : Path, sizeof Path - (Slash ? Slash + 1 - Path : 0), "Win32Stub.dll");

    MonoAssembly *Assembly = mono_domain_assembly_open(Domain, Path);
    MonoClass *Class = Assembly ? mono_class_from_name(mono_assembly_get_image(Assembly), "Win32Stub", "WindowMessages") : NULL;
    Method = Class ? mono_class_get_method_from_name(Class, "Send", 4) : NULL;
    if (Method != NULL)
    {
        Domains[i] = Domain;
        Methods[i] = Method;
    }
    pthread_mutex_unlock(&CacheLock);
    return Method;
}

/* Runs the window's WndProc on its thread and waits; the calling thread must be attached */
static intptr_t Deliver(HANDLE hWnd, int Msg, intptr_t WParam, intptr_t LParam)
{
    MonoMethod *Method = SendMethod(mono_domain_get());
    if (Method == NULL)
    {
        fprintf(stderr, "win32stub: Win32Stub.dll not found beside the library\n");
        return 0;
    }

    void *Args[4] = { &hWnd, &Msg, &WParam, &LParam };
    MonoObject *Exception = NULL;
    MonoObject *Result = mono_runtime_invoke(Method, NULL, Args, &Exception);
    if (Exception != NULL || Result == NULL)
        return 0;
    return *(intptr_t *) mono_object_unbox(Result);
}

/* The program declares WPARAM as int */
intptr_t SendMessage(HANDLE hWnd, DWORD Msg, int WParam, intptr_t LParam)
{
    return Deliver(hWnd, (int) Msg, WParam, LParam);
}

static void Queue(Message **List, HANDLE hWnd, intptr_t WParam, void *LParam)
{
    Message *Item = calloc(1, sizeof *Item), **Tail = List;
    if (Item == NULL)
        return;
    Item->hWnd = hWnd;
    Item->WParam = WParam;
    Item->LParam = LParam;
    while (*Tail != NULL)
        Tail = &(*Tail)->Next;
    *Tail = Item;
}

static void QueueInterface(Message **List, intptr_t Event, const char *Path)
{
    for (Notify *N = Notifies; N != NULL; N = N->Next)
    {
        if (N->Type != DBT_DEVTYP_DEVICEINTERFACE || memcmp(&N->Guid, &RadioGuid, sizeof(GUID)) != 0)
            continue;
        size_t Size = sizeof(DEV_BROADCAST_DEVICEINTERFACE) + strlen(Path);
        DEV_BROADCAST_DEVICEINTERFACE *B = calloc(1, Size);
        if (B == NULL)
            continue;
        B->dbcc_size = Size;
        B->dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE;
        B->dbcc_classguid = RadioGuid;
        strcpy(B->dbcc_name, Path);
        Queue(List, N->hWnd, Event, B);
    }
}

static void SendAll(Message *List)
{
    while (List != NULL)
    {
        Message *Next = List->Next;
        Deliver(List->hWnd, WM_DEVICECHANGE, List->WParam, (intptr_t) List->LParam);
        free(List->LParam);
        free(List);
        List = Next;
    }
}

/* ---------------------------------------------------------------- the radio folder */

static void RadioFolder(char *Folder, size_t Size)
{
    const char *Setting = getenv("STUB_RADIOS");
    char Cwd[PATH_MAX];

    if (Setting == NULL || *Setting == '\0')
        Setting = "radios";
    if (Setting[0] == '/' || getcwd(Cwd, sizeof Cwd) == NULL)
        snprintf(Folder, Size, "%s", Setting);
    else
        snprintf(Folder, Size, "%s/%s", Cwd, Setting);
}

static Radio *FindRadio(const char *Path)
{
    for (Radio *R = Radios; R != NULL; R = R->Next)
        if (strcmp(R->Path, Path) == 0)
            return R;
    return NULL;
}

static void ResetRadio(Radio *R)
{
    char Path[PATH_MAX];
    Radio *Next = R->Next;
    int Seen = R->Seen;
    memcpy(Path, R->Path, sizeof Path);
    memset(R, 0, sizeof *R);
    memcpy(R->Path, Path, sizeof Path);
    R->Next = Next;
    R->Seen = Seen;
    R->ReadBlock = R->WriteBlock = -1;
}

/* Lists the radio files. New ones join the known radios; with Events they are queued as
   arrivals, and known radios no longer listed are removed and queued as removals. Called with
   the lock held. */
static void Scan(int Events, Message **List)
{
    char Folder[PATH_MAX], Path[PATH_MAX];
    struct stat Info;
    RadioFolder(Folder, sizeof Folder);

    for (Radio *R = Radios; R != NULL; R = R->Next)
        R->Seen = 0;

    DIR *Dir = opendir(Folder);
    struct dirent *Entry;
    while (Dir != NULL && (Entry = readdir(Dir)) != NULL)
    {
        snprintf(Path, sizeof Path, "%s/%s", Folder, Entry->d_name);
        if (Entry->d_name[0] == '.' || stat(Path, &Info) != 0 || !S_ISREG(Info.st_mode))
            continue;
        Radio *R = FindRadio(Path);
        if (R == NULL && (R = calloc(1, sizeof *R)) != NULL)
        {
            snprintf(R->Path, sizeof R->Path, "%s", Path);
            ResetRadio(R);
            R->Next = Radios;
            Radios = R;
            if (Events)
                QueueInterface(List, DBT_DEVICEARRIVAL, Path);
        }
        if (R != NULL)
            R->Seen = 1;
    }
    if (Dir != NULL)
        closedir(Dir);

    for (Radio **Link = &Radios; Events && *Link != NULL;)
    {
        Radio *R = *Link;
        if (R->Seen)
        {
            Link = &R->Next;
            continue;
        }

        QueueInterface(List, DBT_DEVICEREMOVECOMPLETE, R->Path);
        for (Notify *N = Notifies; N != NULL; N = N->Next)
            for (Handle *H = Handles; N->Type == DBT_DEVTYP_HANDLE && H != NULL; H = H->Next)
                if (H->Value == N->DeviceHandle && H->Device == R)
                {
                    DEV_BROADCAST_HANDLE *B = calloc(1, sizeof *B);
                    if (B == NULL)
                        continue;
                    B->dbch_size = sizeof *B;
                    B->dbch_devicetype = DBT_DEVTYP_HANDLE;
                    B->dbch_handle = (HANDLE) H->Value;
                    B->dbch_hdevnotify = (HANDLE) N->Value;
                    Queue(List, N->hWnd, DBT_DEVICEREMOVECOMPLETE, B);
                }
        for (Handle *H = Handles; H != NULL; H = H->Next)
            if (H->Device == R)
                H->Device = NULL;
        *Link = R->Next;
        free(R);
    }
}

/* Sends from a thread of its own, attached to Mono only for its life: a thread left registered
   with the runtime would hold up its shutdown */
static void *SendThread(void *List)
{
    if (mono_runtime_is_shutting_down())
        return NULL;
    MonoThread *Thread = mono_thread_attach(PollDomain);
    SendAll(List);
    mono_thread_detach(Thread);
    return NULL;
}

static void *PollThread(void *Unused)
{
    (void) Unused;
    for (;;)
    {
        Message *List = NULL;
        pthread_t Sender;
        usleep(200000);

        pthread_mutex_lock(&Lock);
        Scan(1, &List);
        pthread_mutex_unlock(&Lock);

        if (List != NULL && pthread_create(&Sender, NULL, SendThread, List) == 0)
            pthread_join(Sender, NULL);
    }
    return NULL;
}

/* ---------------------------------------------------------------- user32 */

HANDLE RegisterDeviceNotification(HANDLE hRecipient, void *Filter, DWORD Flags)
{
    DEV_BROADCAST_HDR *Header = Filter;
    (void) Flags;

    if (Header == NULL || (Header->dbch_devicetype != DBT_DEVTYP_DEVICEINTERFACE
                           && Header->dbch_devicetype != DBT_DEVTYP_HANDLE))
        return FailHandle(ERROR_INVALID_DATA, NULL);

    Notify *N = calloc(1, sizeof *N);
    if (N == NULL)
        return FailHandle(ERROR_NOT_ENOUGH_MEMORY, NULL);

    pthread_mutex_lock(&Lock);
    N->hWnd = hRecipient;
    N->Type = Header->dbch_devicetype;
    if (N->Type == DBT_DEVTYP_DEVICEINTERFACE)
    {
        N->Guid = ((DEV_BROADCAST_DEVICEINTERFACE *) Filter)->dbcc_classguid;
        Scan(0, NULL);
    }
    else
    {
        N->DeviceHandle = (intptr_t) ((DEV_BROADCAST_HANDLE *) Filter)->dbch_handle;
    }
    N->Value = NextValue += 4;
    N->Next = Notifies;
    Notifies = N;

    if (!Polling)
    {
        pthread_t Thread;
        PollDomain = mono_domain_get();
        Polling = pthread_create(&Thread, NULL, PollThread, NULL) == 0;
        if (Polling)
            pthread_detach(Thread);
    }
    pthread_mutex_unlock(&Lock);
    return (HANDLE) N->Value;
}

BOOL UnregisterDeviceNotification(HANDLE Value)
{
    pthread_mutex_lock(&Lock);
    for (Notify **Link = &Notifies; *Link != NULL; Link = &(*Link)->Next)
    {
        Notify *N = *Link;
        if (N->Value == (intptr_t) Value)
        {
            *Link = N->Next;
            free(N);
            pthread_mutex_unlock(&Lock);
            return 1;
        }
    }
    pthread_mutex_unlock(&Lock);
    return Fail(ERROR_INVALID_HANDLE);
}

/* ---------------------------------------------------------------- setupapi */

HANDLE SetupDiGetClassDevs(const GUID *ClassGuid, const char *Enumerator, HANDLE hwndParent, DWORD Flags)
{
    (void) Enumerator;
    (void) hwndParent;
    DevInfo *Info = calloc(1, sizeof *Info);
    if (Info == NULL)
        return FailHandle(ERROR_NOT_ENOUGH_MEMORY, INVALID_HANDLE_VALUE);
    if (ClassGuid == NULL || !(Flags & DIGCF_DEVICEINTERFACE) || memcmp(ClassGuid, &RadioGuid, sizeof(GUID)) != 0)
        return Info;

    pthread_mutex_lock(&Lock);
    Scan(0, NULL);
    for (Radio *R = Radios; R != NULL; R = R->Next)
    {
        if (!R->Seen)
            continue;
        char **Paths = realloc(Info->Paths, (Info->Count + 1) * sizeof(char *));
        if (Paths == NULL)
            break;
        Info->Paths = Paths;
        Info->Paths[Info->Count++] = strdup(R->Path);
    }
    pthread_mutex_unlock(&Lock);
    return Info;
}

BOOL SetupDiEnumDeviceInterfaces(HANDLE DeviceInfoSet, void *DeviceInfoData, const GUID *InterfaceClassGuid,
                                 DWORD MemberIndex, SP_DEVICE_INTERFACE_DATA *Data)
{
    DevInfo *Info = DeviceInfoSet;
    (void) DeviceInfoData;

    if (Info == NULL || Info == INVALID_HANDLE_VALUE)
        return Fail(ERROR_INVALID_HANDLE);
    if (Data == NULL || Data->cbSize != sizeof *Data)
        return Fail(ERROR_INVALID_USER_BUFFER);
    if (InterfaceClassGuid == NULL || memcmp(InterfaceClassGuid, &RadioGuid, sizeof(GUID)) != 0
        || MemberIndex >= (DWORD) Info->Count)
        return Fail(ERROR_NO_MORE_ITEMS);

    Data->InterfaceClassGuid = RadioGuid;
    Data->Flags = SPINT_ACTIVE;
    Data->Reserved = MemberIndex + 1;
    return 1;
}

BOOL SetupDiGetDeviceInterfaceDetail(HANDLE DeviceInfoSet, SP_DEVICE_INTERFACE_DATA *Data,
                                     SP_DEVICE_INTERFACE_DETAIL_DATA *Detail, DWORD DetailSize,
                                     DWORD *RequiredSize, void *DeviceInfoData)
{
    DevInfo *Info = DeviceInfoSet;
    (void) DeviceInfoData;

    if (Info == NULL || Info == INVALID_HANDLE_VALUE)
        return Fail(ERROR_INVALID_HANDLE);
    if (Data == NULL || Data->Reserved == 0 || Data->Reserved > (uintptr_t) Info->Count)
        return Fail(ERROR_INVALID_PARAMETER);

    const char *Path = Info->Paths[Data->Reserved - 1];
    DWORD Needed = offsetof(SP_DEVICE_INTERFACE_DETAIL_DATA, DevicePath) + strlen(Path) + 1;
    if (RequiredSize != NULL)
        *RequiredSize = Needed;
    if (Detail == NULL || DetailSize < Needed)
        return Fail(ERROR_INSUFFICIENT_BUFFER);
    if (Detail->cbSize != sizeof *Detail)
        return Fail(ERROR_INVALID_USER_BUFFER);

    strcpy(Detail->DevicePath, Path);
    return 1;
}

BOOL SetupDiDestroyDeviceInfoList(HANDLE DeviceInfoSet)
{
    DevInfo *Info = DeviceInfoSet;
    if (Info == NULL || Info == INVALID_HANDLE_VALUE)
        return Fail(ERROR_INVALID_HANDLE);
    for (int i = 0; i < Info->Count; i++)
        free(Info->Paths[i]);
    free(Info->Paths);
    free(Info);
    return 1;
}

/* Copies the INF into the driver store (STUB_DRIVER_STORE, default "DriverStore" under the
   working folder) as oemN.inf. The program passes RequiredSize by value, so it is not used. */
BOOL SetupCopyOEMInf(const char *SourceInfFileName, const char *OEMSourceMediaLocation, DWORD OEMSourceMediaType,
                     DWORD CopyStyle, char *DestinationInfFileName, DWORD DestinationInfFileNameSize,
                     intptr_t RequiredSize, char **DestinationInfFileNameComponent)
{
    (void) OEMSourceMediaLocation; (void) OEMSourceMediaType; (void) CopyStyle;
    (void) RequiredSize; (void) DestinationInfFileNameComponent;
    char Source[PATH_MAX], Target[PATH_MAX + 32], Buffer[4096];
    const char *Store = getenv("STUB_DRIVER_STORE");

    if (SourceInfFileName == NULL)
        return Fail(ERROR_INVALID_PARAMETER);
    snprintf(Source, sizeof Source, "%s", SourceInfFileName);
    for (char *p = Source; *p; p++)
        if (*p == '\\')
            *p = '/';

    FILE *In = fopen(Source, "rb");
    if (In == NULL)
        return Fail(ERROR_FILE_NOT_FOUND);

    if (Store == NULL || *Store == '\0')
        Store = "DriverStore";
    mkdir(Store, 0777);
    int Out = -1;
    for (int n = 0; Out < 0 && n < 10000; n++)
    {
        snprintf(Target, sizeof Target, "%s/oem%d.inf", Store, n);
        Out = open(Target, O_WRONLY | O_CREAT | O_EXCL, 0666);
        if (Out < 0 && errno != EEXIST)
            break;
    }
    if (Out < 0)
    {
        int Error = errno;
        fclose(In);
        return Fail(Error);
    }

    size_t Count;
    while ((Count = fread(Buffer, 1, sizeof Buffer, In)) > 0)
        if (write(Out, Buffer, Count) != (ssize_t) Count)
            break;
    fclose(In);
    close(Out);

    if (DestinationInfFileName != NULL && DestinationInfFileNameSize > strlen(Target))
        strcpy(DestinationInfFileName, Target);
    return 1;
}

/* ---------------------------------------------------------------- kernel32: the radio */

HANDLE CreateFile(const char *FileName, DWORD DesiredAccess, DWORD ShareMode, void *SecurityAttributes,
                  DWORD CreationDisposition, DWORD FlagsAndAttributes, HANDLE hTemplateFile)
{
    (void) DesiredAccess; (void) ShareMode; (void) SecurityAttributes;
    (void) FlagsAndAttributes; (void) hTemplateFile;

    if (FileName == NULL || CreationDisposition != OPEN_EXISTING)
        return FailHandle(ERROR_INVALID_PARAMETER, INVALID_HANDLE_VALUE);

    Handle *H = calloc(1, sizeof *H);
    if (H == NULL)
        return FailHandle(ERROR_NOT_ENOUGH_MEMORY, INVALID_HANDLE_VALUE);

    pthread_mutex_lock(&Lock);
    H->Device = FindRadio(FileName);
    if (H->Device == NULL)
    {
        pthread_mutex_unlock(&Lock);
        free(H);
        return FailHandle(ERROR_FILE_NOT_FOUND, INVALID_HANDLE_VALUE);
    }
    H->Value = NextValue += 4;
    H->Next = Handles;
    Handles = H;
    pthread_mutex_unlock(&Lock);
    return (HANDLE) H->Value;
}

BOOL CloseHandle(HANDLE Value)
{
    pthread_mutex_lock(&Lock);
    for (Handle **Link = &Handles; *Link != NULL; Link = &(*Link)->Next)
    {
        Handle *H = *Link;
        if (H->Value == (intptr_t) Value)
        {
            *Link = H->Next;
            free(H);
            pthread_mutex_unlock(&Lock);
            return 1;
        }
    }
    pthread_mutex_unlock(&Lock);
    return Fail(ERROR_INVALID_HANDLE);
}

/* Finds the radio behind a handle and takes the lock; on failure the lock is not held */
static Radio *Open(HANDLE Value, int *Error)
{
    pthread_mutex_lock(&Lock);
    for (Handle *H = Handles; H != NULL; H = H->Next)
    {
        if (H->Value != (intptr_t) Value)
            continue;
        if (H->Device != NULL)
            return H->Device;
        *Error = ERROR_DEVICE_NOT_CONNECTED;
        pthread_mutex_unlock(&Lock);
        return NULL;
    }
    *Error = ERROR_INVALID_HANDLE;
    pthread_mutex_unlock(&Lock);
    return NULL;
}

static BOOL Done(int Error)
{
    pthread_mutex_unlock(&Lock);
    if (Error != 0)
        return Fail(Error);
    return 1;
}

/* Reads EEPROM bytes; past the end of the file they read as zero */
static void ReadEEPROM(Radio *R, int Address, uint8_t *Buffer, int Count)
{
    memset(Buffer, 0, Count);
    int File = open(R->Path, O_RDONLY);
    if (File < 0)
        return;
    if (pread(File, Buffer, Count, Address) < 0)
        memset(Buffer, 0, Count);
    close(File);
}

static void SetReply(Radio *R, const uint8_t *Bytes, int Count)
{
    memcpy(R->Reply, Bytes, Count);
    R->ReplyLength = Count;
}

static int Command(Radio *R, const uint8_t *In, DWORD Size)
{
    static const DWORD Lengths[256] = { [40] = 1, [43] = 1, [44] = 1, [45] = 1, [240] = 1, [241] = 1, [253] = 1,
                                        [244] = 1, [243] = 5, [50] = 4, [254] = 4, [251] = 3, [250] = 2, [249] = 2 };
    uint8_t Reply[16];

    if (Size == 0 || Lengths[In[0]] == 0 || Size < Lengths[In[0]])
        return ERROR_INVALID_PARAMETER;

    R->ReplyLength = 0;
    R->ErrorMode = 0;
    R->ReadBlock = R->WriteBlock = -1;

    switch (In[0])
    {
        case 40:
            ReadEEPROM(R, 0, Reply, 16);
            SetReply(R, Reply, 16);
            break;
        case 43: case 44: case 45:
            ReadEEPROM(R, 16 + 4 * (In[0] - 43), Reply, 4);
            SetReply(R, Reply, 4);
            break;
        case 240:
            ReadEEPROM(R, 28, Reply, 4);
            SetReply(R, Reply, 4);
            break;
        case 243:
            Reply[0] = In[1] <= 3;
            R->Keyed |= Reply[0];
            SetReply(R, Reply, 1);
            break;
        case 244:
            Reply[0] = R->Keyed != 0;
            R->Keyed = 0;
            SetReply(R, Reply, 1);
            break;
        case 251:
            R->Dac[In[1]] = In[2];
            Reply[0] = 1;
            SetReply(R, Reply, 1);
            break;
        case 250:
            SetReply(R, &R->Dac[In[1]], 1);
            break;
        case 249:
            R->Pattern = In[1];
            Reply[0] = 1;
            SetReply(R, Reply, 1);
            break;
        case 50: case 254:
            Reply[0] = In[1] <= 3;
            if (Reply[0])
            {
                R->Tuned = 1;
                R->Bandwidth = In[1];
                R->Frequency = (uint16_t) (In[2] << 8 | In[3]);
            }
            if (In[0] == 50)
                SetReply(R, Reply, 1);
            else
                R->ErrorMode = 1;
            break;
        case 241:
            R->Samples++;
            Reply[0] = R->Tuned ? (R->Frequency & 0x3F) + R->Samples % 8 : 0;
            Reply[1] = R->Tuned ? R->Bandwidth : 0;
            SetReply(R, Reply, 2);
            break;
        case 253:
        {
            R->Samples++;
            unsigned Average = (R->Tuned ? 0x0100 : 0x0F00) + R->Samples % 16;
            Reply[0] = Average >> 8;
            Reply[1] = Average & 0xFF;
            SetReply(R, Reply, 2);
            break;
        }
    }
    return 0;
}

static int EnableBlock(const uint8_t *In, DWORD Size, int *Block)
{
    if (In == NULL || Size < 2)
        return ERROR_INVALID_PARAMETER;
    int Address = In[0] << 8 | In[1];
    if (Address + BLOCK_SIZE > EEPROM_SIZE)
        return ERROR_INVALID_PARAMETER;
    *Block = Address;
    return 0;
}

BOOL DeviceIoControl(HANDLE hDevice, DWORD IoControlCode, void *InBuffer, DWORD InBufferSize, void *OutBuffer,
                     DWORD OutBufferSize, DWORD *BytesReturned, void *Overlapped)
{
    (void) OutBuffer; (void) OutBufferSize; (void) Overlapped;
    int Error = 0;
    Radio *R = Open(hDevice, &Error);
    if (R == NULL)
        return Fail(Error);
    if (BytesReturned != NULL)
        *BytesReturned = 0;

    if (IoControlCode == IOCTL_RESET)
    {
        ResetRadio(R);
        return Done(0);
    }
    if (IoControlCode == IOCTL_HOOK)
    {
        R->Hooked = 1;
        return Done(0);
    }
    if (IoControlCode == IOCTL_UNHOOK)
    {
        R->Hooked = R->ErrorMode = R->ReplyLength = 0;
        R->ReadBlock = R->WriteBlock = -1;
        return Done(0);
    }
    if (IoControlCode != IOCTL_OUT && IoControlCode != IOCTL_ENABLE_READ_BLOCK && IoControlCode != IOCTL_ENABLE_WRITE_BLOCK)
        return Done(ERROR_INVALID_FUNCTION);
    if (!R->Hooked)
        return Done(ERROR_NOT_READY);
    if (InBuffer == NULL && InBufferSize != 0)
        return Done(ERROR_INVALID_PARAMETER);

    if (IoControlCode == IOCTL_OUT)
        return Done(Command(R, InBuffer, InBufferSize));

    int Block = -1;
    Error = EnableBlock(InBuffer, InBufferSize, &Block);
    if (Error == 0)
    {
        R->ReplyLength = R->ErrorMode = 0;
        R->ReadBlock = (IoControlCode == IOCTL_ENABLE_READ_BLOCK) ? Block : -1;
        R->WriteBlock = (IoControlCode == IOCTL_ENABLE_WRITE_BLOCK) ? Block : -1;
    }
    return Done(Error);
}

BOOL ReadFile(HANDLE hFile, void *Buffer, DWORD NumberOfBytesToRead, DWORD *NumberOfBytesRead, void *Overlapped)
{
    (void) Overlapped;
    uint8_t Data[BLOCK_SIZE];
    int Count, Error = 0;
    Radio *R = Open(hFile, &Error);
    if (R == NULL)
        return Fail(Error);
    if (NumberOfBytesRead != NULL)
        *NumberOfBytesRead = 0;
    if (!R->Hooked)
        return Done(ERROR_NOT_READY);

    if (R->ReadBlock >= 0)
    {
        ReadEEPROM(R, R->ReadBlock, Data, BLOCK_SIZE);
        Count = BLOCK_SIZE;
        R->ReadBlock = -1;
    }
    else if (R->ReplyLength > 0)
    {
        memcpy(Data, R->Reply, R->ReplyLength);
        Count = R->ReplyLength;
        R->ReplyLength = 0;
    }
    else if (R->ErrorMode)
    {
        unsigned Errors = ++R->Samples / 3;
        Data[0] = (Errors >> 7) & 0x0F;
        Data[1] = Errors & 0x7F;
        Count = 2;
    }
    else
    {
        return Done(ERROR_SEM_TIMEOUT);
    }

    if ((DWORD) Count > NumberOfBytesToRead)
        Count = NumberOfBytesToRead;
    memcpy(Buffer, Data, Count);
    if (NumberOfBytesRead != NULL)
        *NumberOfBytesRead = Count;
    return Done(0);
}

BOOL WriteFile(HANDLE hFile, const void *Buffer, DWORD NumberOfBytesToWrite, DWORD *NumberOfBytesWritten,
               void *Overlapped)
{
    (void) Overlapped;
    int Error = 0;
    Radio *R = Open(hFile, &Error);
    if (R == NULL)
        return Fail(Error);
    if (NumberOfBytesWritten != NULL)
        *NumberOfBytesWritten = 0;
    if (!R->Hooked)
        return Done(ERROR_NOT_READY);
    if (R->WriteBlock < 0)
        return Done(ERROR_INVALID_PARAMETER);

    DWORD Count = NumberOfBytesToWrite < BLOCK_SIZE ? NumberOfBytesToWrite : BLOCK_SIZE;
    int File = open(R->Path, O_WRONLY);
    if (File < 0 || pwrite(File, Buffer, Count, R->WriteBlock) != (ssize_t) Count)
        Error = ERROR_DEVICE_NOT_CONNECTED;
    if (File >= 0)
        close(File);
    R->WriteBlock = -1;
    if (Error == 0 && NumberOfBytesWritten != NULL)
        *NumberOfBytesWritten = Count;
    return Done(Error);
}
