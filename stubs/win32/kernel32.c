/*
 * Win32 stand-in, kernel32 part: error messages, module functions, the handle table and the
 * process settings. It is a small replacement for Windows' kernel32.dll written from Privivio's
 * calls, not Windows code.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdlib.h>
#include <string.h>

#include "win32.h"

pthread_mutex_t win32_lock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
pthread_cond_t win32_changed = PTHREAD_COND_INITIALIZER;

size_t u16len(const WCHAR *text)
{
	size_t length = 0;
	while (text[length] != 0)
		length++;
	return length;
}

char *utf8_from_utf16(const WCHAR *text)
{
	size_t length = u16len(text);
	char *result = malloc(length * 3 + 1);
	char *out = result;
	for (size_t i = 0; i < length; i++)
	{
		uint32_t c = text[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < length && text[i + 1] >= 0xDC00 && text[i + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (text[++i] - 0xDC00);
		if (c < 0x80)
			*out++ = (char)c;
		else if (c < 0x800)
		{
			*out++ = (char)(0xC0 | (c >> 6));
			*out++ = (char)(0x80 | (c & 0x3F));
		}
		else if (c < 0x10000)
		{
			*out++ = (char)(0xE0 | (c >> 12));
			*out++ = (char)(0x80 | ((c >> 6) & 0x3F));
			*out++ = (char)(0x80 | (c & 0x3F));
		}
		else
		{
			*out++ = (char)(0xF0 | (c >> 18));
			*out++ = (char)(0x80 | ((c >> 12) & 0x3F));
			*out++ = (char)(0x80 | ((c >> 6) & 0x3F));
			*out++ = (char)(0x80 | (c & 0x3F));
		}
	}
	*out = 0;
	return result;
}

long utf16_from_utf8(const char *text, WCHAR *buffer, size_t capacity)
{
	const unsigned char *in = (const unsigned char *)text;
	size_t count = 0;
	while (*in)
	{
		uint32_t c = *in++;
		int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
		if (extra)
			c &= 0x3F >> extra;
		while (extra-- > 0 && (*in & 0xC0) == 0x80)
			c = (c << 6) | (*in++ & 0x3F);
		if (c >= 0x10000)
		{
			if (count + 2 < capacity)
			{
				buffer[count] = (WCHAR)(0xD800 + ((c - 0x10000) >> 10));
				buffer[count + 1] = (WCHAR)(0xDC00 + ((c - 0x10000) & 0x3FF));
			}
			count += 2;
		}
		else
		{
			if (count + 1 < capacity)
				buffer[count] = (WCHAR)c;
			count++;
		}
	}
	if (count + 1 > capacity)
		return -(long)(count + 1);
	buffer[count] = 0;
	return (long)count;
}

int win32_error_from_errno(int error)
{
	switch (error)
	{
	case ENOENT: return ERROR_FILE_NOT_FOUND;
	case ENOTDIR: return ERROR_PATH_NOT_FOUND;
	case EACCES: case EPERM: case EROFS: case EISDIR: return ERROR_ACCESS_DENIED;
	case EBADF: return ERROR_INVALID_HANDLE;
	case ENOMEM: return ERROR_NOT_ENOUGH_MEMORY;
	case EXDEV: return ERROR_NOT_SAME_DEVICE;
	case EBUSY: case ETXTBSY: return ERROR_SHARING_VIOLATION;
	case EEXIST: return ERROR_ALREADY_EXISTS;
	case ENAMETOOLONG: return ERROR_INVALID_NAME;
	case ENOTEMPTY: return ERROR_DIR_NOT_EMPTY;
	default: return ERROR_INVALID_PARAMETER;
	}
}

/* The stand-in's own words for the codes that it sets. */
static const struct { LONG code; const char *text; } messages[] =
{
	{ ERROR_SUCCESS, "The operation succeeded." },
	{ ERROR_INVALID_FUNCTION, "The function is not known." },
	{ ERROR_FILE_NOT_FOUND, "The file does not exist." },
	{ ERROR_PATH_NOT_FOUND, "The path does not exist." },
	{ ERROR_ACCESS_DENIED, "Access is refused." },
	{ ERROR_INVALID_HANDLE, "The handle is not valid." },
	{ ERROR_NOT_ENOUGH_MEMORY, "There is not enough memory." },
	{ ERROR_NOT_SAME_DEVICE, "The file cannot move to another device." },
	{ ERROR_NO_MORE_FILES, "No more files match." },
	{ ERROR_SHARING_VIOLATION, "The file is in use." },
	{ ERROR_BAD_NETPATH, "The machine cannot be reached." },
	{ ERROR_FILE_EXISTS, "The file already exists." },
	{ ERROR_INVALID_PARAMETER, "A parameter is not valid." },
	{ ERROR_INSUFFICIENT_BUFFER, "The buffer is too small." },
	{ ERROR_INVALID_NAME, "The name is not valid." },
	{ ERROR_PROC_NOT_FOUND, "The procedure does not exist." },
	{ ERROR_DIR_NOT_EMPTY, "The directory is not empty." },
	{ ERROR_ALREADY_EXISTS, "The file or directory already exists." },
	{ ERROR_MORE_DATA, "More data is available." },
	{ WAIT_TIMEOUT, "The wait timed out." },
	{ ERROR_NO_MORE_ITEMS, "No more items are available." },
	{ ERROR_DIRECTORY, "The name is not a directory." },
	{ ERROR_MR_MID_NOT_FOUND, "No message is known for code %1." },
	{ ERROR_KEY_DELETED, "The registry key has been deleted." },
	{ ERROR_REQUEST_ABORTED, "The request was cancelled." },
	{ ERROR_UNSUPPORTED_TYPE, "The value has a type that was not asked for." },
	{ ERROR_INVALID_TRANSACTION, "The transaction handle is not valid." },
	{ ERROR_TRANSACTION_NOT_ACTIVE, "The transaction is not active." },
	{ ERROR_TRANSACTION_REQUEST_NOT_VALID, "The request does not fit the transaction's state." },
	{ ERROR_TRANSACTION_NOT_REQUESTED, "The enlistment was not asked for that answer." },
	{ ERROR_TRANSACTION_ALREADY_ABORTED, "The transaction has already been rolled back." },
	{ ERROR_TRANSACTION_ALREADY_COMMITTED, "The transaction has already been committed." },
	{ ERROR_TRANSACTION_NOT_FOUND, "The transaction does not exist." },
	{ ERROR_RESOURCEMANAGER_NOT_FOUND, "The resource manager does not exist." },
	{ ERROR_ENLISTMENT_NOT_FOUND, "The enlistment does not exist." },
	{ ERROR_TRANSACTIONMANAGER_NOT_FOUND, "The transaction manager does not exist." },
	{ E_INVALIDARG, "An argument is not valid." },
};

#define FORMAT_MESSAGE_IGNORE_INSERTS 0x00000200
#define FORMAT_MESSAGE_FROM_SYSTEM 0x00001000

/* Only system messages are known; the language is not looked at, every message is English.
   Inserts such as %1 stand as they are under FORMAT_MESSAGE_IGNORE_INSERTS; the stand-in fills
   none from arguments, so without that flag a message that has them fails. */
API DWORD FormatMessageW(DWORD flags, const void *source, DWORD messageId, DWORD languageId, WCHAR *buffer, DWORD size, void *arguments)
{
	(void)source; (void)languageId; (void)arguments;
	if ((flags & FORMAT_MESSAGE_FROM_SYSTEM) == 0 || buffer == NULL)
		return (DWORD)fail(ERROR_INVALID_PARAMETER);
	for (size_t i = 0; i < sizeof messages / sizeof messages[0]; i++)
	{
		if ((DWORD)messages[i].code != messageId)
			continue;
		if ((flags & FORMAT_MESSAGE_IGNORE_INSERTS) == 0 && strchr(messages[i].text, '%'))
			return (DWORD)fail(ERROR_INVALID_PARAMETER);
		long written = utf16_from_utf8(messages[i].text, buffer, size);
		if (written < 0)
			return (DWORD)fail(ERROR_INSUFFICIENT_BUFFER);
		return (DWORD)written;
	}
	return (DWORD)fail(ERROR_MR_MID_NOT_FOUND);
}

/* The module handle is one that the caller loaded (dlopen, NativeLibrary.Load). */
API void *GetProcAddress(void *module, const char *name)
{
	void *address = dlsym(module, name);
	if (address == NULL)
		errno = ERROR_PROC_NOT_FOUND;
	return address;
}

/* The handle table: handle values are small multiples of four, never zero or -1. */
static struct { enum handle_kind kind; void *object; void (*release)(void *); } *handles;
static size_t handle_capacity;

HANDLE handle_new(enum handle_kind kind, void *object, void (*release)(void *))
{
	pthread_mutex_lock(&win32_lock);
	size_t index = 0;
	while (index < handle_capacity && handles[index].kind != HANDLE_FREE)
		index++;
	if (index == handle_capacity)
	{
		size_t capacity = handle_capacity ? handle_capacity * 2 : 64;
		handles = realloc(handles, capacity * sizeof *handles);
		memset(handles + handle_capacity, 0, (capacity - handle_capacity) * sizeof *handles);
		handle_capacity = capacity;
	}
	handles[index].kind = kind;
	handles[index].object = object;
	handles[index].release = release;
	pthread_mutex_unlock(&win32_lock);
	return (HANDLE)(uintptr_t)((index + 1) * 4);
}

static long handle_index(HANDLE handle)
{
	uintptr_t value = (uintptr_t)handle;
	if (value == 0 || value % 4 != 0 || value / 4 > handle_capacity || handles[value / 4 - 1].kind == HANDLE_FREE)
		return -1;
	return (long)(value / 4 - 1);
}

/* Returns the object of a handle of the given kind, or NULL with ERROR_INVALID_HANDLE. */
void *handle_get(HANDLE handle, enum handle_kind kind)
{
	pthread_mutex_lock(&win32_lock);
	long index = handle_index(handle);
	void *object = (index >= 0 && handles[index].kind == kind) ? handles[index].object : NULL;
	pthread_mutex_unlock(&win32_lock);
	if (object == NULL)
		errno = ERROR_INVALID_HANDLE;
	return object;
}

/* Closes a handle of the given kind, or of any kind for HANDLE_FREE. */
BOOL handle_close(HANDLE handle, enum handle_kind kind)
{
	pthread_mutex_lock(&win32_lock);
	long index = handle_index(handle);
	if (index < 0 || (kind != HANDLE_FREE && handles[index].kind != kind))
	{
		pthread_mutex_unlock(&win32_lock);
		return fail(ERROR_INVALID_HANDLE);
	}
	void *object = handles[index].object;
	void (*release)(void *) = handles[index].release;
	handles[index].kind = HANDLE_FREE;
	if (release)
		release(object);
	pthread_mutex_unlock(&win32_lock);
	return TRUE;
}

API BOOL CloseHandle(HANDLE handle)
{
	return handle_close(handle, HANDLE_FREE);
}

static DWORD error_mode;

API DWORD SetErrorMode(DWORD mode)
{
	pthread_mutex_lock(&win32_lock);
	DWORD previous = error_mode;
	error_mode = mode;
	pthread_mutex_unlock(&win32_lock);
	return previous;
}

/* What the process registered for its restart; nothing restarts a process here. */
#define RESTART_MAX_CMD_LINE 1024
static WCHAR restart_command_line[RESTART_MAX_CMD_LINE + 1];
static DWORD restart_flags;

API LONG RegisterApplicationRestart(const WCHAR *commandLine, DWORD flags)
{
	size_t length = commandLine ? u16len(commandLine) : 0;
	if (length > RESTART_MAX_CMD_LINE)
		return E_INVALIDARG;
	pthread_mutex_lock(&win32_lock);
	memcpy(restart_command_line, commandLine ? commandLine : (const WCHAR *)u"", (length + 1) * sizeof(WCHAR));
	restart_flags = flags;
	pthread_mutex_unlock(&win32_lock);
	return 0;
}

API LONG UnregisterApplicationRestart(void)
{
	pthread_mutex_lock(&win32_lock);
	restart_command_line[0] = 0;
	restart_flags = 0;
	pthread_mutex_unlock(&win32_lock);
	return 0;
}
