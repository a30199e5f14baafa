/*
 * Win32 stand-in, kernel32 file part: directories, files, attributes, links, searches, copies,
 * moves and volumes on this machine's file system, and Transactional NTFS over it: a transacted
 * call acts at once and records in its transaction how to undo itself. It is a small replacement
 * for Windows' kernel32.dll written from Privivio's calls, not Windows code.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <fcntl.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <sys/sysmacros.h>
#include <time.h>
#include <unistd.h>

#include "win32.h"

#define GENERIC_READ 0x80000000u
#define GENERIC_WRITE 0x40000000u
#define GENERIC_ALL 0x10000000u
#define FILE_ATTRIBUTE_READONLY 0x01
#define FILE_ATTRIBUTE_HIDDEN 0x02
#define FILE_ATTRIBUTE_DIRECTORY 0x10
#define FILE_ATTRIBUTE_NORMAL 0x80
#define FILE_ATTRIBUTE_REPARSE_POINT 0x400
#define FILE_FLAG_BACKUP_SEMANTICS 0x02000000
#define FILE_FLAG_DELETE_ON_CLOSE 0x04000000
#define COPY_FILE_FAIL_IF_EXISTS 0x1
#define MOVEFILE_REPLACE_EXISTING 0x1
#define MOVEFILE_COPY_ALLOWED 0x2
#define PROGRESS_CONTINUE 0
#define PROGRESS_CANCEL 1
#define PROGRESS_STOP 2
#define PROGRESS_QUIET 3
#define MINIVERSION_LATEST 0xFFFF

typedef DWORD (*progress_routine)(int64_t totalSize, int64_t totalTransferred, int64_t streamSize, int64_t streamTransferred, DWORD streamNumber,
	DWORD reason, HANDLE source, HANDLE destination, void *data);

/* WIN32_FILE_ATTRIBUTE_DATA, and WIN32_FIND_DATAW after it. */
typedef struct { DWORD low, high; } FILETIME;

struct attribute_data
{
	DWORD attributes;
	FILETIME creation, access, write;
	DWORD sizeHigh, sizeLow;
};

struct find_data
{
	struct attribute_data info;
	DWORD reserved0, reserved1;
	WCHAR name[260];
	WCHAR alternate[14];
};

/* Sets the last error from errno; a missing parent folder is ERROR_PATH_NOT_FOUND. */
static BOOL fail_path(const char *path)
{
	int error = errno;
	if (error == ENOENT)
	{
		char *copy = strdup(path);
		char *slash = strrchr(copy, '/');
		struct stat status;
		if (slash && slash != copy)
			*slash = 0;
		BOOL parent = slash == NULL || slash == copy || stat(copy, &status) == 0;
		free(copy);
		return fail(parent ? ERROR_FILE_NOT_FOUND : ERROR_PATH_NOT_FOUND);
	}
	return fail(win32_error_from_errno(error));
}

static FILETIME filetime(int64_t seconds, uint32_t nanoseconds)
{
	uint64_t value = (uint64_t)seconds * 10000000 + nanoseconds / 100 + 116444736000000000ULL;
	return (FILETIME){ (DWORD)value, (DWORD)(value >> 32) };
}

/* Attributes from the file's mode: no write bit is ReadOnly, a leading dot Hidden. */
static BOOL fill_attributes(const char *path, struct attribute_data *data)
{
	struct statx status;
	if (statx(AT_FDCWD, path, AT_SYMLINK_NOFOLLOW, STATX_BASIC_STATS | STATX_BTIME, &status) != 0)
		return fail_path(path);
	const char *name = strrchr(path, '/') ? strrchr(path, '/') + 1 : path;
	DWORD attributes = 0;
	if (S_ISDIR(status.stx_mode))
		attributes |= FILE_ATTRIBUTE_DIRECTORY;
	if (S_ISLNK(status.stx_mode))
	{
		struct stat target;
		attributes |= FILE_ATTRIBUTE_REPARSE_POINT;
		if (stat(path, &target) == 0 && S_ISDIR(target.st_mode))
			attributes |= FILE_ATTRIBUTE_DIRECTORY;
	}
	else if ((status.stx_mode & S_IWUSR) == 0)
		attributes |= FILE_ATTRIBUTE_READONLY;
	if (name[0] == '.' && strcmp(name, ".") != 0 && strcmp(name, "..") != 0)
		attributes |= FILE_ATTRIBUTE_HIDDEN;
	data->attributes = attributes ? attributes : FILE_ATTRIBUTE_NORMAL;
	struct statx_timestamp born = (status.stx_mask & STATX_BTIME) ? status.stx_btime : status.stx_ctime;
	data->creation = filetime(born.tv_sec, born.tv_nsec);
	data->access = filetime(status.stx_atime.tv_sec, status.stx_atime.tv_nsec);
	data->write = filetime(status.stx_mtime.tv_sec, status.stx_mtime.tv_nsec);
	uint64_t size = S_ISDIR(status.stx_mode) || S_ISLNK(status.stx_mode) ? 0 : status.stx_size;
	data->sizeHigh = (DWORD)(size >> 32);
	data->sizeLow = (DWORD)size;
	return TRUE;
}

static BOOL read_all(int file, uint8_t **content, size_t *size)
{
	struct stat status;
	if (fstat(file, &status) != 0)
		return FALSE;
	*size = (size_t)status.st_size;
	*content = malloc(*size ? *size : 1);
	size_t done = 0;
	while (done < *size)
	{
		ssize_t count = pread(file, *content + done, *size - done, (off_t)done);
		if (count <= 0)
			break;
		done += (size_t)count;
	}
	*size = done;
	return TRUE;
}

static BOOL write_all(int file, const uint8_t *content, size_t size)
{
	size_t done = 0;
	while (done < size)
	{
		ssize_t count = write(file, content + done, size - done);
		if (count <= 0)
			return FALSE;
		done += (size_t)count;
	}
	return TRUE;
}

/* ---- Transactional NTFS: undo records ---- */

enum file_change { CREATED_FILE, CREATED_DIRECTORY, DELETED_FILE, DELETED_DIRECTORY, DELETED_LINK, CHANGED_FILE, CHANGED_MODE, MOVED, MINIVERSION };

struct file_undo
{
	enum file_change change;
	char *path;
	char *from;		/* MOVED: where the file was; DELETED_LINK: the link's target */
	dev_t device;
	mode_t mode;
	uint8_t *content;
	size_t size;
	int number;		/* MINIVERSION: its number */
};

static void forget_file(void *data)
{
	struct file_undo *undo = data;
	free(undo->path);
	free(undo->from);
	free(undo->content);
	free(undo);
}

static void restore_content(const char *path, const struct file_undo *undo)
{
	int file = open(path, O_WRONLY | O_CREAT | O_TRUNC, 0600);
	if (file >= 0)
	{
		write_all(file, undo->content, undo->size);
		fchmod(file, undo->mode);
		close(file);
	}
}

static void undo_file(void *data)
{
	struct file_undo *undo = data;
	switch (undo->change)
	{
	case CREATED_FILE: unlink(undo->path); break;
	case CREATED_DIRECTORY: rmdir(undo->path); break;
	case DELETED_DIRECTORY: mkdir(undo->path, undo->mode); break;
	case DELETED_FILE: case CHANGED_FILE: restore_content(undo->path, undo); break;
	case CHANGED_MODE: chmod(undo->path, undo->mode); break;
	case MOVED: rename(undo->path, undo->from); break;
	case DELETED_LINK: symlink(undo->from, undo->path); break;
	case MINIVERSION: break;
	}
	forget_file(data);
}

/* The full path, with "." and ".." taken away by name, as GetFullPathName does. */
static char *absolute(const char *path)
{
	char *directory = path[0] == '/' ? strdup("") : getcwd(NULL, 0);
	char *result = malloc(strlen(directory) + strlen(path) + 3);
	sprintf(result, "%s/%s", directory, path);
	free(directory);
	char *out = result;
	for (char *in = result; *in; )
	{
		while (*in == '/')
			in++;
		size_t size = strcspn(in, "/");
		if (size == 2 && in[0] == '.' && in[1] == '.')
			while (out > result && *--out != '/')
				;
		else if (size > 0 && !(size == 1 && in[0] == '.'))
		{
			*out++ = '/';
			memmove(out, in, size);
			out += size;
		}
		in += size;
	}
	if (out == result)
		*out++ = '/';
	*out = 0;
	return result;
}

static dev_t device_of(const char *path)
{
	struct stat status;
	char *copy = strdup(path);
	while (lstat(copy, &status) != 0 && strrchr(copy, '/') && strrchr(copy, '/') != copy)
		*strrchr(copy, '/') = 0;
	free(copy);
	return status.st_dev;
}

/* Records a change; a file's content and mode are kept for the changes that need them. */
static struct file_undo *record(void *transaction, enum file_change change, const char *path, const char *from)
{
	if (transaction == NULL)
		return NULL;
	struct file_undo *undo = calloc(1, sizeof *undo);
	struct stat status;
	undo->change = change;
	undo->path = absolute(path);
	undo->from = from ? absolute(from) : NULL;
	undo->device = device_of(undo->path);
	if (lstat(path, &status) == 0)
		undo->mode = status.st_mode & 07777;
	if (change == DELETED_FILE || change == CHANGED_FILE)
	{
		int file = open(path, O_RDONLY);
		if (file >= 0)
		{
			read_all(file, &undo->content, &undo->size);
			close(file);
		}
	}
	transaction_record(transaction, undo_file, forget_file, undo);
	return undo;
}

/* Finds a file's oldest record in a transaction, or its newest miniversion of a number. */
static struct file_undo *find_record(void *transaction, const char *path, int number)
{
	void *cursor = NULL;
	struct file_undo *undo, *found = NULL;
	while ((undo = transaction_undo_data(transaction, &cursor, undo_file)) != NULL)
	{
		if (strcmp(undo->path, path) != 0 || (number != 0) != (undo->change == MINIVERSION))
			continue;
		if (number == 0 || undo->number == number)
			found = undo;
		if (number > 0 && found)
			break;
	}
	return found;
}

static BOOL done_transaction(void *transaction, BOOL result)
{
	int error = errno;
	pthread_mutex_unlock(&win32_lock);
	transaction_release(transaction);
	errno = error;
	return result;
}

/* Takes a transaction handle; NULL with the last error set when it cannot be used. */
static void *use_transaction(HANDLE handle)
{
	void *transaction = transaction_acquire(handle);
	if (transaction == NULL)
		return (handle == NULL ? errno = ERROR_INVALID_TRANSACTION : 0), NULL;
	pthread_mutex_lock(&win32_lock);
	if (!transaction_is_active(transaction))
		return done_transaction(transaction, FALSE), NULL;
	return transaction;
}

/* ---- Directories ---- */

static BOOL create_directory(const WCHAR *templatePath, const WCHAR *path, void *transaction)
{
	char *name = utf8_from_utf16(path);
	struct stat status;
	mode_t mode = 0777;
	if (templatePath)
	{
		char *template_name = utf8_from_utf16(templatePath);
		int found = stat(template_name, &status);
		free(template_name);
		if (found != 0)
		{
			free(name);
			return fail(ERROR_PATH_NOT_FOUND);
		}
		mode = status.st_mode & 07777;
	}
	BOOL result = mkdir(name, mode) == 0 ? TRUE : fail_path(name);
	if (result && templatePath)
		chmod(name, mode);
	if (result)
		record(transaction, CREATED_DIRECTORY, name, NULL);
	free(name);
	return result;
}

API BOOL CreateDirectoryExW(const WCHAR *templatePath, const WCHAR *path, void *security)
{
	(void)security;
	return create_directory(templatePath, path, NULL);
}

API BOOL CreateDirectoryTransactedW(const WCHAR *templatePath, const WCHAR *path, void *security, HANDLE transactionHandle)
{
	(void)security;
	void *transaction = use_transaction(transactionHandle);
	return transaction ? done_transaction(transaction, create_directory(templatePath, path, transaction)) : FALSE;
}

static BOOL remove_directory(const WCHAR *path, void *transaction)
{
	char *name = utf8_from_utf16(path);
	struct stat status;
	BOOL result = lstat(name, &status) == 0 ? TRUE : fail_path(name);
	if (result && !S_ISDIR(status.st_mode))
		result = fail(ERROR_DIRECTORY);
	if (result && rmdir(name) != 0)
		result = fail_path(name);
	else if (result && transaction)
		record(transaction, DELETED_DIRECTORY, name, NULL)->mode = status.st_mode & 07777;
	free(name);
	return result;
}

API BOOL RemoveDirectoryW(const WCHAR *path)
{
	return remove_directory(path, NULL);
}

API BOOL RemoveDirectoryTransactedW(const WCHAR *path, HANDLE transactionHandle)
{
	void *transaction = use_transaction(transactionHandle);
	return transaction ? done_transaction(transaction, remove_directory(path, transaction)) : FALSE;
}

/* ---- Files ---- */

/* Transacted file handles, for the FSCTLs: the descriptor, its file and its transaction's id.
   .NET closes descriptors itself, so an entry counts only while the file behind it matches. */
struct transacted_file
{
	int descriptor;
	dev_t device;
	ino_t inode;
	uint8_t transaction[16];
	char *path;
};
static struct transacted_file *transacted_files;
static size_t transacted_count;

static void remember_file(int descriptor, void *transaction, const char *path)
{
	struct stat status;
	fstat(descriptor, &status);
	size_t index = 0;
	while (index < transacted_count && transacted_files[index].descriptor != descriptor)
		index++;
	if (index == transacted_count)
		transacted_files = realloc(transacted_files, ++transacted_count * sizeof *transacted_files);
	else
		free(transacted_files[index].path);
	transacted_files[index].descriptor = descriptor;
	transacted_files[index].device = status.st_dev;
	transacted_files[index].inode = status.st_ino;
	transaction_id(transaction, transacted_files[index].transaction);
	transacted_files[index].path = absolute(path);
}

static struct transacted_file *find_file(int descriptor)
{
	struct stat status;
	if (fstat(descriptor, &status) != 0)
		return NULL;
	for (size_t i = 0; i < transacted_count; i++)
		if (transacted_files[i].descriptor == descriptor && transacted_files[i].device == status.st_dev && transacted_files[i].inode == status.st_ino)
			return &transacted_files[i];
	return NULL;
}

/* A read-only descriptor over content held in memory: a miniversion or the committed view. */
static HANDLE open_content(const uint8_t *content, size_t size)
{
	char path[64];
	int file = memfd_create("miniversion", 0);
	if (file < 0 || !write_all(file, content, size))
		return (errno = ERROR_NOT_ENOUGH_MEMORY, INVALID_HANDLE_VALUE);
	snprintf(path, sizeof path, "/proc/self/fd/%d", file);
	int view = open(path, O_RDONLY);
	close(file);
	return view < 0 ? (errno = ERROR_NOT_ENOUGH_MEMORY, INVALID_HANDLE_VALUE) : (HANDLE)(intptr_t)view;
}

/* The creation disposition is the FileMode value: CreateNew 1, Create 2, Open 3,
   OpenOrCreate 4 and Truncate 5; as on Windows, there is no Append (6). */
static HANDLE create_file(const WCHAR *path, DWORD access, DWORD disposition, DWORD flags, void *transaction)
{
	static const int creation[6] = { -1, O_CREAT | O_EXCL, O_CREAT | O_TRUNC, 0, O_CREAT, O_TRUNC };
	if (disposition < 1 || disposition > 5)
		return (errno = ERROR_INVALID_PARAMETER, INVALID_HANDLE_VALUE);
	char *name = utf8_from_utf16(path);
	struct stat status;
	BOOL exists = stat(name, &status) == 0;
	BOOL writes = (access & (GENERIC_WRITE | GENERIC_ALL)) != 0;
	int mode = (access & GENERIC_ALL) || ((access & GENERIC_READ) && writes) ? O_RDWR : writes ? O_WRONLY : O_RDONLY;
	HANDLE result = INVALID_HANDLE_VALUE;
	if (exists && S_ISDIR(status.st_mode))
	{
		if ((flags & FILE_FLAG_BACKUP_SEMANTICS) == 0 || disposition == 1 || disposition == 2)
			errno = disposition == 1 ? ERROR_FILE_EXISTS : ERROR_ACCESS_DENIED;
		else
		{
			int file = open(name, O_RDONLY | O_DIRECTORY);
			result = file < 0 ? (fail_path(name), INVALID_HANDLE_VALUE) : (HANDLE)(intptr_t)file;
		}
		free(name);
		return result;
	}
	if (exists && disposition == 1)
		errno = ERROR_FILE_EXISTS;
	else if (exists && writes && (status.st_mode & S_IWUSR) == 0)
		errno = ERROR_ACCESS_DENIED;
	else if (!exists && disposition == 5)
		errno = ERROR_FILE_NOT_FOUND;
	else
	{
		if (transaction && exists && (writes || (creation[disposition] & O_TRUNC) || (flags & FILE_FLAG_DELETE_ON_CLOSE)))
			record(transaction, CHANGED_FILE, name, NULL);
		int file = open(name, mode | creation[disposition] | O_CLOEXEC, (flags & FILE_ATTRIBUTE_READONLY) ? 0444 : 0666);
		if (file < 0)
			fail_path(name);
		else
		{
			if (!exists)
				record(transaction, CREATED_FILE, name, NULL);
			/* .NET closes the descriptor itself: the name goes now, the data when it closes. */
			if (flags & FILE_FLAG_DELETE_ON_CLOSE)
				unlink(name);
			if (transaction)
				remember_file(file, transaction, name);
			result = (HANDLE)(intptr_t)file;
			errno = exists && (disposition == 2 || disposition == 4) ? ERROR_ALREADY_EXISTS : 0;
		}
	}
	free(name);
	return result;
}

API HANDLE CreateFileW(const WCHAR *path, DWORD access, DWORD share, void *security, DWORD disposition, DWORD flags, HANDLE templateFile)
{
	(void)share; (void)security; (void)templateFile;
	return create_file(path, access, disposition, flags, NULL);
}

/* The miniversion Latest is the transaction's own view; 0 is the committed view, from before
   the transaction; any other number is a snapshot that FSCTL_TXFS_CREATE_MINIVERSION made. */
API HANDLE CreateFileTransactedW(const WCHAR *path, DWORD access, DWORD share, void *security, DWORD disposition, DWORD flags, HANDLE templateFile, HANDLE transactionHandle,
	const uint16_t *miniVersion, void *extended)
{
	(void)share; (void)security; (void)templateFile; (void)extended;
	void *transaction = use_transaction(transactionHandle);
	if (transaction == NULL)
		return INVALID_HANDLE_VALUE;
	if (miniVersion == NULL || *miniVersion == MINIVERSION_LATEST || *miniVersion == 0xFFFE)
	{
		HANDLE handle = create_file(path, access, disposition, flags, transaction);
		done_transaction(transaction, TRUE);
		return handle;
	}
	char *relative = utf8_from_utf16(path);
	char *name = absolute(relative);
	free(relative);
	HANDLE handle = INVALID_HANDLE_VALUE;
	struct file_undo *found = find_record(transaction, name, *miniVersion);
	if (*miniVersion == 0 && found && found->change == CREATED_FILE)
		errno = ERROR_FILE_NOT_FOUND;
	else if (found && (found->change == CHANGED_FILE || found->change == DELETED_FILE || found->change == MINIVERSION))
		handle = open_content(found->content, found->size);
	else if (*miniVersion == 0)
	{
		int file = open(name, O_RDONLY | O_CLOEXEC);
		handle = file < 0 ? (fail_path(name), INVALID_HANDLE_VALUE) : (HANDLE)(intptr_t)file;
	}
	else
		errno = ERROR_INVALID_PARAMETER;
	free(name);
	done_transaction(transaction, TRUE);
	return handle;
}

static BOOL delete_file(const WCHAR *path, void *transaction)
{
	char *name = utf8_from_utf16(path);
	struct stat status;
	BOOL result = lstat(name, &status) == 0 ? TRUE : fail_path(name);
	if (result && (S_ISDIR(status.st_mode) || (!S_ISLNK(status.st_mode) && (status.st_mode & S_IWUSR) == 0)))
		result = fail(ERROR_ACCESS_DENIED);
	if (result && S_ISLNK(status.st_mode) && transaction)
	{
		char target[4096] = "";
		ssize_t length = readlink(name, target, sizeof target - 1);
		target[length > 0 ? length : 0] = 0;
		record(transaction, DELETED_LINK, name, NULL)->from = strdup(target);
	}
	else if (result)
		record(transaction, DELETED_FILE, name, NULL);
	if (result && unlink(name) != 0)
		result = fail_path(name);
	free(name);
	return result;
}

API BOOL DeleteFileW(const WCHAR *path)
{
	return delete_file(path, NULL);
}

API BOOL DeleteFileTransactedW(const WCHAR *path, HANDLE transactionHandle)
{
	void *transaction = use_transaction(transactionHandle);
	return transaction ? done_transaction(transaction, delete_file(path, transaction)) : FALSE;
}

/* Copies in chunks; the routine hears of the stream's start and of each chunk. Cancel removes
   the copy, Stop keeps what was copied; both end with ERROR_REQUEST_ABORTED. */
static BOOL copy_file(const char *from, const char *to, progress_routine routine, void *data, const BOOL *cancel, BOOL failIfExists, void *transaction)
{
	struct stat status;
	int source = open(from, O_RDONLY | O_CLOEXEC);
	if (source < 0)
		return fail_path(from);
	fstat(source, &status);
	if (S_ISDIR(status.st_mode))
	{
		close(source);
		return fail(ERROR_ACCESS_DENIED);
	}
	struct stat existing;
	BOOL exists = stat(to, &existing) == 0;
	if (exists && (failIfExists || (existing.st_mode & S_IWUSR) == 0))
	{
		close(source);
		return fail(failIfExists ? ERROR_FILE_EXISTS : ERROR_ACCESS_DENIED);
	}
	record(transaction, exists ? CHANGED_FILE : CREATED_FILE, to, NULL);
	int target = open(to, O_WRONLY | O_CREAT | O_TRUNC | O_CLOEXEC, 0600);
	if (target < 0)
	{
		close(source);
		return fail_path(to);
	}
	int64_t total = status.st_size, copied = 0;
	DWORD answer = routine ? routine(total, 0, total, 0, 1, 1, (HANDLE)(intptr_t)source, (HANDLE)(intptr_t)target, data) : PROGRESS_CONTINUE;
	uint8_t buffer[65536];
	BOOL result = TRUE;
	while (result && answer != PROGRESS_CANCEL && answer != PROGRESS_STOP && !(cancel && *cancel))
	{
		ssize_t count = read(source, buffer, sizeof buffer);
		if (count == 0)
			break;
		if (count < 0 || !write_all(target, buffer, (size_t)count))
			result = fail(win32_error_from_errno(errno));
		copied += count;
		if (result && routine && answer != PROGRESS_QUIET)
			answer = routine(total, copied, total, copied, 1, 0, (HANDLE)(intptr_t)source, (HANDLE)(intptr_t)target, data);
	}
	if (result && (answer == PROGRESS_CANCEL || answer == PROGRESS_STOP || (cancel && *cancel)))
		result = fail(ERROR_REQUEST_ABORTED);
	if (result)
	{
		struct timespec times[2] = { status.st_atim, status.st_mtim };
		fchmod(target, status.st_mode & 07777);
		futimens(target, times);
	}
	close(target);
	close(source);
	if (!result && answer != PROGRESS_STOP)
		unlink(to);
	return result;
}

static BOOL copy_file_w(const WCHAR *existingPath, const WCHAR *newPath, void *routine, void *data, const BOOL *cancel, DWORD flags, void *transaction)
{
	char *from = utf8_from_utf16(existingPath), *to = utf8_from_utf16(newPath);
	BOOL result = copy_file(from, to, routine, data, cancel, (flags & COPY_FILE_FAIL_IF_EXISTS) != 0, transaction);
	free(from);
	free(to);
	return result;
}

API BOOL CopyFileExW(const WCHAR *existingPath, const WCHAR *newPath, void *routine, void *data, const BOOL *cancel, DWORD flags)
{
	return copy_file_w(existingPath, newPath, routine, data, cancel, flags, NULL);
}

API BOOL CopyFileTransactedW(const WCHAR *existingPath, const WCHAR *newPath, void *routine, void *data, const BOOL *cancel, DWORD flags, HANDLE transactionHandle)
{
	void *transaction = use_transaction(transactionHandle);
	return transaction ? done_transaction(transaction, copy_file_w(existingPath, newPath, routine, data, cancel, flags, transaction)) : FALSE;
}

/* A move renames; to another volume it copies and deletes, if the flags allow it. */
static BOOL move_file(const WCHAR *existingPath, const WCHAR *newPath, void *routine, void *data, DWORD flags, void *transaction)
{
	char *from = utf8_from_utf16(existingPath), *to = utf8_from_utf16(newPath);
	struct stat status;
	BOOL result = lstat(from, &status) == 0 ? TRUE : fail_path(from);
	if (result && (flags & MOVEFILE_REPLACE_EXISTING) == 0 && lstat(to, &status) == 0)
		result = fail(ERROR_ALREADY_EXISTS);
	else if (result && transaction && lstat(to, &status) == 0)
		record(transaction, CHANGED_FILE, to, NULL);
	if (result && rename(from, to) == 0)
		record(transaction, MOVED, to, from);
	else if (result && errno == EXDEV && (flags & MOVEFILE_COPY_ALLOWED))
	{
		result = copy_file(from, to, routine, data, NULL, FALSE, transaction);
		if (result)
		{
			record(transaction, DELETED_FILE, from, NULL);
			unlink(from);
		}
	}
	else if (result)
		result = errno == EXDEV ? fail(ERROR_NOT_SAME_DEVICE) : fail_path(to);
	free(from);
	free(to);
	return result;
}

API BOOL MoveFileWithProgressW(const WCHAR *existingPath, const WCHAR *newPath, void *routine, void *data, DWORD flags)
{
	return move_file(existingPath, newPath, routine, data, flags, NULL);
}

API BOOL MoveFileTransactedW(const WCHAR *existingPath, const WCHAR *newPath, void *routine, void *data, DWORD flags, HANDLE transactionHandle)
{
	void *transaction = use_transaction(transactionHandle);
	return transaction ? done_transaction(transaction, move_file(existingPath, newPath, routine, data, flags, transaction)) : FALSE;
}

/* ---- Attributes and links ---- */

static BOOL get_attributes(const WCHAR *path, DWORD level, struct attribute_data *data)
{
	if (level != 0)
		return fail(ERROR_INVALID_PARAMETER);
	char *name = utf8_from_utf16(path);
	BOOL result = fill_attributes(name, data);
	free(name);
	return result;
}

API BOOL GetFileAttributesExW(const WCHAR *path, DWORD level, struct attribute_data *data)
{
	return get_attributes(path, level, data);
}

API BOOL GetFileAttributesTransactedW(const WCHAR *path, DWORD level, struct attribute_data *data, HANDLE transactionHandle)
{
	void *transaction = use_transaction(transactionHandle);
	return transaction ? done_transaction(transaction, get_attributes(path, level, data)) : FALSE;
}

/* Only ReadOnly has a place in the file's mode: it takes the write bits away, or gives the owner's back. */
static BOOL set_attributes(const WCHAR *path, DWORD attributes, void *transaction)
{
	char *name = utf8_from_utf16(path);
	struct stat status;
	BOOL result = stat(name, &status) == 0 ? TRUE : fail_path(name);
	if (result)
	{
		mode_t mode = (attributes & FILE_ATTRIBUTE_READONLY) ? status.st_mode & ~(mode_t)0222 : status.st_mode | S_IWUSR;
		record(transaction, CHANGED_MODE, name, NULL);
		if (chmod(name, mode & 07777) != 0)
			result = fail_path(name);
	}
	free(name);
	return result;
}

API BOOL SetFileAttributesW(const WCHAR *path, DWORD attributes)
{
	return set_attributes(path, attributes, NULL);
}

API BOOL SetFileAttributesTransactedW(const WCHAR *path, DWORD attributes, HANDLE transactionHandle)
{
	void *transaction = use_transaction(transactionHandle);
	return transaction ? done_transaction(transaction, set_attributes(path, attributes, transaction)) : FALSE;
}

static BOOL create_link(const WCHAR *newPath, const WCHAR *existingPath, BOOL symbolic, void *transaction)
{
	char *name = utf8_from_utf16(newPath), *target = utf8_from_utf16(existingPath);
	BOOL result = (symbolic ? symlink(target, name) : link(target, name)) == 0;
	if (!result)
		result = symbolic || errno != ENOENT ? fail(win32_error_from_errno(errno)) : fail_path(target);
	else
		record(transaction, CREATED_FILE, name, NULL);
	free(name);
	free(target);
	return result;
}

API BOOL CreateHardLinkW(const WCHAR *newPath, const WCHAR *existingPath, void *security)
{
	(void)security;
	return create_link(newPath, existingPath, FALSE, NULL);
}

API BOOL CreateHardLinkTransactedW(const WCHAR *newPath, const WCHAR *existingPath, void *security, HANDLE transactionHandle)
{
	(void)security;
	void *transaction = use_transaction(transactionHandle);
	return transaction ? done_transaction(transaction, create_link(newPath, existingPath, FALSE, transaction)) : FALSE;
}

/* The directory flag makes no difference here: a link on this machine has no kind of its own. */
API uint8_t CreateSymbolicLinkW(const WCHAR *newPath, const WCHAR *existingPath, DWORD flags)
{
	(void)flags;
	return (uint8_t)create_link(newPath, existingPath, TRUE, NULL);
}

API uint8_t CreateSymbolicLinkTransactedW(const WCHAR *newPath, const WCHAR *existingPath, DWORD flags, HANDLE transactionHandle)
{
	(void)flags;
	void *transaction = use_transaction(transactionHandle);
	return transaction ? (uint8_t)done_transaction(transaction, create_link(newPath, existingPath, TRUE, transaction)) : FALSE;
}

/* ---- File searches ---- */

struct file_search
{
	char *directory;
	char **names;
	size_t count, next;
};

/* Windows' wildcards without case: '*' any run, '?' one character; "*.*" matches every name. */
static BOOL matches(const char *pattern, const char *name)
{
	if (strcmp(pattern, "*.*") == 0)
		pattern = "*";
	for (; *pattern; pattern++, name++)
	{
		if (*pattern == '*')
		{
			for (const char *rest = name; ; rest++)
			{
				if (matches(pattern + 1, rest))
					return TRUE;
				if (*rest == 0)
					return FALSE;
			}
		}
		if (*name == 0 || (*pattern != '?' && (*pattern | 0x20) != (*name | 0x20) && *pattern != *name))
			return FALSE;
	}
	return *name == 0;
}

static void release_search(void *object)
{
	struct file_search *search = object;
	for (size_t i = 0; i < search->count; i++)
		free(search->names[i]);
	free(search->names);
	free(search->directory);
	free(search);
}

static BOOL next_file(struct file_search *search, struct find_data *data)
{
	while (search->next < search->count)
	{
		const char *name = search->names[search->next++];
		char *path = malloc(strlen(search->directory) + strlen(name) + 2);
		sprintf(path, "%s/%s", search->directory, name);
		memset(data, 0, sizeof *data);
		BOOL found = fill_attributes(path, &data->info);
		free(path);
		if (found && utf16_from_utf8(name, data->name, 260) >= 0)
			return TRUE;
	}
	return fail(ERROR_NO_MORE_FILES);
}

/* A folder without a match ends the search with ERROR_FILE_NOT_FOUND, as Windows does. */
static HANDLE find_first(const WCHAR *mask, struct find_data *data)
{
	char *path = utf8_from_utf16(mask);
	char *slash = strrchr(path, '/');
	const char *pattern = slash ? slash + 1 : path;
	struct file_search *search = calloc(1, sizeof *search);
	search->directory = slash ? strndup(path, (size_t)(slash - path) + (slash == path)) : strdup(".");
	DIR *directory = opendir(search->directory);
	if (directory == NULL)
	{
		fail(errno == ENOENT || errno == ENOTDIR ? ERROR_PATH_NOT_FOUND : win32_error_from_errno(errno));
		release_search(search);
		free(path);
		return INVALID_HANDLE_VALUE;
	}
	for (struct dirent *entry; (entry = readdir(directory)) != NULL; )
	{
		if (!matches(pattern, entry->d_name))
			continue;
		search->names = realloc(search->names, (search->count + 1) * sizeof *search->names);
		search->names[search->count++] = strdup(entry->d_name);
	}
	closedir(directory);
	free(path);
	if (!next_file(search, data))
	{
		fail(ERROR_FILE_NOT_FOUND);
		release_search(search);
		return INVALID_HANDLE_VALUE;
	}
	return handle_new(HANDLE_FILE_SEARCH, search, release_search);
}

API HANDLE FindFirstFileW(const WCHAR *mask, struct find_data *data)
{
	return find_first(mask, data);
}

API HANDLE FindFirstFileTransactedW(const WCHAR *mask, DWORD level, struct find_data *data, DWORD operation, void *filter, DWORD flags, HANDLE transactionHandle)
{
	(void)level; (void)filter; (void)flags;
	if (operation != 0)
		return (errno = ERROR_INVALID_PARAMETER, INVALID_HANDLE_VALUE);
	void *transaction = use_transaction(transactionHandle);
	if (transaction == NULL)
		return INVALID_HANDLE_VALUE;
	HANDLE handle = find_first(mask, data);
	done_transaction(transaction, TRUE);
	return handle;
}

API BOOL FindNextFileW(HANDLE handle, struct find_data *data)
{
	struct file_search *search = handle_get(handle, HANDLE_FILE_SEARCH);
	return search ? next_file(search, data) : FALSE;
}

API BOOL FindClose(HANDLE handle)
{
	return handle_close(handle, HANDLE_FILE_SEARCH);
}

/* ---- Volumes: this machine's mounts, one volume per device ---- */

struct mount
{
	unsigned major, minor;
	int id, parent;
	char *point, *type, *source;
	BOOL read_only;
};

static void unescape(char *text)
{
	char *out = text;
	for (char *in = text; *in; )
	{
		if (in[0] == '\\' && in[1] >= '0' && in[1] <= '7' && in[2] && in[3])
		{
			*out++ = (char)(((in[1] - '0') << 6) | ((in[2] - '0') << 3) | (in[3] - '0'));
			in += 4;
		}
		else
			*out++ = *in++;
	}
	*out = 0;
}

static size_t read_mounts(struct mount **mounts)
{
	FILE *file = fopen("/proc/self/mountinfo", "r");
	char line[4096];
	size_t count = 0;
	*mounts = NULL;
	while (file && fgets(line, sizeof line, file))
	{
		char root[1024], point[1024], options[1024], type[256], source[1024];
		struct mount mount = { 0 };
		char *dash = strstr(line, " - ");
		if (dash == NULL || sscanf(line, "%d %d %u:%u %1023s %1023s %1023s", &mount.id, &mount.parent, &mount.major, &mount.minor, root, point, options) != 7
			|| sscanf(dash + 3, "%255s %1023s", type, source) != 2)
			continue;
		unescape(point);
		mount.point = strdup(point);
		mount.type = strdup(type);
		mount.source = strdup(source);
		mount.read_only = strncmp(options, "ro", 2) == 0 && (options[2] == 0 || options[2] == ',');
		*mounts = realloc(*mounts, (count + 1) * sizeof **mounts);
		(*mounts)[count++] = mount;
	}
	if (file)
		fclose(file);
	return count;
}

static void free_mounts(struct mount *mounts, size_t count)
{
	for (size_t i = 0; i < count; i++)
	{
		free(mounts[i].point);
		free(mounts[i].type);
		free(mounts[i].source);
	}
	free(mounts);
}

static void volume_name(const struct mount *mount, char *name)
{
	sprintf(name, "\\\\?\\Volume{%08x-%04x-0000-0000-000000000000}\\", mount->major, mount->minor & 0xFFFF);
}

/* With a slash at the end, as Windows ends a volume path with '\'. */
static void with_slash(const char *point, char *path)
{
	size_t length = strlen(point);
	strcpy(path, point);
	if (length == 0 || point[length - 1] != '/')
		strcat(path, "/");
}

/* Finds the mount of a volume name or of a mount point (with or without its slash). */
static struct mount *find_mount(struct mount *mounts, size_t count, const char *root)
{
	char name[128], path[4096];
	for (size_t i = count; i-- > 0; )
	{
		volume_name(&mounts[i], name);
		with_slash(mounts[i].point, path);
		if (strcmp(root, name) == 0 || strcmp(root, path) == 0 || strcmp(root, mounts[i].point) == 0)
			return &mounts[i];
	}
	return NULL;
}

static BOOL copy_string(const char *text, WCHAR *buffer, DWORD length)
{
	return utf16_from_utf8(text, buffer, length) >= 0 ? TRUE : fail(ERROR_MORE_DATA);
}

struct name_list
{
	char **names;
	size_t count, next;
};

static void release_names(void *object)
{
	struct name_list *list = object;
	for (size_t i = 0; i < list->count; i++)
		free(list->names[i]);
	free(list->names);
	free(list);
}

static void add_name(struct name_list *list, const char *name)
{
	for (size_t i = 0; i < list->count; i++)
		if (strcmp(list->names[i], name) == 0)
			return;
	list->names = realloc(list->names, (list->count + 1) * sizeof *list->names);
	list->names[list->count++] = strdup(name);
}

static BOOL next_name(HANDLE handle, enum handle_kind kind, WCHAR *buffer, DWORD length)
{
	struct name_list *list = handle_get(handle, kind);
	if (list == NULL)
		return FALSE;
	if (list->next >= list->count)
		return fail(ERROR_NO_MORE_FILES);
	return copy_string(list->names[list->next++], buffer, length);
}

static HANDLE first_name(struct name_list *list, enum handle_kind kind, WCHAR *buffer, DWORD length)
{
	if (list->count == 0)
	{
		release_names(list);
		return (errno = ERROR_NO_MORE_FILES, INVALID_HANDLE_VALUE);
	}
	HANDLE handle = handle_new(kind, list, release_names);
	if (!next_name(handle, kind, buffer, length))
	{
		handle_close(handle, kind);
		return INVALID_HANDLE_VALUE;
	}
	return handle;
}

API HANDLE FindFirstVolumeW(WCHAR *buffer, DWORD length)
{
	struct mount *mounts;
	size_t count = read_mounts(&mounts);
	struct name_list *list = calloc(1, sizeof *list);
	char name[128];
	for (size_t i = 0; i < count; i++)
	{
		volume_name(&mounts[i], name);
		add_name(list, name);
	}
	free_mounts(mounts, count);
	return first_name(list, HANDLE_VOLUME_SEARCH, buffer, length);
}

API BOOL FindNextVolumeW(HANDLE handle, WCHAR *buffer, DWORD length)
{
	return next_name(handle, HANDLE_VOLUME_SEARCH, buffer, length);
}

API BOOL FindVolumeClose(HANDLE handle)
{
	return handle_close(handle, HANDLE_VOLUME_SEARCH);
}

/* The folders of a volume where other mounts sit, from the root of the mount that holds them. */
API HANDLE FindFirstVolumeMountPointW(const WCHAR *rootPath, WCHAR *buffer, DWORD length)
{
	struct mount *mounts;
	size_t count = read_mounts(&mounts);
	char *root = utf8_from_utf16(rootPath);
	struct mount *volume = find_mount(mounts, count, root);
	free(root);
	if (volume == NULL)
	{
		free_mounts(mounts, count);
		return (errno = ERROR_PATH_NOT_FOUND, INVALID_HANDLE_VALUE);
	}
	struct name_list *list = calloc(1, sizeof *list);
	char path[4096];
	for (size_t i = 0; i < count; i++)
	{
		for (size_t j = 0; j < count; j++)
		{
			if (mounts[j].id != mounts[i].parent || i == j || mounts[j].major != volume->major || mounts[j].minor != volume->minor)
				continue;
			const char *inside = mounts[i].point + strlen(mounts[j].point);
			while (*inside == '/')
				inside++;
			if (*inside)
			{
				with_slash(inside, path);
				add_name(list, path);
			}
		}
	}
	free_mounts(mounts, count);
	return first_name(list, HANDLE_MOUNT_POINT_SEARCH, buffer, length);
}

API BOOL FindNextVolumeMountPointW(HANDLE handle, WCHAR *buffer, DWORD length)
{
	return next_name(handle, HANDLE_MOUNT_POINT_SEARCH, buffer, length);
}

API BOOL FindVolumeMountPointClose(HANDLE handle)
{
	return handle_close(handle, HANDLE_MOUNT_POINT_SEARCH);
}

#define FS_CASE_SENSITIVE 0x1
#define FS_CASE_PRESERVED 0x2
#define FS_UNICODE 0x4
#define FS_READ_ONLY 0x80000
#define FS_TRANSACTIONS 0x200000
#define FS_HARD_LINKS 0x400000

/* The volume's name is its mount's source; the serial number its device number. */
API BOOL GetVolumeInformationW(const WCHAR *rootPath, WCHAR *volumeName, DWORD volumeNameLength, DWORD *serialNumber, DWORD *maximumComponentLength, DWORD *flags,
	WCHAR *fileSystemName, DWORD fileSystemNameLength)
{
	struct mount *mounts;
	size_t count = read_mounts(&mounts);
	char *root = utf8_from_utf16(rootPath);
	struct mount *mount = find_mount(mounts, count, root);
	struct statvfs status;
	BOOL result = mount != NULL ? TRUE : fail(ERROR_PATH_NOT_FOUND);
	free(root);
	if (result && statvfs(mount->point, &status) != 0)
		result = fail(win32_error_from_errno(errno));
	if (result)
	{
		if (serialNumber) *serialNumber = (DWORD)makedev(mount->major, mount->minor);
		if (maximumComponentLength) *maximumComponentLength = (DWORD)status.f_namemax;
		if (flags) *flags = FS_CASE_SENSITIVE | FS_CASE_PRESERVED | FS_UNICODE | FS_TRANSACTIONS | FS_HARD_LINKS | (mount->read_only ? FS_READ_ONLY : 0);
		if (volumeName)
			result = copy_string(mount->source, volumeName, volumeNameLength);
		if (result && fileSystemName)
			result = copy_string(mount->type, fileSystemName, fileSystemNameLength);
	}
	free_mounts(mounts, count);
	return result;
}

/* The mount point under which a full path lies, the longest one that holds it. */
static const char *mount_point_of(const struct mount *mounts, size_t count, const char *name)
{
	const char *best = "/";
	for (size_t i = 0; i < count; i++)
	{
		size_t size = strlen(mounts[i].point);
		if (strncmp(name, mounts[i].point, size) == 0 && (name[size] == 0 || name[size] == '/') && size > strlen(best))
			best = mounts[i].point;
	}
	return best;
}

API BOOL GetVolumePathNameW(const WCHAR *path, WCHAR *buffer, DWORD length)
{
	struct mount *mounts;
	size_t count = read_mounts(&mounts);
	char *relative = utf8_from_utf16(path), *name = absolute(relative);
	char result[4096];
	with_slash(mount_point_of(mounts, count, name), result);
	BOOL copied = copy_string(result, buffer, length);
	free(relative);
	free(name);
	free_mounts(mounts, count);
	return copied;
}

API BOOL GetVolumeNameForVolumeMountPointW(const WCHAR *mountPoint, WCHAR *buffer, DWORD length)
{
	struct mount *mounts;
	size_t count = read_mounts(&mounts);
	char *point = utf8_from_utf16(mountPoint), name[128];
	struct mount *mount = find_mount(mounts, count, point);
	BOOL result = mount != NULL ? TRUE : fail(ERROR_INVALID_PARAMETER);
	if (result)
	{
		volume_name(mount, name);
		result = copy_string(name, buffer, length);
	}
	free(point);
	free_mounts(mounts, count);
	return result;
}

/* Every mount point of the volume, each ended by a null, the list by one more. */
API BOOL GetVolumePathNamesForVolumeNameW(const WCHAR *volumeName, WCHAR *buffer, DWORD length, DWORD *returned)
{
	struct mount *mounts;
	size_t count = read_mounts(&mounts);
	char *volume = utf8_from_utf16(volumeName), name[128], path[4096];
	struct name_list *list = calloc(1, sizeof *list);
	for (size_t i = 0; i < count; i++)
	{
		volume_name(&mounts[i], name);
		with_slash(mounts[i].point, path);
		if (strcmp(name, volume) == 0)
			add_name(list, path);
	}
	size_t needed = 1;
	for (size_t i = 0; i < list->count; i++)
		needed += strlen(list->names[i]) * 2 + 1;
	BOOL result = list->count > 0 ? TRUE : fail(ERROR_INVALID_NAME);
	if (result && needed > length)
		result = fail(ERROR_MORE_DATA);
	size_t used = 0;
	for (size_t i = 0; result && i < list->count; i++)
		used += (size_t)utf16_from_utf8(list->names[i], buffer + used, length - used) + 1;
	if (result)
		buffer[used++] = 0;
	if (returned)
		*returned = (DWORD)(result ? used : needed);
	release_names(list);
	free(volume);
	free_mounts(mounts, count);
	return result;
}

/* ---- Transactional NTFS: the FSCTLs ---- */

#define FSCTL_TXFS_QUERY_RM_INFORMATION 0x00094148
#define FSCTL_TXFS_CREATE_MINIVERSION 0x0009817C
#define FSCTL_TXFS_LIST_TRANSACTION_LOCKED_FILES 0x000941E0
#define FSCTL_TXFS_LIST_TRANSACTIONS 0x000941E4
#define NAME_FLAG_CREATED 1
#define NAME_FLAG_DELETED 2

/* Whether a transaction holds a file on the device. */
static BOOL on_device(void *transaction, dev_t device)
{
	void *cursor = NULL;
	struct file_undo *undo;
	while ((undo = transaction_undo_data(transaction, &cursor, undo_file)) != NULL)
		if (undo->device == device && undo->change != MINIVERSION)
			return TRUE;
	return FALSE;
}

/* Snapshots the file behind a transacted handle: TXFS_CREATE_MINIVERSION_INFO answers. */
static BOOL create_miniversion(int descriptor, uint8_t *out, DWORD outSize, DWORD *returned)
{
	struct transacted_file *file = find_file(descriptor);
	void *transaction = file ? transaction_find(file->transaction) : NULL;
	if (transaction == NULL || !transaction_is_active(transaction))
		return fail(ERROR_INVALID_PARAMETER);
	if (outSize < 10)
		return fail(ERROR_INSUFFICIENT_BUFFER);
	int number = 1;
	void *cursor = NULL;
	struct file_undo *undo;
	while ((undo = transaction_undo_data(transaction, &cursor, undo_file)) != NULL)
		if (undo->change == MINIVERSION && strcmp(undo->path, file->path) == 0 && undo->number >= number)
			number = undo->number + 1;
	undo = record(transaction, MINIVERSION, file->path, NULL);
	free(undo->content);
	read_all(descriptor, &undo->content, &undo->size);
	undo->number = number;
	uint16_t header[2] = { 1, 10 };
	uint32_t baseVersion = 0;
	uint16_t miniVersion = (uint16_t)number;
	memcpy(out, header, 4);
	memcpy(out + 4, &baseVersion, 4);
	memcpy(out + 8, &miniVersion, 2);
	*returned = 10;
	return TRUE;
}

/* TXFS_LIST_TRANSACTIONS: a 16-byte header, then 40 bytes a transaction. */
static BOOL list_transactions(dev_t device, uint8_t *out, DWORD outSize, DWORD *returned)
{
	uint64_t count = 0;
	for (void *transaction = transaction_next(NULL); transaction; transaction = transaction_next(transaction))
		count += on_device(transaction, device);
	uint64_t needed = 16 + count * 40;
	if (outSize < 16)
		return fail(ERROR_INSUFFICIENT_BUFFER);
	memset(out, 0, outSize < needed ? 16 : needed);
	memcpy(out, &count, 8);
	memcpy(out + 8, &needed, 8);
	if (outSize < needed)
		return fail(ERROR_MORE_DATA);
	uint8_t *entry = out + 16;
	for (void *transaction = transaction_next(NULL); transaction; transaction = transaction_next(transaction))
	{
		if (!on_device(transaction, device))
			continue;
		uint32_t state = (uint32_t)transaction_state(transaction);
		transaction_id(transaction, entry);
		memcpy(entry + 16, &state, 4);
		entry += 40;
	}
	*returned = (DWORD)needed;
	return TRUE;
}

/* TXFS_LIST_TRANSACTION_LOCKED_FILES: the transaction's id comes in; a 40-byte header goes
   out, then entries of 40 bytes and a name from the volume's root, each naming the offset of
   the next. */
static BOOL list_locked_files(dev_t device, const uint8_t *in, DWORD inSize, uint8_t *out, DWORD outSize, DWORD *returned)
{
	if (in == NULL || inSize < 16 || outSize < 40)
		return fail(ERROR_INVALID_PARAMETER);
	void *transaction = transaction_find(in);
	if (transaction == NULL)
		return fail(ERROR_TRANSACTION_NOT_FOUND);
	struct { char *path; uint32_t flags; } *files = NULL;
	size_t count = 0;
	void *cursor = NULL;
	struct file_undo *undo;
	while ((undo = transaction_undo_data(transaction, &cursor, undo_file)) != NULL)
	{
		if (undo->device != device || undo->change == MINIVERSION)
			continue;
		const char *paths[2] = { undo->path, undo->change == MOVED ? undo->from : NULL };
		for (int k = 0; k < 2 && paths[k]; k++)
		{
			size_t i = 0;
			while (i < count && strcmp(files[i].path, paths[k]) != 0)
				i++;
			if (i == count)
			{
				files = realloc(files, ++count * sizeof *files);
				files[i].path = (char *)paths[k];
				files[i].flags = 0;
			}
			if (undo->change == CREATED_FILE || undo->change == CREATED_DIRECTORY || (undo->change == MOVED && k == 0))
				files[i].flags |= NAME_FLAG_CREATED;
			if (undo->change == DELETED_FILE || undo->change == DELETED_DIRECTORY || undo->change == DELETED_LINK || (undo->change == MOVED && k == 1))
				files[i].flags |= NAME_FLAG_DELETED;
		}
	}
	struct mount *mounts;
	size_t mount_count = read_mounts(&mounts);
	uint64_t needed = 40;
	for (size_t i = 0; i < count; i++)
	{
		files[i].path += strlen(mount_point_of(mounts, mount_count, files[i].path));
		files[i].path += files[i].path[0] == '/';
		needed += (40 + (strlen(files[i].path) + 1) * 2 + 7) & ~(uint64_t)7;
	}
	free_mounts(mounts, mount_count);
	uint64_t number = count, first = count ? 40 : 0;
	memcpy(out + 16, &number, 8);
	memcpy(out + 24, &needed, 8);
	memcpy(out + 32, &first, 8);
	BOOL result = outSize >= needed ? TRUE : fail(ERROR_MORE_DATA);
	uint64_t offset = 40;
	for (size_t i = 0; result && i < count; i++)
	{
		uint8_t *entry = out + offset;
		uint64_t next = (offset + 40 + (strlen(files[i].path) + 1) * 2 + 7) & ~(uint64_t)7;
		uint64_t link = i + 1 < count ? next : 0;
		memset(entry, 0, 40);
		memcpy(entry, &link, 8);
		memcpy(entry + 8, &files[i].flags, 4);
		utf16_from_utf8(files[i].path, (WCHAR *)(entry + 40), (size_t)(next - offset - 40) / 2);
		offset = next;
	}
	free(files);
	if (result)
		*returned = (DWORD)needed;
	return result;
}

/* The commits of transactions that changed a volume, without and with enlistments. */
struct volume_commits
{
	dev_t device;
	int64_t one_phase, two_phase;
	uint64_t counted;	/* the last commit counted here */
};
static struct volume_commits *volume_commits;
static size_t volume_commit_count;

static struct volume_commits *commits_of(dev_t device)
{
	for (size_t i = 0; i < volume_commit_count; i++)
		if (volume_commits[i].device == device)
			return &volume_commits[i];
	volume_commits = realloc(volume_commits, ++volume_commit_count * sizeof *volume_commits);
	volume_commits[volume_commit_count - 1] = (struct volume_commits){ device, 0, 0, 0 };
	return &volume_commits[volume_commit_count - 1];
}

void files_committed(void *transaction, BOOL enlisted)
{
	static uint64_t commit;
	void *cursor = NULL;
	struct file_undo *undo;
	commit++;
	while ((undo = transaction_undo_data(transaction, &cursor, undo_file)) != NULL)
	{
		if (undo->change == MINIVERSION)
			continue;
		struct volume_commits *commits = commits_of(undo->device);
		if (commits->counted == commit)
			continue;
		commits->counted = commit;
		*(enlisted ? &commits->two_phase : &commits->one_phase) += 1;
	}
}

/* TXFS_QUERY_RM_INFORMATION, in the layout of Privivio's TxfResourceManagerEntryData (176
   bytes), then the log path. The stand-in's resource manager logs in memory: it counts the
   volume's live transactions, its commits and the age of its oldest live transaction (in
   milliseconds); the log's own figures stay 0, and its log path is the volume's root with
   "$TxfLog". */
static BOOL query_resource_manager(int descriptor, dev_t device, uint8_t *out, DWORD outSize, DWORD *returned)
{
	char root[4096], path[4096];
	struct mount *mounts;
	size_t count = read_mounts(&mounts);
	struct stat status;
	fstat(descriptor, &status);
	strcpy(root, "/");
	for (size_t i = 0; i < count; i++)
		if (makedev(mounts[i].major, mounts[i].minor) == status.st_dev && strlen(mounts[i].point) < sizeof root - 16)
			with_slash(mounts[i].point, root);
	free_mounts(mounts, count);
	snprintf(path, sizeof path, "%s$TxfLog", root);
	WCHAR name[4096];
	long length = utf16_from_utf8(path, name, 4096);
	uint32_t needed = 176 + (uint32_t)(length + 1) * 2;
	if (outSize < 4)
		return fail(ERROR_INSUFFICIENT_BUFFER);
	memcpy(out, &needed, 4);
	if (outSize < needed)
		return fail(ERROR_MORE_DATA);
	memset(out + 4, 0, 172);
	int64_t transactions = 0, oldest = 0;
	for (void *transaction = transaction_next(NULL); transaction; transaction = transaction_next(transaction))
	{
		if (!on_device(transaction, device))
			continue;
		transactions++;
		if (transaction_age(transaction) > oldest)
			oldest = transaction_age(transaction);
	}
	struct volume_commits *commits = commits_of(device);
	uint32_t state = 2, offset = 176;
	uint16_t mode = 1;
	uint32_t major = major(device), minor = minor(device);
	memcpy(out + 72, &mode, 2);
	memcpy(out + 76, &state, 4);
	memcpy(out + 112, &transactions, 8);
	memcpy(out + 120, &commits->one_phase, 8);
	memcpy(out + 128, &commits->two_phase, 8);
	memcpy(out + 144, &oldest, 8);
	memcpy(out + 152, &major, 4);
	memcpy(out + 156, &minor, 4);
	memcpy(out + 168, &offset, 4);
	memcpy(out + 176, name, (size_t)(length + 1) * 2);
	*returned = needed;
	return TRUE;
}

API BOOL DeviceIoControl(HANDLE device, DWORD code, void *in, DWORD inSize, void *out, DWORD outSize, DWORD *returned, void *overlapped)
{
	(void)overlapped;
	int descriptor = (int)(intptr_t)device;
	struct stat status;
	DWORD ignored;
	if (fstat(descriptor, &status) != 0)
		return fail(ERROR_INVALID_HANDLE);
	if (returned == NULL)
		returned = &ignored;
	*returned = 0;
	if (out == NULL)
		return fail(ERROR_INVALID_PARAMETER);
	pthread_mutex_lock(&win32_lock);
	BOOL result;
	switch (code)
	{
	case FSCTL_TXFS_CREATE_MINIVERSION: result = create_miniversion(descriptor, out, outSize, returned); break;
	case FSCTL_TXFS_LIST_TRANSACTIONS: result = list_transactions(status.st_dev, out, outSize, returned); break;
	case FSCTL_TXFS_LIST_TRANSACTION_LOCKED_FILES: result = list_locked_files(status.st_dev, in, inSize, out, outSize, returned); break;
	case FSCTL_TXFS_QUERY_RM_INFORMATION: result = query_resource_manager(descriptor, status.st_dev, out, outSize, returned); break;
	default: result = fail(ERROR_INVALID_FUNCTION); break;
	}
	int error = errno;
	pthread_mutex_unlock(&win32_lock);
	errno = error;
	return result;
}
