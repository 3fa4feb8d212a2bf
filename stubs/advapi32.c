/*
 * Stand-in for the Windows Service Control Manager (advapi32), for machines that have none.
 * It exports only the functions that Win32Service imports, under the "A" names and UTF-8
 * strings that Mono resolves CharSet.Auto to. Each service is a text file in the folder that
 * ADVAPI32_STUB_DIR names (default /tmp/advapi32-stub), so the state lasts from one run to the
 * next. Start and stop change the recorded state only: nothing is launched. Errors go back
 * through errno with the Win32 codes, where Mono's GetLastWin32Error reads them.
 */
#include <dirent.h>
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

#define ERROR_MORE_DATA 234
#define ERROR_SERVICE_ALREADY_RUNNING 1056
#define ERROR_SERVICE_DOES_NOT_EXIST 1060
#define ERROR_SERVICE_NOT_ACTIVE 1062
#define ERROR_SERVICE_EXISTS 1073
#define SERVICE_STOPPED 1
#define SERVICE_RUNNING 4

typedef struct { unsigned type, state, accepted, exitcode, specific, checkpoint, hint; } STATUS;
typedef struct { char *name, *display; STATUS status; } ENUM_STATUS;
typedef struct { char name[256], display[256], path[1024], description[1024], depends[256]; unsigned state; } SERVICE;
typedef struct { char name[256]; } HANDLE;

static const char *folder(void)
{
	const char *dir = getenv("ADVAPI32_STUB_DIR");
	return dir && *dir ? dir : "/tmp/advapi32-stub";
}

/* Service names are case-insensitive, so the file is named after the lower-case name. */
static void file_of(const char *name, char *file)
{
	char *p;
	sprintf(file, "%s/%.255s", folder(), name);
	for (p = file + strlen(folder()) + 1; *p; p++)
		if (*p >= 'A' && *p <= 'Z') *p += 'a' - 'A';
}

static void field(FILE *f, const char *key, char *value, size_t size)
{
	char line[1100];
	rewind(f);
	*value = 0;
	while (fgets(line, sizeof line, f))
		if (!strncmp(line, key, strlen(key)) && line[strlen(key)] == '=') {
			line[strcspn(line, "\n")] = 0;
			snprintf(value, size, "%s", line + strlen(key) + 1);
		}
}

static int load(const char *name, SERVICE *s)
{
	char file[1100], state[16];
	FILE *f;
	file_of(name, file);
	if (!(f = fopen(file, "r"))) return 0;
	field(f, "name", s->name, sizeof s->name);
	field(f, "display", s->display, sizeof s->display);
	field(f, "path", s->path, sizeof s->path);
	field(f, "description", s->description, sizeof s->description);
	field(f, "depends", s->depends, sizeof s->depends);
	field(f, "state", state, sizeof state);
	s->state = atoi(state) ? atoi(state) : SERVICE_STOPPED;
	fclose(f);
	return 1;
}

static void save(const SERVICE *s)
{
	char file[1100];
	FILE *f;
	file_of(s->name, file);
	if (!(f = fopen(file, "w"))) return;
	fprintf(f, "name=%s\ndisplay=%s\npath=%s\ndescription=%s\ndepends=%s\nstate=%u\n",
		s->name, s->display, s->path, s->description, s->depends, s->state);
	fclose(f);
}

static HANDLE *handle(const char *name)
{
	HANDLE *h = calloc(1, sizeof *h);
	snprintf(h->name, sizeof h->name, "%s", name);
	return h;
}

static void *fail(int code)
{
	errno = code;
	return NULL;
}

static void status_of(const SERVICE *s, STATUS *status)
{
	memset(status, 0, sizeof *status);
	status->type = 0x10;
	status->state = s->state;
}

HANDLE *OpenSCManagerA(const char *machine, const char *database, unsigned access)
{
	mkdir(folder(), 0755);
	return handle("");
}

HANDLE *OpenServiceA(HANDLE *scm, const char *name, unsigned access)
{
	SERVICE s;
	if (!load(name, &s)) return fail(ERROR_SERVICE_DOES_NOT_EXIST);
	return handle(s.name);
}

HANDLE *CreateServiceA(HANDLE *scm, const char *name, const char *display, unsigned access, unsigned type,
	unsigned start, unsigned errorcontrol, const char *path, const char *group, unsigned *tag,
	const char *depends, const char *startname, const char *password)
{
	SERVICE s = { 0 };
	if (load(name, &s)) return fail(ERROR_SERVICE_EXISTS);
	snprintf(s.name, sizeof s.name, "%s", name);
	snprintf(s.display, sizeof s.display, "%s", display ? display : name);
	snprintf(s.path, sizeof s.path, "%s", path ? path : "");
	snprintf(s.depends, sizeof s.depends, "%s", depends ? depends : "");
	s.state = SERVICE_STOPPED;
	save(&s);
	return handle(name);
}

int ChangeServiceConfig2A(HANDLE *h, unsigned level, char **description)
{
	SERVICE s;
	if (!load(h->name, &s)) return !!fail(ERROR_SERVICE_DOES_NOT_EXIST);
	if (level == 1 && *description) snprintf(s.description, sizeof s.description, "%s", *description);
	save(&s);
	return 1;
}

/* Only the dependencies are changed, and only the first name of their double-null-terminated list is kept. */
int ChangeServiceConfigA(HANDLE *h, unsigned type, unsigned start, unsigned errorcontrol, const char *path,
	const char *group, unsigned *tag, const char *depends, const char *startname, const char *password,
	const char *display)
{
	SERVICE s;
	if (!load(h->name, &s)) return !!fail(ERROR_SERVICE_DOES_NOT_EXIST);
	if (depends) snprintf(s.depends, sizeof s.depends, "%s", depends);
	save(&s);
	return 1;
}

int DeleteService(HANDLE *h)
{
	char file[1100];
	file_of(h->name, file);
	if (remove(file)) return !!fail(ERROR_SERVICE_DOES_NOT_EXIST);
	return 1;
}

int StartServiceA(HANDLE *h, unsigned argc, const char **argv)
{
	SERVICE s;
	if (!load(h->name, &s)) return !!fail(ERROR_SERVICE_DOES_NOT_EXIST);
	if (s.state == SERVICE_RUNNING) return !!fail(ERROR_SERVICE_ALREADY_RUNNING);
	s.state = SERVICE_RUNNING;
	save(&s);
	return 1;
}

int ControlService(HANDLE *h, unsigned control, STATUS *status)
{
	SERVICE s;
	if (!load(h->name, &s)) return !!fail(ERROR_SERVICE_DOES_NOT_EXIST);
	if (control == 1) {
		if (s.state != SERVICE_RUNNING) return !!fail(ERROR_SERVICE_NOT_ACTIVE);
		s.state = SERVICE_STOPPED;
		save(&s);
	}
	status_of(&s, status);
	return 1;
}

int QueryServiceStatus(HANDLE *h, STATUS *status)
{
	SERVICE s;
	if (!load(h->name, &s)) return !!fail(ERROR_SERVICE_DOES_NOT_EXIST);
	status_of(&s, status);
	return 1;
}

/* Fills the buffer with the records first and their strings after them, as Windows does. */
int EnumServicesStatusA(HANDLE *scm, unsigned type, unsigned state, ENUM_STATUS *buffer, unsigned size,
	unsigned *needed, unsigned *returned, unsigned *resume)
{
	SERVICE list[256];
	unsigned count = 0, bytes, i;
	char *strings;
	struct dirent *e;
	DIR *d = opendir(folder());
	while (d && count < 256 && (e = readdir(d)))
		if (e->d_name[0] != '.' && load(e->d_name, &list[count])) count++;
	if (d) closedir(d);
	bytes = count * sizeof(ENUM_STATUS);
	for (i = 0; i < count; i++) bytes += strlen(list[i].name) + strlen(list[i].display) + 2;
	*needed = bytes;
	*returned = 0;
	if (size < bytes) return !!fail(ERROR_MORE_DATA);
	strings = (char *)(buffer + count);
	for (i = 0; i < count; i++) {
		buffer[i].name = strcpy(strings, list[i].name);
		strings += strlen(strings) + 1;
		buffer[i].display = strcpy(strings, list[i].display);
		strings += strlen(strings) + 1;
		status_of(&list[i], &buffer[i].status);
	}
	*returned = count;
	*needed = 0;
	return 1;
}

int CloseServiceHandle(HANDLE *h)
{
	free(h);
	return 1;
}
