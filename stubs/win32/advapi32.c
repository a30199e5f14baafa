/*
 * Win32 stand-in, advapi32 part: an in-memory registry with one tree per predefined root. It is
 * a small replacement for Windows' advapi32.dll written from Privivio's calls, not Windows code.
 * Registry functions return their Win32 error code.
 */
#define _GNU_SOURCE
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

#include "win32.h"

#define KEY_SET_VALUE 0x0002
#define KEY_CREATE_SUB_KEY 0x0004
#define KEY_ALL 0x000F003F
#define REG_CREATED_NEW_KEY 1
#define REG_OPENED_EXISTING_KEY 2

struct value
{
	WCHAR *name;
	DWORD type;
	uint8_t *data;
	DWORD size;
};

struct key
{
	WCHAR *name;
	WCHAR *class_name;
	struct key *parent;
	struct key **children;
	size_t child_count;
	struct value *values;
	size_t value_count;
	uint64_t last_write;
	int references;
	BOOL deleted;
};

/* What a key handle holds: the key, the access it was opened with and its transaction. */
struct key_handle
{
	struct key *key;
	DWORD access;
	void *transaction;
};

static struct key roots[10];
static const uint32_t root_values[10] = { 0x80000000, 0x80000001, 0x80000002, 0x80000003, 0x80000004, 0x80000005, 0x80000006, 0x80000007, 0x80000050, 0x80000060 };

static uint64_t now_filetime(void)
{
	struct timespec now;
	clock_gettime(CLOCK_REALTIME, &now);
	return (uint64_t)now.tv_sec * 10000000 + (uint64_t)now.tv_nsec / 100 + 116444736000000000ULL;
}

static WCHAR fold(WCHAR c)
{
	if ((c >= 'A' && c <= 'Z') || (c >= 0xC0 && c <= 0xDE && c != 0xD7) || (c >= 0x410 && c <= 0x42F))
		return c + 0x20;
	if (c >= 0x400 && c <= 0x40F)
		return c + 0x50;
	return c;
}

/* Compares names without case over length characters of a, which b must match in full. */
static int compare_names(const WCHAR *a, size_t length, const WCHAR *b)
{
	size_t i = 0;
	for (; i < length && b[i]; i++)
		if (fold(a[i]) != fold(b[i]))
			return fold(a[i]) < fold(b[i]) ? -1 : 1;
	if (i < length)
		return 1;
	return b[i] ? -1 : 0;
}

static WCHAR *copy_name(const WCHAR *name, size_t length)
{
	WCHAR *copy = malloc((length + 1) * sizeof(WCHAR));
	memcpy(copy, name, length * sizeof(WCHAR));
	copy[length] = 0;
	return copy;
}

static void key_release(struct key *key)
{
	if (key >= roots && key < roots + 10)
		return;
	if (--key->references > 0)
		return;
	for (size_t i = 0; i < key->child_count; i++)
	{
		key->children[i]->parent = NULL;
		key_release(key->children[i]);
	}
	for (size_t i = 0; i < key->value_count; i++)
	{
		free(key->values[i].name);
		free(key->values[i].data);
	}
	free(key->children);
	free(key->values);
	free(key->name);
	free(key->class_name);
	free(key);
}

static struct key *find_child(struct key *key, const WCHAR *name, size_t length, size_t *position)
{
	size_t low = 0, high = key->child_count;
	while (low < high)
	{
		size_t middle = (low + high) / 2;
		int order = compare_names(name, length, key->children[middle]->name);
		if (order == 0)
			return key->children[middle];
		if (order < 0)
			high = middle;
		else
			low = middle + 1;
	}
	if (position)
		*position = low;
	return NULL;
}

/* Children stay sorted by name, the order in which RegEnumKeyExW lists them. */
static void attach_child(struct key *parent, struct key *child)
{
	size_t position = 0;
	find_child(parent, child->name, u16len(child->name), &position);
	parent->children = realloc(parent->children, (parent->child_count + 1) * sizeof *parent->children);
	memmove(parent->children + position + 1, parent->children + position, (parent->child_count - position) * sizeof *parent->children);
	parent->children[position] = child;
	parent->child_count++;
	child->parent = parent;
	child->deleted = FALSE;
	parent->last_write = now_filetime();
}

static void detach_child(struct key *child)
{
	struct key *parent = child->parent;
	for (size_t i = 0; i < parent->child_count; i++)
	{
		if (parent->children[i] == child)
		{
			memmove(parent->children + i, parent->children + i + 1, (parent->child_count - i - 1) * sizeof *parent->children);
			parent->child_count--;
			break;
		}
	}
	child->parent = NULL;
	child->deleted = TRUE;
	parent->last_write = now_filetime();
}

static struct key *new_key(const WCHAR *name, size_t length, const WCHAR *class_name)
{
	struct key *key = calloc(1, sizeof *key);
	key->name = copy_name(name, length);
	key->class_name = copy_name(class_name ? class_name : (const WCHAR *)u"", class_name ? u16len(class_name) : 0);
	key->last_write = now_filetime();
	key->references = 1;
	return key;
}

struct key_undo
{
	struct key *key;
	struct key *parent;
	WCHAR *value_name;
	struct value old;
	BOOL existed;
};

static void forget_key_undo(void *data)
{
	struct key_undo *undo = data;
	if (undo->key)
		key_release(undo->key);
	if (undo->parent)
		key_release(undo->parent);
	free(undo->value_name);
	free(undo->old.name);
	free(undo->old.data);
	free(undo);
}

static struct key_undo *new_key_undo(struct key *key, struct key *parent)
{
	struct key_undo *undo = calloc(1, sizeof *undo);
	undo->key = key;
	undo->parent = parent;
	key->references++;
	if (parent)
		parent->references++;
	return undo;
}

/* Undoes a created key: it leaves its parent again. */
static void undo_create(void *data)
{
	struct key_undo *undo = data;
	if (!undo->key->deleted && undo->key->parent)
	{
		detach_child(undo->key);
		key_release(undo->key);
	}
	forget_key_undo(undo);
}

/* Undoes a deleted key: it comes back under its parent with all it held. */
static void undo_delete(void *data)
{
	struct key_undo *undo = data;
	if (undo->key->deleted && !undo->parent->deleted && !find_child(undo->parent, undo->key->name, u16len(undo->key->name), NULL))
	{
		undo->key->references++;
		attach_child(undo->parent, undo->key);
	}
	forget_key_undo(undo);
}

static struct value *find_value(struct key *key, const WCHAR *name)
{
	if (name == NULL)
		name = u"";
	for (size_t i = 0; i < key->value_count; i++)
		if (compare_names(name, u16len(name), key->values[i].name) == 0)
			return &key->values[i];
	return NULL;
}

static void remove_value(struct key *key, struct value *value)
{
	free(value->name);
	free(value->data);
	size_t index = (size_t)(value - key->values);
	memmove(key->values + index, key->values + index + 1, (key->value_count - index - 1) * sizeof *key->values);
	key->value_count--;
	key->last_write = now_filetime();
}

static void store_value(struct key *key, const WCHAR *name, DWORD type, const uint8_t *data, DWORD size)
{
	struct value *value = find_value(key, name);
	if (value == NULL)
	{
		if (name == NULL)
			name = u"";
		key->values = realloc(key->values, (key->value_count + 1) * sizeof *key->values);
		value = &key->values[key->value_count++];
		value->name = copy_name(name, u16len(name));
		value->data = NULL;
	}
	free(value->data);
	value->type = type;
	value->size = size;
	value->data = malloc(size ? size : 1);
	if (size)
		memcpy(value->data, data, size);
	key->last_write = now_filetime();
}

/* Undoes a value change: the old value comes back, or a new one goes. */
static void undo_value(void *data)
{
	struct key_undo *undo = data;
	struct value *value = find_value(undo->key, undo->value_name);
	if (undo->existed)
		store_value(undo->key, undo->value_name, undo->old.type, undo->old.data, undo->old.size);
	else if (value)
		remove_value(undo->key, value);
	forget_key_undo(undo);
}

static void record_value_change(void *transaction, struct key *key, const WCHAR *name)
{
	if (transaction == NULL)
		return;
	struct key_undo *undo = new_key_undo(key, NULL);
	struct value *value = find_value(key, name);
	undo->value_name = copy_name(name ? name : (const WCHAR *)u"", name ? u16len(name) : 0);
	if (value)
	{
		undo->existed = TRUE;
		undo->old.type = value->type;
		undo->old.size = value->size;
		undo->old.data = malloc(value->size ? value->size : 1);
		memcpy(undo->old.data, value->data, value->size);
	}
	transaction_record(transaction, undo_value, forget_key_undo, undo);
}

static struct key_handle predefined_handles[10];

/* Finds the key behind a handle: a predefined root (by its low 32 bits) allows everything. */
static LONG resolve(HANDLE handle, struct key_handle **result)
{
	uint64_t value = (uint64_t)(uintptr_t)handle;
	if ((value >> 32) == 0 || (value >> 32) == 0xFFFFFFFF)
	{
		for (int i = 0; i < 10; i++)
		{
			if ((uint32_t)value == root_values[i])
			{
				roots[i].name = roots[i].class_name = (WCHAR *)u"";
				predefined_handles[i].key = &roots[i];
				predefined_handles[i].access = KEY_ALL;
				*result = &predefined_handles[i];
				return ERROR_SUCCESS;
			}
		}
	}
	*result = handle_get(handle, HANDLE_REGISTRY_KEY);
	if (*result == NULL)
		return ERROR_INVALID_HANDLE;
	return (*result)->key->deleted ? ERROR_KEY_DELETED : ERROR_SUCCESS;
}

/* Walks a path of names split at '\'; with create, missing keys are made on the way. */
static LONG walk(struct key *key, const WCHAR *path, BOOL create, const WCHAR *class_name, void *transaction, struct key **result, BOOL *created)
{
	if (created)
		*created = FALSE;
	while (path && *path)
	{
		const WCHAR *end = path;
		while (*end && *end != '\\')
			end++;
		if (end > path)
		{
			struct key *child = find_child(key, path, (size_t)(end - path), NULL);
			if (child == NULL)
			{
				if (!create)
					return ERROR_FILE_NOT_FOUND;
				child = new_key(path, (size_t)(end - path), class_name);
				attach_child(key, child);
				if (created)
					*created = TRUE;
				if (transaction)
					transaction_record(transaction, undo_create, forget_key_undo, new_key_undo(child, key));
			}
			key = child;
		}
		path = *end ? end + 1 : end;
	}
	*result = key;
	return ERROR_SUCCESS;
}

/* Writes through a key opened inside a transaction need that transaction still active. */
static LONG usable(struct key_handle *handle)
{
	return handle->transaction && !transaction_is_active(handle->transaction) ? errno : ERROR_SUCCESS;
}

static void release_key_handle(void *object)
{
	struct key_handle *handle = object;
	key_release(handle->key);
	if (handle->transaction)
		transaction_release(handle->transaction);
	free(handle);
}

static HANDLE new_key_handle(struct key *key, DWORD access, void *transaction)
{
	struct key_handle *handle = malloc(sizeof *handle);
	handle->key = key;
	handle->access = access & ~(DWORD)0x300;
	handle->transaction = transaction;
	key->references++;
	return handle_new(HANDLE_REGISTRY_KEY, handle, release_key_handle);
}

/* Opens or creates parent\path; inside a transaction the new handle keeps the transaction. */
static LONG open_key(HANDLE parent, const WCHAR *path, BOOL create, const WCHAR *class_name, DWORD access, HANDLE transactionHandle, HANDLE *result, DWORD *disposition)
{
	struct key_handle *handle;
	struct key *key;
	BOOL created;
	void *transaction = transaction_acquire(transactionHandle);
	if (result == NULL)
		return ERROR_INVALID_PARAMETER;
	if (transactionHandle && (transaction == NULL || !transaction_is_active(transaction)))
	{
		LONG error = errno;
		if (transaction)
			transaction_release(transaction);
		return error;
	}
	pthread_mutex_lock(&win32_lock);
	LONG status = resolve(parent, &handle);
	if (status == ERROR_SUCCESS && create && (handle->access & KEY_CREATE_SUB_KEY) == 0)
		status = ERROR_ACCESS_DENIED;
	if (status == ERROR_SUCCESS)
		status = walk(handle->key, path, create, class_name, transaction, &key, &created);
	if (status == ERROR_SUCCESS)
	{
		*result = new_key_handle(key, access, transaction);
		if (disposition)
			*disposition = created ? REG_CREATED_NEW_KEY : REG_OPENED_EXISTING_KEY;
	}
	else if (transaction)
		transaction_release(transaction);
	pthread_mutex_unlock(&win32_lock);
	return status;
}

API LONG RegOpenCurrentUser(DWORD access, HANDLE *result)
{
	pthread_mutex_lock(&win32_lock);
	*result = new_key_handle(&roots[1], access, NULL);
	pthread_mutex_unlock(&win32_lock);
	return ERROR_SUCCESS;
}

/* Only this machine can be reached: null, "", "." or its host name, with or without "\\". */
API LONG RegConnectRegistryW(const WCHAR *machineName, HANDLE key, HANDLE *result)
{
	if (machineName && machineName[0])
	{
		char *name = utf8_from_utf16(machineName);
		char host[256] = "";
		const char *bare = name + strspn(name, "\\");
		gethostname(host, sizeof host - 1);
		BOOL local = strcmp(bare, ".") == 0 || strcasecmp(bare, host) == 0 || strcasecmp(bare, "localhost") == 0;
		free(name);
		if (!local)
			return ERROR_BAD_NETPATH;
	}
	return open_key(key, NULL, FALSE, NULL, KEY_ALL, NULL, result, NULL);
}

API LONG RegCloseKey(HANDLE key)
{
	struct key_handle *handle;
	LONG status = resolve(key, &handle);
	if (status == ERROR_INVALID_HANDLE)
		return status;
	if (handle >= predefined_handles && handle < predefined_handles + 10)
		return ERROR_SUCCESS;
	return handle_close(key, HANDLE_REGISTRY_KEY) ? ERROR_SUCCESS : ERROR_INVALID_HANDLE;
}

API LONG RegCreateKeyExW(HANDLE key, const WCHAR *subKey, DWORD reserved, const WCHAR *class_name, DWORD options, DWORD access, void *security, HANDLE *result, DWORD *disposition)
{
	(void)reserved; (void)options; (void)security;
	return open_key(key, subKey, TRUE, class_name, access, NULL, result, disposition);
}

API LONG RegCreateKeyTransactedW(HANDLE key, const WCHAR *subKey, DWORD reserved, const WCHAR *class_name, DWORD options, DWORD access, void *security, HANDLE *result, DWORD *disposition,
	HANDLE transaction, void *extended)
{
	(void)reserved; (void)options; (void)security; (void)extended;
	return open_key(key, subKey, TRUE, class_name, access, transaction, result, disposition);
}

API LONG RegOpenKeyExW(HANDLE key, const WCHAR *subKey, DWORD options, DWORD access, HANDLE *result)
{
	(void)options;
	return open_key(key, subKey, FALSE, NULL, access, NULL, result, NULL);
}

API LONG RegOpenKeyTransactedW(HANDLE key, const WCHAR *subKey, DWORD options, DWORD access, HANDLE *result, HANDLE transaction, void *extended)
{
	(void)options; (void)extended;
	return open_key(key, subKey, FALSE, NULL, access, transaction, result, NULL);
}

/* Finds hKey\subKey under the lock; the caller unlocks. */
static LONG locked_find(HANDLE key, const WCHAR *subKey, struct key_handle **handle, struct key **found)
{
	pthread_mutex_lock(&win32_lock);
	LONG status = resolve(key, handle);
	if (status == ERROR_SUCCESS)
		status = walk((*handle)->key, subKey, FALSE, NULL, NULL, found, NULL);
	return status;
}

static void delete_key(struct key *key, void *transaction)
{
	if (transaction)
		transaction_record(transaction, undo_delete, forget_key_undo, new_key_undo(key, key->parent));
	detach_child(key);
	key_release(key);
}

static LONG delete_subkey(HANDLE key, const WCHAR *subKey, HANDLE transactionHandle)
{
	struct key_handle *handle;
	struct key *found;
	void *transaction = transaction_acquire(transactionHandle);
	if (transactionHandle && (transaction == NULL || !transaction_is_active(transaction)))
	{
		LONG error = errno;
		if (transaction)
			transaction_release(transaction);
		return error;
	}
	LONG status = locked_find(key, subKey, &handle, &found);
	if (status == ERROR_SUCCESS && transaction == NULL)
		status = usable(handle);
	if (status == ERROR_SUCCESS && (found->parent == NULL || found->child_count > 0))
		status = ERROR_ACCESS_DENIED;
	if (status == ERROR_SUCCESS)
		delete_key(found, transaction ? transaction : handle->transaction);
	if (transaction)
		transaction_release(transaction);
	pthread_mutex_unlock(&win32_lock);
	return status;
}

API LONG RegDeleteKeyW(HANDLE key, const WCHAR *subKey)
{
	return delete_subkey(key, subKey, NULL);
}

API LONG RegDeleteKeyExW(HANDLE key, const WCHAR *subKey, DWORD access, DWORD reserved)
{
	(void)access; (void)reserved;
	return delete_subkey(key, subKey, NULL);
}

API LONG RegDeleteKeyTransactedW(HANDLE key, const WCHAR *subKey, DWORD access, DWORD reserved, HANDLE transaction, void *extended)
{
	(void)access; (void)reserved; (void)extended;
	return delete_subkey(key, subKey, transaction);
}

/* Deletes subKey with all below it; without subKey, empties the key itself. */
API LONG RegDeleteTreeW(HANDLE key, const WCHAR *subKey)
{
	struct key_handle *handle;
	struct key *found;
	LONG status = locked_find(key, subKey, &handle, &found);
	if (status == ERROR_SUCCESS)
		status = usable(handle);
	if (status == ERROR_SUCCESS && subKey && subKey[0] && found->parent)
		delete_key(found, handle->transaction);
	else if (status == ERROR_SUCCESS)
	{
		while (found->child_count > 0)
			delete_key(found->children[0], handle->transaction);
		while (found->value_count > 0)
		{
			record_value_change(handle->transaction, found, found->values[0].name);
			remove_value(found, &found->values[0]);
		}
	}
	pthread_mutex_unlock(&win32_lock);
	return status;
}

API LONG RegFlushKey(HANDLE key)
{
	struct key_handle *handle;
	return resolve(key, &handle);
}

static void copy_tree(struct key *source, struct key *destination, void *transaction)
{
	for (size_t i = 0; i < source->value_count; i++)
	{
		record_value_change(transaction, destination, source->values[i].name);
		store_value(destination, source->values[i].name, source->values[i].type, source->values[i].data, source->values[i].size);
	}
	for (size_t i = 0; i < source->child_count; i++)
	{
		struct key *child;
		walk(destination, source->children[i]->name, TRUE, source->children[i]->class_name, transaction, &child, NULL);
		if (child != source && child != destination)
			copy_tree(source->children[i], child, transaction);
	}
}

API LONG RegCopyTreeW(HANDLE sourceKey, const WCHAR *subKey, HANDLE destinationKey)
{
	struct key_handle *source, *destination;
	struct key *found;
	LONG status = locked_find(sourceKey, subKey, &source, &found);
	if (status == ERROR_SUCCESS)
		status = resolve(destinationKey, &destination);
	if (status == ERROR_SUCCESS)
		status = usable(destination);
	if (status == ERROR_SUCCESS)
		copy_tree(found, destination->key, destination->transaction);
	pthread_mutex_unlock(&win32_lock);
	return status;
}

/* Copies a value out: the size alone without a buffer, ERROR_MORE_DATA when it does not fit. */
static LONG read_value(struct value *value, DWORD *type, uint8_t *data, DWORD *length)
{
	if (type)
		*type = value->type;
	if (length == NULL)
		return data ? ERROR_INVALID_PARAMETER : ERROR_SUCCESS;
	DWORD available = *length;
	*length = value->size;
	if (data == NULL)
		return ERROR_SUCCESS;
	if (available < value->size)
		return ERROR_MORE_DATA;
	memcpy(data, value->data, value->size);
	return ERROR_SUCCESS;
}

/* The type filter bits of RegGetValueW, RRF_RT_REG_NONE to RRF_RT_REG_QWORD. */
static BOOL type_allowed(DWORD flags, DWORD type)
{
	static const DWORD bits[12] = { 0x1, 0x2, 0x4, 0x8, 0x10, 0x10, 0, 0x20, 0, 0, 0, 0x40 };
	return (flags & 0xFFFF) == 0xFFFF || (type < 12 && (flags & bits[type]) != 0);
}

API LONG RegGetValueW(HANDLE key, const WCHAR *subKey, const WCHAR *valueName, DWORD flags, DWORD *type, uint8_t *data, DWORD *length)
{
	struct key_handle *handle;
	struct key *found;
	LONG status = locked_find(key, subKey, &handle, &found);
	struct value *value = status == ERROR_SUCCESS ? find_value(found, valueName) : NULL;
	if (status == ERROR_SUCCESS && value == NULL)
		status = ERROR_FILE_NOT_FOUND;
	if (status == ERROR_SUCCESS && !type_allowed(flags, value->type))
		status = ERROR_UNSUPPORTED_TYPE;
	if (status == ERROR_SUCCESS)
		status = read_value(value, type, data, length);
	pthread_mutex_unlock(&win32_lock);
	return status;
}

API LONG RegQueryValueExW(HANDLE key, const WCHAR *valueName, DWORD *reserved, DWORD *type, uint8_t *data, DWORD *length)
{
	(void)reserved;
	return RegGetValueW(key, NULL, valueName, 0xFFFF, type, data, length);
}

static LONG set_value(HANDLE key, const WCHAR *subKey, const WCHAR *valueName, DWORD type, const uint8_t *data, DWORD length)
{
	struct key_handle *handle;
	struct key *found;
	pthread_mutex_lock(&win32_lock);
	LONG status = resolve(key, &handle);
	if (status == ERROR_SUCCESS && (handle->access & KEY_SET_VALUE) == 0)
		status = ERROR_ACCESS_DENIED;
	if (status == ERROR_SUCCESS)
		status = usable(handle);
	if (status == ERROR_SUCCESS)
		status = walk(handle->key, subKey, TRUE, NULL, handle->transaction, &found, NULL);
	if (status == ERROR_SUCCESS)
	{
		record_value_change(handle->transaction, found, valueName);
		store_value(found, valueName, type, data, length);
	}
	pthread_mutex_unlock(&win32_lock);
	return status;
}

API LONG RegSetValueExW(HANDLE key, const WCHAR *valueName, DWORD reserved, DWORD type, const uint8_t *data, DWORD length)
{
	(void)reserved;
	return set_value(key, NULL, valueName, type, data, length);
}

API LONG RegSetKeyValueW(HANDLE key, const WCHAR *subKey, const WCHAR *valueName, DWORD type, const uint8_t *data, DWORD length)
{
	return set_value(key, subKey, valueName, type, data, length);
}

API LONG RegDeleteKeyValueW(HANDLE key, const WCHAR *subKey, const WCHAR *valueName)
{
	struct key_handle *handle;
	struct key *found;
	LONG status = locked_find(key, subKey, &handle, &found);
	struct value *value = status == ERROR_SUCCESS ? find_value(found, valueName) : NULL;
	if (status == ERROR_SUCCESS && (handle->access & KEY_SET_VALUE) == 0)
		status = ERROR_ACCESS_DENIED;
	else if (status == ERROR_SUCCESS && value == NULL)
		status = ERROR_FILE_NOT_FOUND;
	else if (status == ERROR_SUCCESS)
		status = usable(handle);
	if (status == ERROR_SUCCESS)
	{
		record_value_change(handle->transaction, found, valueName);
		remove_value(found, value);
	}
	pthread_mutex_unlock(&win32_lock);
	return status;
}

API LONG RegDeleteValueW(HANDLE key, const WCHAR *valueName)
{
	return RegDeleteKeyValueW(key, NULL, valueName);
}

/* Copies a name into a buffer whose length counts characters with the null on the way in and
   without it on the way out. */
static LONG copy_out(const WCHAR *name, WCHAR *buffer, DWORD *length)
{
	size_t size = u16len(name);
	if (*length < size + 1)
		return ERROR_MORE_DATA;
	memcpy(buffer, name, (size + 1) * sizeof(WCHAR));
	*length = (DWORD)size;
	return ERROR_SUCCESS;
}

/* Lengths count characters without the null, data in bytes. */
API LONG RegQueryInfoKeyW(HANDLE key, WCHAR *class_name, DWORD *classLength, DWORD *reserved, DWORD *subKeyCount, DWORD *maxSubKeyLength, DWORD *maxClassLength,
	DWORD *valueCount, DWORD *maxValueNameLength, DWORD *maxValueLength, DWORD *securityDescriptorLength, uint64_t *lastWriteTime)
{
	(void)reserved;
	struct key_handle *handle;
	pthread_mutex_lock(&win32_lock);
	LONG status = resolve(key, &handle);
	if (status == ERROR_SUCCESS)
	{
		struct key *found = handle->key;
		DWORD subKeys = 0, classes = 0, names = 0, sizes = 0;
		for (size_t i = 0; i < found->child_count; i++)
		{
			DWORD name = (DWORD)u16len(found->children[i]->name), class_length = (DWORD)u16len(found->children[i]->class_name);
			subKeys = name > subKeys ? name : subKeys;
			classes = class_length > classes ? class_length : classes;
		}
		for (size_t i = 0; i < found->value_count; i++)
		{
			DWORD name = (DWORD)u16len(found->values[i].name);
			names = name > names ? name : names;
			sizes = found->values[i].size > sizes ? found->values[i].size : sizes;
		}
		if (class_name && classLength)
			status = copy_out(found->class_name, class_name, classLength);
		else if (classLength)
			*classLength = (DWORD)u16len(found->class_name);
		if (subKeyCount) *subKeyCount = (DWORD)found->child_count;
		if (maxSubKeyLength) *maxSubKeyLength = subKeys;
		if (maxClassLength) *maxClassLength = classes;
		if (valueCount) *valueCount = (DWORD)found->value_count;
		if (maxValueNameLength) *maxValueNameLength = names;
		if (maxValueLength) *maxValueLength = sizes;
		if (securityDescriptorLength) *securityDescriptorLength = 0;
		if (lastWriteTime) *lastWriteTime = found->last_write;
	}
	pthread_mutex_unlock(&win32_lock);
	return status;
}

API LONG RegEnumKeyExW(HANDLE key, DWORD index, WCHAR *name, DWORD *nameLength, DWORD *reserved, WCHAR *class_name, DWORD *classLength, uint64_t *lastWriteTime)
{
	(void)reserved;
	struct key_handle *handle;
	pthread_mutex_lock(&win32_lock);
	LONG status = resolve(key, &handle);
	if (status == ERROR_SUCCESS && index >= handle->key->child_count)
		status = ERROR_NO_MORE_ITEMS;
	if (status == ERROR_SUCCESS)
	{
		struct key *child = handle->key->children[index];
		status = copy_out(child->name, name, nameLength);
		if (status == ERROR_SUCCESS && class_name && classLength)
			status = copy_out(child->class_name, class_name, classLength);
		if (lastWriteTime)
			*lastWriteTime = child->last_write;
	}
	pthread_mutex_unlock(&win32_lock);
	return status;
}

API LONG RegEnumValueW(HANDLE key, DWORD index, WCHAR *name, DWORD *nameLength, DWORD *reserved, DWORD *type, uint8_t *data, DWORD *dataLength)
{
	(void)reserved;
	struct key_handle *handle;
	pthread_mutex_lock(&win32_lock);
	LONG status = resolve(key, &handle);
	if (status == ERROR_SUCCESS && index >= handle->key->value_count)
		status = ERROR_NO_MORE_ITEMS;
	if (status == ERROR_SUCCESS)
	{
		struct value *value = &handle->key->values[index];
		status = copy_out(value->name, name, nameLength);
		if (status == ERROR_SUCCESS)
			status = read_value(value, type, data, dataLength);
	}
	pthread_mutex_unlock(&win32_lock);
	return status;
}
