/*
 * Win32 stand-in, ktmw32 part: a Kernel Transaction Manager with transactions, transaction
 * managers, resource managers and enlistments, a two-phase commit driven by the enlistments'
 * answers, and undo records that a rollback plays back. It is a small replacement for Windows'
 * ktmw32.dll written from Privivio's calls, not Windows code.
 */
#define _GNU_SOURCE
#include <fcntl.h>
#include <stdlib.h>
#include <string.h>
#include <sys/random.h>
#include <time.h>
#include <unistd.h>

#include "win32.h"

#define NOTIFY_PREPREPARE 0x1
#define NOTIFY_PREPARE 0x2
#define NOTIFY_COMMIT 0x4
#define NOTIFY_ROLLBACK 0x8
#define NOTIFY_PREPREPARE_COMPLETE 0x10
#define OUTCOME_UNDETERMINED 0
#define OUTCOME_COMMITTED 1
#define OUTCOME_ABORTED 2
#define INFINITE 0xFFFFFFFF

typedef struct { uint8_t bytes[16]; } GUID;

struct undo_record
{
	void (*undo)(void *);
	void (*forget)(void *);
	void *data;
	struct undo_record *next;
};

struct transaction_manager
{
	int references;
	GUID id;
	int64_t clock;
	struct transaction_manager *next;
};

struct resource_manager
{
	int references;
	GUID id;
	struct transaction_manager *manager;
	struct notification *queue;
	struct resource_manager *next;
};

struct notification
{
	void *key;
	DWORD type;
	int64_t clock;
	struct notification *next;
};

struct transaction
{
	int references;
	GUID id;
	WCHAR description[256];
	DWORD timeout;
	struct timespec created;
	struct timespec started;	/* when the timeout began to count */
	DWORD outcome;
	int phase;		/* 0 active; 1 pre-prepare, 2 prepare, 3 commit while committing */
	int target;		/* the last phase that runs without a further request */
	int pending;	/* answers still awaited in this phase */
	BOOL reported;
	struct undo_record *undo;
	struct transaction *next;
};

struct enlistment
{
	int references;
	GUID id;
	struct resource_manager *manager;
	struct transaction *transaction;
	DWORD mask;
	BOOL superior;
	BOOL read_only;
	DWORD awaited;	/* the notification whose answer is due, or 0 */
	void *key;
	struct enlistment *next;
};

static struct transaction_manager *managers;
static struct resource_manager *resource_managers;
static struct transaction *transactions;
static struct enlistment *enlistments;

static void new_guid(GUID *id)
{
	if (getrandom(id->bytes, sizeof id->bytes, 0) != (ssize_t)sizeof id->bytes)
		for (size_t i = 0; i < sizeof id->bytes; i++)
			id->bytes[i] = (uint8_t)rand();
	id->bytes[7] = (uint8_t)((id->bytes[7] & 0x0F) | 0x40);
	id->bytes[8] = (uint8_t)((id->bytes[8] & 0x3F) | 0x80);
}

/* Unlinks an object from one of the lists above; every list links through its next field. */
#define UNLINK(list, object) do { __typeof__(list) *link = &(list); while (*link && *link != (object)) link = &(*link)->next; if (*link) *link = (object)->next; } while (0)
#define FIND(list, guid, result) do { result = list; while (result && memcmp(&result->id, (guid), sizeof(GUID)) != 0) result = result->next; } while (0)

static void release_manager(void *object)
{
	struct transaction_manager *manager = object;
	if (--manager->references > 0)
		return;
	UNLINK(managers, manager);
	free(manager);
}

static void release_resource_manager(void *object)
{
	struct resource_manager *manager = object;
	if (--manager->references > 0)
		return;
	UNLINK(resource_managers, manager);
	while (manager->queue)
	{
		struct notification *next = manager->queue->next;
		free(manager->queue);
		manager->queue = next;
	}
	release_manager(manager->manager);
	free(manager);
}

/* Queues a notification for an enlistment that asked for it; the clock moves with each. */
static void notify(struct enlistment *enlistment, DWORD type)
{
	if ((enlistment->mask & type) == 0)
		return;
	struct notification *notification = calloc(1, sizeof *notification);
	struct notification **tail = &enlistment->manager->queue;
	notification->key = enlistment->key;
	notification->type = type;
	notification->clock = ++enlistment->manager->manager->clock;
	while (*tail)
		tail = &(*tail)->next;
	*tail = notification;
	pthread_cond_broadcast(&win32_changed);
}

static void end_transaction(struct transaction *transaction, DWORD outcome)
{
	struct undo_record *record = transaction->undo;
	if (outcome == OUTCOME_COMMITTED)
	{
		struct enlistment *enlistment = enlistments;
		while (enlistment && enlistment->transaction != transaction)
			enlistment = enlistment->next;
		files_committed(transaction, enlistment != NULL);
	}
	transaction->undo = NULL;
	while (record)
	{
		struct undo_record *next = record->next;
		if (outcome == OUTCOME_ABORTED)
			record->undo(record->data);
		else
			record->forget(record->data);
		free(record);
		record = next;
	}
	transaction->outcome = outcome;
	transaction->phase = 0;
	transaction->target = 0;
	transaction->pending = 0;
	for (struct enlistment *enlistment = enlistments; enlistment; enlistment = enlistment->next)
	{
		if (enlistment->transaction != transaction)
			continue;
		enlistment->awaited = 0;
		if (outcome == OUTCOME_ABORTED && !enlistment->read_only)
			notify(enlistment, NOTIFY_ROLLBACK);
	}
	pthread_cond_broadcast(&win32_changed);
}

/* Runs the commit's phases while no answer is due and the target phase is not passed. A
   superior enlistment hears PrePrepareComplete, PrepareComplete and CommitComplete. */
static void advance(struct transaction *transaction)
{
	while (transaction->pending == 0 && transaction->outcome == OUTCOME_UNDETERMINED && transaction->target > 0)
	{
		if (!transaction->reported)
		{
			transaction->reported = TRUE;
			for (struct enlistment *enlistment = enlistments; enlistment; enlistment = enlistment->next)
				if (enlistment->transaction == transaction && enlistment->superior)
					notify(enlistment, (DWORD)NOTIFY_PREPREPARE_COMPLETE << (transaction->phase - 1));
			if (transaction->phase == 3)
			{
				end_transaction(transaction, OUTCOME_COMMITTED);
				return;
			}
		}
		if (transaction->phase >= transaction->target)
			return;
		transaction->phase++;
		transaction->reported = FALSE;
		DWORD type = (DWORD)NOTIFY_PREPREPARE << (transaction->phase - 1);
		for (struct enlistment *enlistment = enlistments; enlistment; enlistment = enlistment->next)
		{
			if (enlistment->transaction != transaction || enlistment->superior || enlistment->read_only || (enlistment->mask & type) == 0)
				continue;
			enlistment->awaited = type;
			transaction->pending++;
			notify(enlistment, type);
		}
	}
}

static int64_t milliseconds_since(const struct timespec *time)
{
	struct timespec now;
	clock_gettime(CLOCK_MONOTONIC, &now);
	return (now.tv_sec - time->tv_sec) * 1000 + (now.tv_nsec - time->tv_nsec) / 1000000;
}

/* The milliseconds left before a transaction's timeout, or -1 when none counts: no timeout,
   an outcome, or a commit past its decision. */
static int64_t time_left(struct transaction *transaction)
{
	if (transaction->timeout == 0 || transaction->outcome != OUTCOME_UNDETERMINED || transaction->phase == 3)
		return -1;
	int64_t left = transaction->timeout - milliseconds_since(&transaction->started);
	return left > 0 ? left : 0;
}

static BOOL timed_out(struct transaction *transaction)
{
	return time_left(transaction) == 0;
}

/* The CLOCK_REALTIME time, which win32_changed waits by, some milliseconds from now. */
static struct timespec realtime_after(int64_t milliseconds)
{
	struct timespec until;
	clock_gettime(CLOCK_REALTIME, &until);
	until.tv_sec += milliseconds / 1000;
	until.tv_nsec += (long)(milliseconds % 1000) * 1000000;
	if (until.tv_nsec >= 1000000000)
	{
		until.tv_sec++;
		until.tv_nsec -= 1000000000;
	}
	return until;
}

/* Rolls each transaction back when its timeout passes; sleeps until the nearest timeout or a
   change. One thread, started with the first transaction, watches them all. */
static void *watch_timeouts(void *unused)
{
	(void)unused;
	pthread_mutex_lock(&win32_lock);
	for (;;)
	{
		int64_t wait = -1;
		for (struct transaction *transaction = transactions; transaction; transaction = transaction->next)
		{
			int64_t left = time_left(transaction);
			if (left == 0)
				end_transaction(transaction, OUTCOME_ABORTED);
			else if (left > 0 && (wait < 0 || left < wait))
				wait = left;
		}
		struct timespec until = realtime_after(wait + 1);
		if (wait < 0)
			pthread_cond_wait(&win32_changed, &win32_lock);
		else
			pthread_cond_timedwait(&win32_changed, &win32_lock, &until);
	}
	return NULL;
}

static void start_watch(void)
{
	pthread_t thread;
	if (pthread_create(&thread, NULL, watch_timeouts, NULL) == 0)
		pthread_detach(thread);
}

/* A transaction whose timeout has passed and that the watch has not yet reached rolls back here. */
static struct transaction *get_transaction(HANDLE handle)
{
	struct transaction *transaction = handle_get(handle, HANDLE_TRANSACTION);
	if (transaction && timed_out(transaction))
		end_transaction(transaction, OUTCOME_ABORTED);
	return transaction;
}

static BOOL ended(struct transaction *transaction)
{
	if (transaction->outcome == OUTCOME_COMMITTED)
		return fail(ERROR_TRANSACTION_ALREADY_COMMITTED);
	if (transaction->outcome == OUTCOME_ABORTED)
		return fail(ERROR_TRANSACTION_ALREADY_ABORTED);
	return TRUE;
}

static void release_transaction(void *object)
{
	struct transaction *transaction = object;
	if (--transaction->references > 0)
		return;
	if (transaction->outcome == OUTCOME_UNDETERMINED)
		end_transaction(transaction, OUTCOME_ABORTED);
	UNLINK(transactions, transaction);
	free(transaction);
}

static void release_enlistment(void *object)
{
	struct enlistment *enlistment = object;
	if (--enlistment->references > 0)
		return;
	UNLINK(enlistments, enlistment);
	struct transaction *transaction = enlistment->transaction;
	if (enlistment->awaited && transaction->phase > 0)
		transaction->pending--;
	/* An enlistment that leaves before the outcome without ReadOnly takes the transaction down. */
	if (transaction->outcome == OUTCOME_UNDETERMINED && !enlistment->read_only)
		end_transaction(transaction, OUTCOME_ABORTED);
	else
		advance(transaction);
	release_transaction(transaction);
	release_resource_manager(enlistment->manager);
	free(enlistment);
}

/* What the registry and the transacted file calls use (see win32.h). */
void *transaction_acquire(HANDLE handle)
{
	if (handle == NULL)
		return NULL;
	pthread_mutex_lock(&win32_lock);
	struct transaction *transaction = get_transaction(handle);
	if (transaction)
		transaction->references++;
	pthread_mutex_unlock(&win32_lock);
	return transaction;
}

void transaction_release(void *transaction)
{
	pthread_mutex_lock(&win32_lock);
	release_transaction(transaction);
	pthread_mutex_unlock(&win32_lock);
}

BOOL transaction_is_active(void *object)
{
	struct transaction *transaction = object;
	if (timed_out(transaction))
		end_transaction(transaction, OUTCOME_ABORTED);
	if (transaction->outcome != OUTCOME_UNDETERMINED || transaction->phase != 0)
		return fail(ERROR_TRANSACTION_NOT_ACTIVE);
	return TRUE;
}

void transaction_record(void *object, void (*undo)(void *), void (*forget)(void *), void *data)
{
	struct transaction *transaction = object;
	struct undo_record *record = malloc(sizeof *record);
	record->undo = undo;
	record->forget = forget;
	record->data = data;
	record->next = transaction->undo;
	transaction->undo = record;
}

int64_t transaction_age(void *object)
{
	return milliseconds_since(&((struct transaction *)object)->created);
}

void transaction_id(void *object, void *id)
{
	memcpy(id, &((struct transaction *)object)->id, sizeof(GUID));
}

int transaction_state(void *object)
{
	struct transaction *transaction = object;
	return transaction->outcome != OUTCOME_UNDETERMINED ? 3 : transaction->phase >= 2 ? 2 : 1;
}

void *transaction_next(void *object)
{
	struct transaction *transaction = object ? ((struct transaction *)object)->next : transactions;
	while (transaction && transaction->outcome != OUTCOME_UNDETERMINED)
		transaction = transaction->next;
	return transaction;
}

void *transaction_find(const void *id)
{
	struct transaction *transaction;
	FIND(transactions, id, transaction);
	return transaction;
}

/* Walks a transaction's undo records from the newest; the caller holds the lock. */
void *transaction_undo_data(void *object, void **cursor, void (*undo)(void *))
{
	struct undo_record *record = *cursor ? ((struct undo_record *)*cursor)->next : ((struct transaction *)object)->undo;
	while (record && record->undo != undo)
		record = record->next;
	*cursor = record;
	return record ? record->data : NULL;
}

static HANDLE open_transaction(struct transaction *transaction)
{
	transaction->references++;
	return handle_new(HANDLE_TRANSACTION, transaction, release_transaction);
}

API HANDLE CreateTransaction(void *security, GUID *unitOfWork, DWORD options, intptr_t isolationLevel, intptr_t isolationFlags, DWORD timeout, const WCHAR *description)
{
	(void)security; (void)unitOfWork; (void)options; (void)isolationLevel; (void)isolationFlags;
	size_t length = description ? u16len(description) : 0;
	if (length >= 256)
		return (errno = ERROR_INVALID_PARAMETER, INVALID_HANDLE_VALUE);
	struct transaction *transaction = calloc(1, sizeof *transaction);
	new_guid(&transaction->id);
	if (length)
		memcpy(transaction->description, description, length * sizeof(WCHAR));
	transaction->timeout = timeout;
	clock_gettime(CLOCK_MONOTONIC, &transaction->created);
	transaction->started = transaction->created;
	static pthread_once_t watch = PTHREAD_ONCE_INIT;
	pthread_once(&watch, start_watch);
	pthread_mutex_lock(&win32_lock);
	transaction->next = transactions;
	transactions = transaction;
	pthread_cond_broadcast(&win32_changed);
	HANDLE handle = open_transaction(transaction);
	pthread_mutex_unlock(&win32_lock);
	return handle;
}

API HANDLE OpenTransaction(DWORD access, const GUID *id)
{
	(void)access;
	struct transaction *transaction;
	pthread_mutex_lock(&win32_lock);
	FIND(transactions, id, transaction);
	HANDLE handle = transaction ? open_transaction(transaction) : INVALID_HANDLE_VALUE;
	pthread_mutex_unlock(&win32_lock);
	if (transaction == NULL)
		errno = ERROR_TRANSACTION_NOT_FOUND;
	return handle;
}

API BOOL GetTransactionId(HANDLE handle, GUID *id)
{
	struct transaction *transaction = handle_get(handle, HANDLE_TRANSACTION);
	if (transaction == NULL)
		return FALSE;
	*id = transaction->id;
	return TRUE;
}

/* The description buffer's length counts characters, as Privivio passes it. */
API BOOL GetTransactionInformation(HANDLE handle, DWORD *outcome, DWORD *isolationLevel, DWORD *isolationFlags, DWORD *timeout, DWORD bufferLength, WCHAR *description)
{
	pthread_mutex_lock(&win32_lock);
	struct transaction *transaction = get_transaction(handle);
	BOOL result = transaction != NULL;
	if (result)
	{
		size_t length = u16len(transaction->description);
		if (outcome) *outcome = transaction->outcome;
		if (isolationLevel) *isolationLevel = 0;
		if (isolationFlags) *isolationFlags = 0;
		if (timeout) *timeout = transaction->timeout;
		if (description && bufferLength <= length)
			result = fail(ERROR_INSUFFICIENT_BUFFER);
		else if (description)
			memcpy(description, transaction->description, (length + 1) * sizeof(WCHAR));
	}
	pthread_mutex_unlock(&win32_lock);
	return result;
}

API BOOL SetTransactionInformation(HANDLE handle, intptr_t isolationLevel, intptr_t isolationFlags, DWORD timeout, const WCHAR *description)
{
	(void)isolationLevel; (void)isolationFlags;
	size_t length = description ? u16len(description) : 0;
	if (length >= 256)
		return fail(ERROR_INVALID_PARAMETER);
	pthread_mutex_lock(&win32_lock);
	struct transaction *transaction = get_transaction(handle);
	BOOL result = transaction != NULL && ended(transaction);
	if (result)
	{
		memset(transaction->description, 0, sizeof transaction->description);
		if (length)
			memcpy(transaction->description, description, length * sizeof(WCHAR));
		transaction->timeout = timeout;
		clock_gettime(CLOCK_MONOTONIC, &transaction->started);
		pthread_cond_broadcast(&win32_changed);
	}
	pthread_mutex_unlock(&win32_lock);
	return result;
}

/* Starts or resumes the commit up to the target phase; with wait, until the outcome. */
static BOOL commit(struct transaction *transaction, int target, BOOL wait)
{
	if (!ended(transaction))
		return FALSE;
	if (transaction->target < target)
		transaction->target = target;
	if (transaction->phase == 0)
		transaction->reported = TRUE;
	advance(transaction);
	while (wait && transaction->outcome == OUTCOME_UNDETERMINED)
		pthread_cond_wait(&win32_changed, &win32_lock);
	return transaction->outcome == OUTCOME_ABORTED && wait ? fail(ERROR_TRANSACTION_ALREADY_ABORTED) : TRUE;
}

static BOOL commit_handle(HANDLE handle, BOOL wait)
{
	pthread_mutex_lock(&win32_lock);
	struct transaction *transaction = get_transaction(handle);
	BOOL result = transaction != NULL && commit(transaction, 3, wait);
	pthread_mutex_unlock(&win32_lock);
	return result;
}

API BOOL CommitTransaction(HANDLE handle)
{
	return commit_handle(handle, TRUE);
}

API BOOL CommitTransactionAsync(HANDLE handle)
{
	return commit_handle(handle, FALSE);
}

/* A rollback undoes the recorded changes at once and tells the enlistments; once the commit
   phase has begun the outcome is fixed. */
static BOOL rollback(struct transaction *transaction)
{
	if (!ended(transaction))
		return FALSE;
	if (transaction->phase == 3)
		return fail(ERROR_TRANSACTION_REQUEST_NOT_VALID);
	end_transaction(transaction, OUTCOME_ABORTED);
	return TRUE;
}

static BOOL rollback_handle(HANDLE handle)
{
	pthread_mutex_lock(&win32_lock);
	struct transaction *transaction = get_transaction(handle);
	BOOL result = transaction != NULL && rollback(transaction);
	pthread_mutex_unlock(&win32_lock);
	return result;
}

API BOOL RollbackTransaction(HANDLE handle)
{
	return rollback_handle(handle);
}

API BOOL RollbackTransactionAsync(HANDLE handle)
{
	return rollback_handle(handle);
}

static HANDLE open_manager(struct transaction_manager *manager)
{
	manager->references++;
	return handle_new(HANDLE_TRANSACTION_MANAGER, manager, release_manager);
}

static struct transaction_manager *new_manager(const GUID *id)
{
	struct transaction_manager *manager = calloc(1, sizeof *manager);
	manager->id = *id;
	manager->next = managers;
	managers = manager;
	return manager;
}

/* A volatile manager has no log; any other one writes its id into a new log file. */
API HANDLE CreateTransactionManager(void *security, const WCHAR *logFileName, DWORD options, intptr_t commitStrength)
{
	(void)security; (void)commitStrength;
	GUID id;
	new_guid(&id);
	if ((options & 1) != (logFileName == NULL))
		return (errno = ERROR_INVALID_PARAMETER, INVALID_HANDLE_VALUE);
	if (logFileName)
	{
		char *path = utf8_from_utf16(logFileName);
		int file = open(path, O_WRONLY | O_CREAT | O_EXCL, 0644);
		free(path);
		if (file < 0)
			return (errno = win32_error_from_errno(errno), INVALID_HANDLE_VALUE);
		ssize_t written = write(file, id.bytes, sizeof id.bytes);
		close(file);
		if (written != (ssize_t)sizeof id.bytes)
			return (errno = ERROR_ACCESS_DENIED, INVALID_HANDLE_VALUE);
	}
	pthread_mutex_lock(&win32_lock);
	HANDLE handle = open_manager(new_manager(&id));
	pthread_mutex_unlock(&win32_lock);
	return handle;
}

/* Finds the manager whose id the log file holds; one not in memory comes back from its log. */
API HANDLE OpenTransactionManager(const WCHAR *logFileName, DWORD access, DWORD options)
{
	(void)access; (void)options;
	GUID id;
	if (logFileName == NULL)
		return (errno = ERROR_INVALID_PARAMETER, INVALID_HANDLE_VALUE);
	char *path = utf8_from_utf16(logFileName);
	int file = open(path, O_RDONLY);
	free(path);
	if (file < 0)
		return (errno = win32_error_from_errno(errno), INVALID_HANDLE_VALUE);
	ssize_t count = read(file, id.bytes, sizeof id.bytes);
	close(file);
	if (count != (ssize_t)sizeof id.bytes)
		return (errno = ERROR_TRANSACTIONMANAGER_NOT_FOUND, INVALID_HANDLE_VALUE);
	struct transaction_manager *manager;
	pthread_mutex_lock(&win32_lock);
	FIND(managers, &id, manager);
	HANDLE handle = open_manager(manager ? manager : new_manager(&id));
	pthread_mutex_unlock(&win32_lock);
	return handle;
}

API HANDLE OpenTransactionManagerById(const GUID *id, DWORD access, DWORD options)
{
	(void)access; (void)options;
	struct transaction_manager *manager;
	pthread_mutex_lock(&win32_lock);
	FIND(managers, id, manager);
	HANDLE handle = manager ? open_manager(manager) : INVALID_HANDLE_VALUE;
	pthread_mutex_unlock(&win32_lock);
	if (manager == NULL)
		errno = ERROR_TRANSACTIONMANAGER_NOT_FOUND;
	return handle;
}

/* Nothing is in doubt after a restart here, so recovery has nothing to do. */
API BOOL RecoverTransactionManager(HANDLE handle)
{
	return handle_get(handle, HANDLE_TRANSACTION_MANAGER) != NULL;
}

API BOOL GetTransactionManagerId(HANDLE handle, GUID *id)
{
	struct transaction_manager *manager = handle_get(handle, HANDLE_TRANSACTION_MANAGER);
	if (manager == NULL)
		return FALSE;
	*id = manager->id;
	return TRUE;
}

API BOOL GetCurrentClockTransactionManager(HANDLE handle, int64_t *clock)
{
	pthread_mutex_lock(&win32_lock);
	struct transaction_manager *manager = handle_get(handle, HANDLE_TRANSACTION_MANAGER);
	if (manager)
		*clock = manager->clock;
	pthread_mutex_unlock(&win32_lock);
	return manager != NULL;
}

static HANDLE open_resource_manager(struct resource_manager *manager)
{
	manager->references++;
	return handle_new(HANDLE_RESOURCE_MANAGER, manager, release_resource_manager);
}

static struct resource_manager *find_resource_manager(struct transaction_manager *manager, const GUID *id)
{
	struct resource_manager *found = resource_managers;
	while (found && (found->manager != manager || memcmp(&found->id, id, sizeof *id) != 0))
		found = found->next;
	return found;
}

API HANDLE CreateResourceManager(void *security, const GUID *id, DWORD options, HANDLE transactionManager, const WCHAR *description)
{
	(void)security; (void)options; (void)description;
	HANDLE handle = INVALID_HANDLE_VALUE;
	pthread_mutex_lock(&win32_lock);
	struct transaction_manager *manager = handle_get(transactionManager, HANDLE_TRANSACTION_MANAGER);
	if (manager && find_resource_manager(manager, id))
		errno = ERROR_ALREADY_EXISTS;
	else if (manager)
	{
		struct resource_manager *resource = calloc(1, sizeof *resource);
		resource->id = *id;
		resource->manager = manager;
		manager->references++;
		resource->next = resource_managers;
		resource_managers = resource;
		handle = open_resource_manager(resource);
	}
	pthread_mutex_unlock(&win32_lock);
	return handle;
}

API HANDLE OpenResourceManager(DWORD access, HANDLE transactionManager, const GUID *id)
{
	(void)access;
	HANDLE handle = INVALID_HANDLE_VALUE;
	pthread_mutex_lock(&win32_lock);
	struct transaction_manager *manager = handle_get(transactionManager, HANDLE_TRANSACTION_MANAGER);
	struct resource_manager *resource = manager ? find_resource_manager(manager, id) : NULL;
	if (resource)
		handle = open_resource_manager(resource);
	else if (manager)
		errno = ERROR_RESOURCEMANAGER_NOT_FOUND;
	pthread_mutex_unlock(&win32_lock);
	return handle;
}

API BOOL RecoverResourceManager(HANDLE handle)
{
	return handle_get(handle, HANDLE_RESOURCE_MANAGER) != NULL;
}

/* Hands out the oldest notification, laid out and aligned as Windows does: key, type, virtual
   clock, argument length; waits up to timeout milliseconds. */
API BOOL GetNotificationResourceManager(HANDLE handle, uint8_t *buffer, DWORD length, DWORD timeout, DWORD *returned)
{
	struct record { void *key; DWORD type; int64_t clock; int32_t argumentLength; };
	const DWORD size = sizeof(struct record);
	struct timespec until = realtime_after(timeout);
	pthread_mutex_lock(&win32_lock);
	struct resource_manager *manager = handle_get(handle, HANDLE_RESOURCE_MANAGER);
	BOOL result = manager != NULL;
	if (result)
		manager->references++;
	while (result && manager->queue == NULL)
	{
		if (timeout == 0 || (timeout != INFINITE && pthread_cond_timedwait(&win32_changed, &win32_lock, &until) != 0 && manager->queue == NULL))
			result = fail(WAIT_TIMEOUT);
		else if (timeout == INFINITE)
			pthread_cond_wait(&win32_changed, &win32_lock);
	}
	if (result && length < size)
	{
		result = fail(ERROR_INSUFFICIENT_BUFFER);
		if (returned)
			*returned = size;
	}
	else if (result)
	{
		struct notification *notification = manager->queue;
		struct record record = { notification->key, notification->type, notification->clock, 0 };
		manager->queue = notification->next;
		memcpy(buffer, &record, size);
		if (returned)
			*returned = size;
		free(notification);
	}
	if (manager)
		release_resource_manager(manager);
	pthread_mutex_unlock(&win32_lock);
	return result;
}

static HANDLE open_enlistment(struct enlistment *enlistment)
{
	enlistment->references++;
	return handle_new(HANDLE_ENLISTMENT, enlistment, release_enlistment);
}

API HANDLE CreateEnlistment(void *security, HANDLE resourceManager, HANDLE transactionHandle, DWORD mask, DWORD options, void *key)
{
	(void)security;
	HANDLE handle = INVALID_HANDLE_VALUE;
	pthread_mutex_lock(&win32_lock);
	struct resource_manager *manager = handle_get(resourceManager, HANDLE_RESOURCE_MANAGER);
	struct transaction *transaction = manager ? get_transaction(transactionHandle) : NULL;
	if (transaction && transaction_is_active(transaction))
	{
		struct enlistment *enlistment = calloc(1, sizeof *enlistment);
		new_guid(&enlistment->id);
		enlistment->manager = manager;
		enlistment->transaction = transaction;
		enlistment->mask = mask;
		enlistment->superior = (options & 1) != 0;
		enlistment->key = key;
		manager->references++;
		transaction->references++;
		enlistment->next = enlistments;
		enlistments = enlistment;
		handle = open_enlistment(enlistment);
	}
	pthread_mutex_unlock(&win32_lock);
	return handle;
}

API HANDLE OpenEnlistment(DWORD access, HANDLE resourceManager, const GUID *id)
{
	(void)access;
	HANDLE handle = INVALID_HANDLE_VALUE;
	pthread_mutex_lock(&win32_lock);
	struct resource_manager *manager = handle_get(resourceManager, HANDLE_RESOURCE_MANAGER);
	struct enlistment *enlistment = enlistments;
	while (enlistment && (enlistment->manager != manager || memcmp(&enlistment->id, id, sizeof *id) != 0))
		enlistment = enlistment->next;
	if (manager && enlistment)
		handle = open_enlistment(enlistment);
	else if (manager)
		errno = ERROR_ENLISTMENT_NOT_FOUND;
	pthread_mutex_unlock(&win32_lock);
	return handle;
}

API BOOL GetEnlistmentId(HANDLE handle, GUID *id)
{
	struct enlistment *enlistment = handle_get(handle, HANDLE_ENLISTMENT);
	if (enlistment == NULL)
		return FALSE;
	*id = enlistment->id;
	return TRUE;
}

API BOOL RecoverEnlistment(HANDLE handle, void *key)
{
	(void)key;
	return handle_get(handle, HANDLE_ENLISTMENT) != NULL;
}

/* An answer to the notification that the enlistment is due to answer; the clock it names, if
   later, becomes the manager's. */
static BOOL answer(HANDLE handle, const int64_t *clock, DWORD type)
{
	pthread_mutex_lock(&win32_lock);
	struct enlistment *enlistment = handle_get(handle, HANDLE_ENLISTMENT);
	BOOL result = enlistment != NULL;
	if (result && type == NOTIFY_ROLLBACK)
		result = enlistment->transaction->outcome == OUTCOME_ABORTED ? TRUE : fail(ERROR_TRANSACTION_NOT_REQUESTED);
	else if (result && enlistment->awaited != type)
		result = fail(ERROR_TRANSACTION_NOT_REQUESTED);
	if (result && clock && *clock > enlistment->manager->manager->clock)
		enlistment->manager->manager->clock = *clock;
	if (result && type != NOTIFY_ROLLBACK)
	{
		enlistment->awaited = 0;
		enlistment->transaction->pending--;
		advance(enlistment->transaction);
	}
	pthread_mutex_unlock(&win32_lock);
	return result;
}

API BOOL PrePrepareComplete(HANDLE handle, const int64_t *clock) { return answer(handle, clock, NOTIFY_PREPREPARE); }
API BOOL PrepareComplete(HANDLE handle, const int64_t *clock) { return answer(handle, clock, NOTIFY_PREPARE); }
API BOOL CommitComplete(HANDLE handle, const int64_t *clock) { return answer(handle, clock, NOTIFY_COMMIT); }
API BOOL RollbackComplete(HANDLE handle, const int64_t *clock) { return answer(handle, clock, NOTIFY_ROLLBACK); }

/* No single-phase commit is ever offered, so there is nothing to reject. */
API BOOL SinglePhaseReject(HANDLE handle, const int64_t *clock)
{
	(void)clock;
	return handle_get(handle, HANDLE_ENLISTMENT) != NULL ? fail(ERROR_TRANSACTION_NOT_REQUESTED) : FALSE;
}

/* ReadOnly answers the current phase, if any, and leaves the later ones out. */
API BOOL ReadOnlyEnlistment(HANDLE handle, const int64_t *clock)
{
	(void)clock;
	pthread_mutex_lock(&win32_lock);
	struct enlistment *enlistment = handle_get(handle, HANDLE_ENLISTMENT);
	if (enlistment)
	{
		enlistment->read_only = TRUE;
		if (enlistment->awaited)
		{
			enlistment->awaited = 0;
			enlistment->transaction->pending--;
			advance(enlistment->transaction);
		}
	}
	pthread_mutex_unlock(&win32_lock);
	return enlistment != NULL;
}

/* A superior enlistment drives the commit phase by phase. */
static BOOL drive(HANDLE handle, int target)
{
	pthread_mutex_lock(&win32_lock);
	struct enlistment *enlistment = handle_get(handle, HANDLE_ENLISTMENT);
	BOOL result = enlistment != NULL;
	if (result && !enlistment->superior)
		result = fail(ERROR_TRANSACTION_REQUEST_NOT_VALID);
	else if (result)
		result = commit(enlistment->transaction, target, FALSE);
	pthread_mutex_unlock(&win32_lock);
	return result;
}

API BOOL PrePrepareEnlistment(HANDLE handle, const int64_t *clock) { (void)clock; return drive(handle, 1); }
API BOOL PrepareEnlistment(HANDLE handle, const int64_t *clock) { (void)clock; return drive(handle, 2); }
API BOOL CommitEnlistment(HANDLE handle, const int64_t *clock) { (void)clock; return drive(handle, 3); }

API BOOL RollbackEnlistment(HANDLE handle, const int64_t *clock)
{
	(void)clock;
	pthread_mutex_lock(&win32_lock);
	struct enlistment *enlistment = handle_get(handle, HANDLE_ENLISTMENT);
	BOOL result = enlistment != NULL && rollback(enlistment->transaction);
	pthread_mutex_unlock(&win32_lock);
	return result;
}
