/*
 * Win32 stand-in: shared declarations of the small replacement for Windows' kernel32, advapi32
 * and ktmw32 that lets Privivio run on Linux. It is not Windows code; it is written from the
 * calls that Privivio's NativeMethods classes make.
 */
#ifndef WIN32_STAND_IN_H
#define WIN32_STAND_IN_H

#include <errno.h>
#include <pthread.h>
#include <stddef.h>
#include <stdint.h>

#define API __attribute__((visibility("default")))

typedef int32_t BOOL;
typedef uint32_t DWORD;
typedef int32_t LONG;
typedef uint16_t WCHAR;
typedef void *HANDLE;

#define TRUE 1
#define FALSE 0
#define INVALID_HANDLE_VALUE ((HANDLE)(intptr_t)-1)

/* Win32 error codes that the stand-in sets. */
#define ERROR_SUCCESS 0
#define ERROR_INVALID_FUNCTION 1
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_PATH_NOT_FOUND 3
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_NOT_SAME_DEVICE 17
#define ERROR_NO_MORE_FILES 18
#define ERROR_SHARING_VIOLATION 32
#define ERROR_BAD_NETPATH 53
#define ERROR_FILE_EXISTS 80
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_INVALID_NAME 123
#define ERROR_PROC_NOT_FOUND 127
#define ERROR_DIR_NOT_EMPTY 145
#define ERROR_ALREADY_EXISTS 183
#define ERROR_MORE_DATA 234
#define WAIT_TIMEOUT 258
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_DIRECTORY 267
#define ERROR_MR_MID_NOT_FOUND 317
#define ERROR_KEY_DELETED 1018
#define ERROR_REQUEST_ABORTED 1235
#define ERROR_UNSUPPORTED_TYPE 1630
#define ERROR_INVALID_TRANSACTION 6700
#define ERROR_TRANSACTION_NOT_ACTIVE 6701
#define ERROR_TRANSACTION_REQUEST_NOT_VALID 6702
#define ERROR_TRANSACTION_NOT_REQUESTED 6703
#define ERROR_TRANSACTION_ALREADY_ABORTED 6704
#define ERROR_TRANSACTION_ALREADY_COMMITTED 6705
#define ERROR_TRANSACTION_NOT_FOUND 6715
#define ERROR_RESOURCEMANAGER_NOT_FOUND 6716
#define ERROR_ENLISTMENT_NOT_FOUND 6717
#define ERROR_TRANSACTIONMANAGER_NOT_FOUND 6718
#define E_INVALIDARG ((LONG)0x80070057)

/* Sets the thread's last error, which .NET reads back as Marshal.GetLastWin32Error. */
static inline BOOL fail(int code)
{
	errno = code;
	return FALSE;
}

/* Maps a Linux errno value to the nearest Win32 error code. */
int win32_error_from_errno(int error);

/* UTF-16 helpers; the returned strings are malloc'd and freed by the caller. */
size_t u16len(const WCHAR *text);
char *utf8_from_utf16(const WCHAR *text);
/* Writes text as UTF-16 into buffer (capacity in characters, null included); returns the
   characters written without the null, or -needed when the buffer is too small. */
long utf16_from_utf8(const char *text, WCHAR *buffer, size_t capacity);

/* One lock guards all of the stand-in's state; waiting calls sleep on its condition. */
extern pthread_mutex_t win32_lock;
extern pthread_cond_t win32_changed;

/* The handle table shared by every kind of object that CloseHandle or RegCloseKey closes. */
enum handle_kind { HANDLE_FREE, HANDLE_REGISTRY_KEY, HANDLE_TRANSACTION, HANDLE_TRANSACTION_MANAGER, HANDLE_RESOURCE_MANAGER, HANDLE_ENLISTMENT,
	HANDLE_FILE_SEARCH, HANDLE_VOLUME_SEARCH, HANDLE_MOUNT_POINT_SEARCH };
/* Transactions (ktmw32.c), as the registry and the transacted file calls use them: acquire takes
   a reference that release gives back; the others expect the lock held. */
void *transaction_acquire(HANDLE handle);
void transaction_release(void *transaction);
BOOL transaction_is_active(void *transaction);
void transaction_record(void *transaction, void (*undo)(void *), void (*forget)(void *), void *data);
/* For the FSCTL listings: the transaction's id (16 bytes) and TxF state (1 active, 2 prepared,
   3 not active), the active transactions in turn, one found by id, and its undo records of one
   kind from the newest on. */
void transaction_id(void *transaction, void *id);
/* The milliseconds since the transaction was created. */
int64_t transaction_age(void *transaction);
/* files.c: called under the lock as a transaction commits, before its undo records are
   forgotten, to count the commit on each volume that it changed (enlisted: with enlistments). */
void files_committed(void *transaction, BOOL enlisted);
int transaction_state(void *transaction);
void *transaction_next(void *transaction);
void *transaction_find(const void *id);
void *transaction_undo_data(void *transaction, void **cursor, void (*undo)(void *));

HANDLE handle_new(enum handle_kind kind, void *object, void (*release)(void *));
void *handle_get(HANDLE handle, enum handle_kind kind);
BOOL handle_close(HANDLE handle, enum handle_kind kind);

#endif
