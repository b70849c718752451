/*
 * Stand-in for the robot controller and for its maker's native adapter AdaptEventLog.dll,
 * neither of which can be had here: a small shared library with the entries that Adapt.cs
 * imports and the code calls. Built by AdaptEventLog.targets as libAdaptEventLog.dll.so.
 *
 * The controller's event log is the text file <ControllerUrl>/EVENTLOGS, the URL that EventLog
 * connects to less its domain number. One event a line, its fields separated by '|':
 *
 *   sequence number|type|domain|number|UTC time|argument|...
 *
 * type: 1 state change, 2 warning, 3 error; time: YYYY-MM-DDTHH:MM:SS; up to five arguments,
 * each f:<float>, i:<integer> or s:<text>. Lines that start with '#', and lines that do not
 * read as an event, are no events. Every call reads the file as it is then, so a line appended
 * to it is a new event; Clear and ClearAll rewrite it.
 *
 * Strings in and out are UTF-16. The events, their arguments and their strings are handed back
 * in one block below 2 GiB, since the caller reads pointers as 32 bits.
 */
#define _GNU_SOURCE
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <time.h>

#define ENONEXISTENTNAME_IE ((int)0xC0048410)
#define ERR_RMMP_ACCESS ((int)0xC0048411)
#define MAX_CLIENTS 64
#define MAX_SIZE 1000 /* events that one domain holds */
#define MAX_ARGS 5

typedef struct { int32_t type; uint32_t domain, number, nargs, ftlow, fthigh; int32_t seqno; void *args; } RobEvent;
typedef struct { int32_t kind; uint32_t value; } RobArg;
typedef struct { uint32_t seqno, type, domain, number, nargs; uint64_t filetime; char kind[MAX_ARGS]; char arg[MAX_ARGS][256]; } Event;

static struct { int used; uint32_t domain; char path[1024]; } clients[MAX_CLIENTS];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static _Thread_local char lasterr[1200] = "No error";

static int fail(int code, const char *format, ...)
{
	va_list ap;
	va_start(ap, format);
	vsnprintf(lasterr, sizeof lasterr, format, ap);
	va_end(ap);
	return code;
}

static void to_utf8(const uint16_t *s, char *out, size_t size)
{
	size_t n = 0;
	for (; *s && n + 5 < size; s++) {
		uint32_t c = *s;
		if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
		if (c < 0x80)
			out[n++] = c;
		else {
			int more = c < 0x800 ? 1 : c < 0x10000 ? 2 : 3;
			out[n++] = (0xF0 << (3 - more)) | (c >> (6 * more));
			while (more--)
				out[n++] = 0x80 | ((c >> (6 * more)) & 0x3F);
		}
	}
	out[n] = 0;
}

/* Writes s as UTF-16 to out, when out is not NULL; returns its length in 16-bit units. */
static size_t to_utf16(const char *s, uint16_t *out)
{
	const unsigned char *p = (const unsigned char *)s;
	size_t n = 0;
	while (*p) {
		uint32_t c = *p++;
		int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
		c &= 0x7F >> more;
		while (more-- && (*p & 0xC0) == 0x80)
			c = (c << 6) | (*p++ & 0x3F);
		if (c >= 0x10000) {
			if (out) {
				out[n] = 0xD800 + ((c - 0x10000) >> 10);
				out[n + 1] = 0xDC00 + (c & 0x3FF);
			}
			n += 2;
		} else if (out)
			out[n++] = c;
		else
			n++;
	}
	if (out)
		out[n] = 0;
	return n;
}

static uint16_t *new_string(const char *s)
{
	uint16_t *w = malloc((to_utf16(s, NULL) + 1) * 2);
	to_utf16(s, w);
	return w;
}

/* Maps a block below 2 GiB; its first 16 bytes hold its size. */
static char *low_alloc(size_t size)
{
	uintptr_t at;
	size = (size + 16 + 0xFFFF) & ~(size_t)0xFFFF;
	for (at = 0x10000000; at + size < 0x80000000u; at += size) {
		void *p = mmap((void *)at, size, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS | MAP_FIXED_NOREPLACE, -1, 0);
		if (p == (void *)at) {
			*(size_t *)p = size;
			return (char *)p + 16;
		}
		if (p != MAP_FAILED)
			munmap(p, size);
	}
	return NULL;
}

static int parse(const char *text, Event *e)
{
	char line[2048], *field[5 + MAX_ARGS], *save;
	struct tm t = {0};
	int n = 0, i;
	snprintf(line, sizeof line, "%s", text);
	line[strcspn(line, "\r\n")] = 0;
	if (line[0] == '#')
		return 0;
	for (char *f = strtok_r(line, "|", &save); f && n < 5 + MAX_ARGS; f = strtok_r(NULL, "|", &save))
		field[n++] = f;
	if (n < 5 || !strptime(field[4], "%Y-%m-%dT%H:%M:%S", &t))
		return 0;
	e->seqno = strtoul(field[0], NULL, 10);
	e->type = atoi(field[1]);
	e->domain = atoi(field[2]);
	e->number = atoi(field[3]);
	e->filetime = ((uint64_t)timegm(&t) + 11644473600ULL) * 10000000ULL;
	e->nargs = n - 5;
	for (i = 0; i < n - 5; i++) {
		char *a = field[5 + i];
		if (!strchr("fis", a[0]) || a[1] != ':')
			return 0;
		e->kind[i] = a[0];
		snprintf(e->arg[i], sizeof e->arg[i], "%s", a + 2);
	}
	return e->seqno > 0;
}

static int by_seqno(const void *a, const void *b)
{
	uint32_t x = ((const Event *)a)->seqno, y = ((const Event *)b)->seqno;
	return x < y ? -1 : x > y;
}

/* Reads the events of a domain (0: all), oldest first; returns their number, or a failure code. */
static int load(const char *path, uint32_t domain, Event **events)
{
	char line[2048];
	int n = 0, size = 0;
	Event e;
	FILE *f = fopen(path, "r");
	*events = NULL;
	if (!f)
		return fail(ENONEXISTENTNAME_IE, "The event log %s does not exist.", path);
	while (fgets(line, sizeof line, f))
		if (parse(line, &e) && (domain == 0 || e.domain == domain)) {
			if (n == size)
				*events = realloc(*events, (size = size ? 2 * size : 64) * sizeof(Event));
			(*events)[n++] = e;
		}
	fclose(f);
	if (n)
		qsort(*events, n, sizeof(Event), by_seqno);
	return n;
}

/* Copies the log path and domain of a client. */
static int client_log(int client, char *path, uint32_t *domain)
{
	int ok;
	pthread_mutex_lock(&lock);
	ok = client >= 0 && client < MAX_CLIENTS && clients[client].used;
	if (ok) {
		strcpy(path, clients[client].path);
		*domain = clients[client].domain;
	}
	pthread_mutex_unlock(&lock);
	return ok ? 0 : fail(ENONEXISTENTNAME_IE, "Event log client %d is not connected.", client);
}

/* Rewrites the log without the events of the client's domain, or of all domains. */
static int clear(int client, int all)
{
	char path[1024], line[2048];
	uint32_t domain;
	size_t size = 0;
	char *kept = NULL;
	Event e;
	FILE *f, *out;
	int hr = client_log(client, path, &domain);
	if (hr)
		return hr;
	if (all)
		domain = 0;
	if (!(f = fopen(path, "r")))
		return fail(ENONEXISTENTNAME_IE, "The event log %s does not exist.", path);
	out = open_memstream(&kept, &size);
	while (fgets(line, sizeof line, f))
		if (!parse(line, &e) || (domain != 0 && e.domain != domain))
			fputs(line, out);
	fclose(f);
	fclose(out);
	if (!(f = fopen(path, "w")) || fwrite(kept, 1, size, f) != size)
		hr = fail(ERR_RMMP_ACCESS, "The event log %s cannot be written.", path);
	if (f)
		fclose(f);
	free(kept);
	return hr;
}

int Connect(const uint16_t *url, uint32_t clientID, int32_t *client)
{
	char path[1024], *slash, *end;
	long domain = -1;
	int i;
	FILE *f;
	to_utf8(url, path, sizeof path);
	if ((slash = strrchr(path, '/')))
		domain = strtol(slash + 1, &end, 10);
	if (!slash || end == slash + 1 || *end || domain < 0 || domain > 20)
		return fail(ENONEXISTENTNAME_IE, "The event log domain of %s does not exist.", path);
	*slash = 0;
	if (!(f = fopen(path, "r")))
		return fail(ENONEXISTENTNAME_IE, "The event log %s does not exist.", path);
	fclose(f);
	pthread_mutex_lock(&lock);
	for (i = 0; i < MAX_CLIENTS && clients[i].used; i++)
		;
	if (i < MAX_CLIENTS) {
		clients[i].used = 1;
		clients[i].domain = domain;
		strcpy(clients[i].path, path);
		*client = i;
	}
	pthread_mutex_unlock(&lock);
	return i < MAX_CLIENTS ? 0 : fail(ERR_RMMP_ACCESS, "Too many event log clients.");
}

void Disconnect(int32_t client)
{
	pthread_mutex_lock(&lock);
	if (client >= 0 && client < MAX_CLIENTS)
		clients[client].used = 0;
	pthread_mutex_unlock(&lock);
}

int Size(int32_t client, int32_t *size)
{
	char path[1024];
	uint32_t domain;
	Event *events;
	int hr = client_log(client, path, &domain);
	if (hr)
		return hr;
	if ((*size = load(path, domain, &events)) < 0)
		return *size;
	free(events);
	return 0;
}

int MaxSize(int32_t client, int32_t *size)
{
	char path[1024];
	uint32_t domain;
	*size = MAX_SIZE;
	return client_log(client, path, &domain);
}

int Clear(int32_t client)
{
	return clear(client, 0);
}

int ClearAll(int32_t client)
{
	return clear(client, 1);
}

/* Forward (0): the events after seqNo, oldest first; Backward (1): those before it, newest first. */
int GetEvents(int32_t client, int32_t mode, uint32_t *seqNo, void **data, uint32_t *count, int32_t *size)
{
	char path[1024], *block = NULL;
	uint32_t domain, i, k, n = 0, highest = 0;
	size_t bytes = 0;
	Event *events;
	int all, hr = client_log(client, path, &domain);
	*data = NULL;
	*size = sizeof(RobEvent);
	if (hr)
		return hr;
	if ((all = load(path, domain, &events)) < 0)
		return all;
	Event **picked = malloc((all + 1) * sizeof(Event *));
	for (i = 0; i < (uint32_t)all && n < *count; i++) {
		Event *e = mode == 0 ? &events[i] : &events[all - 1 - i];
		if (mode == 0 ? e->seqno > *seqNo : e->seqno < *seqNo)
			picked[n++] = e;
	}
	for (i = 0; i < n; i++)
		for (k = 0; k < picked[i]->nargs; k++)
			if (picked[i]->kind[k] == 's')
				bytes += (to_utf16(picked[i]->arg[k], NULL) + 1) * 2;
	if (n && !(block = low_alloc(n * (sizeof(RobEvent) + MAX_ARGS * sizeof(RobArg)) + bytes)))
		hr = fail(ERR_RMMP_ACCESS, "No memory below 2 GiB for %u events.", n);
	else if (n) {
		RobEvent *out = (RobEvent *)block;
		RobArg *args = (RobArg *)(out + n);
		uint16_t *text = (uint16_t *)(args + n * MAX_ARGS);
		for (i = 0; i < n; i++, args += MAX_ARGS) {
			Event *e = picked[i];
			out[i] = (RobEvent){ e->type, e->domain, e->number, e->nargs, (uint32_t)e->filetime, (uint32_t)(e->filetime >> 32), e->seqno, args };
			for (k = 0; k < e->nargs; k++) {
				if (e->kind[k] == 'f') {
					float f = strtof(e->arg[k], NULL);
					args[k].kind = 0;
					memcpy(&args[k].value, &f, 4);
				} else if (e->kind[k] == 'i') {
					args[k].kind = 1;
					args[k].value = (uint32_t)strtol(e->arg[k], NULL, 10);
				} else {
					args[k].kind = 2;
					args[k].value = (uint32_t)(uintptr_t)text;
					text += to_utf16(e->arg[k], text) + 1;
				}
			}
			if (e->seqno > highest)
				highest = e->seqno;
		}
		*data = block;
		*seqNo = highest;
	}
	*count = hr ? 0 : n;
	free(picked);
	free(events);
	return hr;
}

void FreeEvents(void *events, uint32_t count)
{
	if (events)
		munmap((char *)events - 16, *(size_t *)((char *)events - 16));
}

int GetFloat(const void *data, float *result)
{
	memcpy(result, data, sizeof(float));
	return 0;
}

int GetLastErrorInfo(int32_t client, uint16_t **text)
{
	*text = new_string(lasterr);
	return 0;
}

void FreeString(void *text)
{
	free(text);
}

/* "ChangeCount" of <ControllerUrl>/EVENTLOGS is "-SeqNo <n>", n a checksum of the log. */
int GetAttribute(const uint16_t *url, const uint16_t *name, uint16_t **value)
{
	char path[1024], attribute[64], text[32];
	uint32_t sum = 0;
	int c;
	FILE *f;
	to_utf8(url, path, sizeof path);
	to_utf8(name, attribute, sizeof attribute);
	if (strcmp(attribute, "ChangeCount"))
		return fail(ENONEXISTENTNAME_IE, "%s has no attribute %s.", path, attribute);
	if (!(f = fopen(path, "r")))
		return fail(ENONEXISTENTNAME_IE, "The event log %s does not exist.", path);
	while ((c = getc(f)) != EOF)
		sum = sum * 31 + c;
	fclose(f);
	snprintf(text, sizeof text, "-SeqNo %u", sum);
	*value = new_string(text);
	return 0;
}
