/* Stand-in for the Undelete engine (Undelete.API.Foundation.dll / UDRIDLL.dll), not the engine.
   This file stands in for Undelete.API.Foundation.dll and the Undelete service behind it. Built as
   Undelete.API.Foundation.dll.so so that Undelete.API can run on Linux in tests and examples.
   Wire contract: shared/engine-protocol.md (sections 1, 2, 3, 5) and undelete_abi.h.

   Every answer is computed from the request and from the folder named by UNDELETE_STANDIN_ROOT
   (read at each request):
     volumes/<L>/...                         drive L:, shown as "Local Disk (L:)"
     bin/<L>/<original folder>/<name>;<FILETIME of deletion>   a deleted file (copies of one name are its versions)
     freespace/<L>/...                       remnants that only Dig Deeper finds
   Settings, lists, shares, remote log-ons and wipe jobs live in memory for the life of the process.
   The licence answer is always an expired trial.
   Other environment: UNDELETE_STANDIN_DELAY_MS (delay before the first reply, default 50),
   UNDELETE_STANDIN_WIPE_MS (length of a free-space wipe, default 3000), COMPUTERNAME. */
#define _GNU_SOURCE
#include <ctype.h>
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <fnmatch.h>
#include <ftw.h>
#include <pthread.h>
#include <pwd.h>
#include <stdarg.h>
#include <stddef.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <time.h>
#include <unistd.h>
#include "undelete_abi.h"

#define EXPORT __attribute__((visibility("default")))
#define FT_EPOCH 116444736000000000ULL /* FILETIME of 1970-01-01 */

/* ---------- jobs and their memory ---------- */

typedef struct Own { struct Own *next; void *p; } Own;
typedef struct Job {
  uint32_t call, handle, cnt;
  UndeleteCallback cb;
  void *in;              /* deep copy of the input (every BSTR copied, NULL made "") */
  char *root;
  int delay_ms;
  volatile int cancelled, done;
  Own *own;              /* everything allocated for this job, freed when it ends */
  struct Job *next;
} Job;

static pthread_mutex_t mx = PTHREAD_MUTEX_INITIALIZER; /* guards all state below; never held while calling back */
static pthread_cond_t idle = PTHREAD_COND_INITIALIZER;
static Job *jobs;
static int active, shutting_down;
static __thread int in_worker;

static void *zalloc(Job *J, size_t n) /* J == NULL: kept for the life of the process */
{
  void *p = calloc(1, n ? n : 1);
  if (J) { Own *o = malloc(sizeof *o); o->p = p; o->next = J->own; J->own = o; }
  return p;
}

static char *sdup(Job *J, const char *s) { return strcpy(zalloc(J, strlen(s) + 1), s); }

static char *P(Job *J, const char *fmt, ...) /* formatted string owned by the job */
{
  va_list a; char *s;
  va_start(a, fmt); if (vasprintf(&s, fmt, a) < 0) s = NULL; va_end(a);
  char *r = sdup(J, s ? s : ""); free(s); return r;
}

static void *grow(Job *J, void *a, int *cap, size_t sz)
{
  int nc = *cap ? *cap * 2 : 16; void *b = zalloc(J, nc * sz);
  if (a) memcpy(b, a, *cap * sz);
  *cap = nc; return b;
}
#define PUSH(J, v, n, cap) ((n) == (cap) ? ((v) = grow(J, v, &(cap), sizeof *(v))) : 0, &(v)[(n)++])

/* ---------- strings: BSTR (uint32 byte length, UTF-16LE, 0 terminator) and UTF-8 ---------- */

static BSTR bstr_n(Job *J, const uint16_t *s, size_t n)
{
  uint32_t *b = zalloc(J, 4 + 2 * n + 2);
  b[0] = (uint32_t)(2 * n); if (n) memcpy(b + 1, s, 2 * n);
  return (BSTR)(b + 1);
}
static size_t blen(BSTR b) { return b ? ((uint32_t *)b)[-1] / 2 : 0; }
static BSTR bdup(Job *J, BSTR b) { return bstr_n(J, b, blen(b)); }
static void bfree(BSTR b) { if (b) free((uint32_t *)b - 1); }

static BSTR B(Job *J, const char *s) /* UTF-8 -> BSTR */
{
  size_t k = 0; uint16_t *w = malloc(2 * strlen(s) + 2);
  for (const unsigned char *p = (const unsigned char *)s; *p;) {
    uint32_t c = *p++; int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
    c &= 0x7F >> more;
    while (more-- > 0 && (*p & 0xC0) == 0x80) c = c << 6 | (*p++ & 0x3F);
    if (c >= 0x10000) { c -= 0x10000; w[k++] = 0xD800 | c >> 10; w[k++] = 0xDC00 | (c & 0x3FF); }
    else w[k++] = (uint16_t)c;
  }
  BSTR b = bstr_n(J, w, k); free(w); return b;
}

static char *u8n(Job *J, const uint16_t *s, size_t n) /* UTF-16 -> UTF-8 */
{
  char *o = zalloc(J, 3 * n + 1), *q = o;
  for (size_t i = 0; i < n; i++) {
    uint32_t c = s[i];
    if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
      c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
    if (c < 0x80) *q++ = (char)c;
    else if (c < 0x800) { *q++ = 0xC0 | c >> 6; *q++ = 0x80 | (c & 0x3F); }
    else if (c < 0x10000) { *q++ = 0xE0 | c >> 12; *q++ = 0x80 | (c >> 6 & 0x3F); *q++ = 0x80 | (c & 0x3F); }
    else { *q++ = 0xF0 | c >> 18; *q++ = 0x80 | (c >> 12 & 0x3F); *q++ = 0x80 | (c >> 6 & 0x3F); *q++ = 0x80 | (c & 0x3F); }
  }
  return o;
}
#define U(b) u8n(J, (b), blen(b))

/* ---------- copying the input before SendRequest returns ---------- */

#define O(T, f) offsetof(T, f)
typedef struct { uint32_t call; size_t size; int list, n; size_t off[6]; } Layout; /* size 0: the input is one BSTR */
static const Layout layouts[] = {
  {2, sizeof(RestoreFileInputData), 1, 4, {O(RestoreFileInputData, ComputerName), O(RestoreFileInputData, FileName),
      O(RestoreFileInputData, RecoveryBinDirectory), O(RestoreFileInputData, TargetLocation)}},
  {3, sizeof(DeleteRecoveryBinFileInputData), 1, 3, {O(DeleteRecoveryBinFileInputData, ComputerName),
      O(DeleteRecoveryBinFileInputData, FileName), O(DeleteRecoveryBinFileInputData, RecoveryBinDirectory)}},
  {5, sizeof(PropertyInputData), 0, 5, {O(PropertyInputData, computerName), O(PropertyInputData, CommonBinPath),
      O(PropertyInputData, SavedFileVersionsList), O(PropertyInputData, AvailableFileVersionList),
      O(PropertyInputData, IndividualDriveSettings)}},
  {8, sizeof(ExclusionListInputData), 0, 2, {O(ExclusionListInputData, ComputerName), O(ExclusionListInputData, pExclusionList)}},
  {9, sizeof(GetDirectoryListInputData), 0, 2, {0, O(GetDirectoryListInputData, ParentDirectory)}},
  {10, sizeof(DeleteRecoveryBinDirectoryInputData), 0, 2, {0, O(DeleteRecoveryBinDirectoryInputData, ParentDirectory)}},
  {11, sizeof(RestoreDirectoryInputData), 0, 3, {0, O(RestoreDirectoryInputData, ParentDirectory), O(RestoreDirectoryInputData, TargetLocation)}},
  {13, sizeof(GetDeletedFileListInputData), 0, 6, {0, O(GetDeletedFileListInputData, ParentDirectory),
      O(GetDeletedFileListInputData, ApplicationNameFilter), O(GetDeletedFileListInputData, FileNameFilter),
      O(GetDeletedFileListInputData, DeletedBy), O(GetDeletedFileListInputData, OwnedBy)}},
  {16, sizeof(GetDirectoryListInputData), 0, 2, {0, O(GetDirectoryListInputData, ParentDirectory)}},
  {17, sizeof(GetDirectoryListInputData), 0, 2, {0, O(GetDirectoryListInputData, ParentDirectory)}},
  {20, sizeof(SetFileExtensionInputData), 0, 2, {0, O(SetFileExtensionInputData, pFileExtensionList)}},
  {21, sizeof(SearchFreeSpaceInputData), 0, 3, {0, O(SearchFreeSpaceInputData, DirectoryPath), O(SearchFreeSpaceInputData, FileName)}},
  {22, sizeof(RestoreFileFromFreeSpaceInputData), 0, 5, {0, O(RestoreFileFromFreeSpaceInputData, FileSystemType),
      O(RestoreFileFromFreeSpaceInputData, FileName), O(RestoreFileFromFreeSpaceInputData, FilePath),
      O(RestoreFileFromFreeSpaceInputData, TargetLocation)}},
  {35, sizeof(WipeFreeSpaceInputData), 0, 2, {0, O(WipeFreeSpaceInputData, VolumeName)}},
  {36, sizeof(WipeFreeSpaceCancelInput), 0, 1, {0}},
  {44, sizeof(ReconnectRemoteShareInputData), 0, 4, {0, O(ReconnectRemoteShareInputData, ShareName),
      O(ReconnectRemoteShareInputData, UseName), O(ReconnectRemoteShareInputData, Password)}},
  {45, sizeof(CreateNewRemoteShareInputData), 0, 4, {O(CreateNewRemoteShareInputData, DisplayAs), O(CreateNewRemoteShareInputData, Path),
      O(CreateNewRemoteShareInputData, UseName), O(CreateNewRemoteShareInputData, Password)}},
  {46, sizeof(DisconnectRemoteShareInputData), 0, 2, {0, O(DisconnectRemoteShareInputData, ShareName)}},
  {47, sizeof(GetFileVersionsInputData), 0, 2, {0, O(GetFileVersionsInputData, FileName)}},
  {50, sizeof(ApplicationExtensionInputData), 0, 2, {0, O(ApplicationExtensionInputData, ExtensionList)}},
  {52, sizeof(RemoteConnectInput), 0, 3, {0, O(RemoteConnectInput, UserName), O(RemoteConnectInput, Password)}},
  {4, 0}, {6, 0}, {7, 0}, {12, 0}, {19, 0}, {33, 0}, {38, 0}, {39, 0}, {42, 0}, {43, 0}, {48, 0},
};

static void copy_into(Job *J, char *dst, const void *src, const Layout *l)
{
  if (src) memcpy(dst, src, l->size);
  for (int k = 0; k < l->n; k++) { BSTR *f = (BSTR *)(dst + l->off[k]); *f = bdup(J, *f); }
}

static void copy_input(Job *J, const void *src)
{
  for (size_t i = 0; i < sizeof layouts / sizeof *layouts; i++) {
    const Layout *l = &layouts[i];
    if (l->call != J->call) continue;
    if (!l->size) { J->in = bdup(J, (BSTR)src); return; }
    int n = l->list ? (int)J->cnt : 1;
    J->in = zalloc(J, n * l->size);
    for (int r = 0; r < n; r++) copy_into(J, (char *)J->in + r * l->size, src ? (const char *)src + r * l->size : NULL, l);
    return;
  }
}

/* ---------- replies ---------- */

static uint64_t zero_block[8]; /* output of replies without records: never NULL */

static const char *errmsg(int e)
{
  switch (e) {
  case 2: return "The file is not in the recovery bin.";
  case 3: return "The path was not found.";
  case 5: return "Access is denied.";
  case 50: return "The request is not supported.";
  case 67: return "The network name cannot be found.";
  case 80: return "The file exists.";
  case 87: return "The parameter is incorrect.";
  case 170: return "A wipe is already running on another volume.";
  case 1223: return "The operation was cancelled.";
  case 1326: return "The user name or password is incorrect.";
  default: return "The operation failed.";
  }
}

/* Sends one piece; returns 0 (and sends nothing) once the job is cancelled or the engine unloads. */
static int reply(Job *J, uint32_t cnt, int complete, int err, void *out)
{
  if (J->cancelled || shutting_down) return 0;
  OutDataStruct o = {J->call, J->handle, cnt, complete ? 1 : 0, err, err ? B(J, errmsg(err)) : NULL, out ? out : zero_block};
  J->cb(&o);
  if (complete) J->done = 1;
  return 1;
}
static void fail(Job *J, int err) { reply(J, 0, 1, err, NULL); }
static void ok(Job *J) { reply(J, 0, 1, 0, NULL); }

static BSTR *bstr_array(Job *J, char **s, int n)
{
  BSTR *a = zalloc(J, n * sizeof *a);
  for (int i = 0; i < n; i++) a[i] = B(J, s[i]);
  return a;
}

/* ---------- paths (engine-protocol.md 5.1) ---------- */

typedef struct { char vol; char *rel; } Path; /* vol 0: rel is an absolute host path, or "" */

static int parse_path(Job *J, const char *s, Path *p)
{
  char *t = sdup(J, s ? s : ""), *rest = t, *label = t, *sv;
  size_t n = strlen(t);
  while (n && (t[n - 1] == '\\' || t[n - 1] == '/')) t[--n] = 0;
  while ((label = strchr(label, '(')) && !(isalpha((unsigned char)label[1]) && label[2] == ':' && label[3] == ')')) label++;
  p->vol = 0;
  if (label) {                                          /* "Label (L:)\a\b", "Label (L:):" */
    p->vol = (char)toupper((unsigned char)label[1]); rest = label + 4;
    if (*rest == ':') rest++;
  } else if (isalpha((unsigned char)t[0]) && t[1] == ':') { /* "L:\a\b", "L:\/a/b" */
    p->vol = (char)toupper((unsigned char)t[0]); rest = t + 2;
  } else if (t[0] && t[0] != '/') return -1;           /* otherwise only an absolute host path */
  char *out = zalloc(J, strlen(rest) + 2), *q = out;
  if (!p->vol && *rest) *q++ = '/';
  for (char *c = strtok_r(rest, "\\/", &sv); c; c = strtok_r(NULL, "\\/", &sv)) {
    if (!strcmp(c, ".")) continue;
    if (!strcmp(c, "..")) return -1;
    if (q > out && q[-1] != '/') *q++ = '/';
    q = stpcpy(q, c);
  }
  p->rel = out;
  return 0;
}

static int isdir(const char *path) { struct stat st; return !stat(path, &st) && S_ISDIR(st.st_mode); }

static const char *match_name(Job *J, const char *dir, const char *name) /* names compare case-insensitively */
{
  struct stat st; const char *r = name; DIR *d; struct dirent *e;
  if (!lstat(P(J, "%s/%s", dir, name), &st) || !(d = opendir(dir))) return name;
  while ((e = readdir(d))) if (!strcasecmp(e->d_name, name)) { r = sdup(J, e->d_name); break; }
  closedir(d);
  return r;
}

static char *vol_dir(Job *J, const char *area, char L)
{
  char *a = P(J, "%s/%s", J->root, area);
  return P(J, "%s/%s", a, match_name(J, a, (char[]){L, 0}));
}

/* Host folder of a path in an area ("volumes", "bin", "freespace"); p->rel takes the names found on disk. */
static char *host(Job *J, const char *area, Path *p)
{
  if (!p->vol) return p->rel;
  char *path = vol_dir(J, area, p->vol), *rel = sdup(J, p->rel), *real = "", *sv;
  for (char *c = strtok_r(rel, "/", &sv); c; c = strtok_r(NULL, "/", &sv)) {
    const char *m = match_name(J, path, c);
    path = P(J, "%s/%s", path, m);
    real = *real ? P(J, "%s/%s", real, m) : sdup(J, m);
  }
  p->rel = real;
  return path;
}

static char *winrel(Job *J, const char *rel) { char *s = sdup(J, rel); for (char *c = s; *c; c++) if (*c == '/') *c = '\\'; return s; }
static char *disp(Job *J, char L) { return P(J, "Local Disk (%c:)", L); }
static char *bin_disp(Job *J, char L, const char *rel) { return *rel ? P(J, "Local Disk (%c:)\\%s", L, winrel(J, rel)) : disp(J, L); }
static char *orig_disp(Job *J, char L, const char *rel) { return P(J, "%c:\\%s", L, winrel(J, rel)); }
static char *join(Job *J, const char *rel, const char *name) { return *rel ? P(J, "%s/%s", rel, name) : sdup(J, name); }

static int letters(Job *J, const char *area, char *out) /* drive letters present in an area, sorted */
{
  int n = 0; DIR *d = opendir(P(J, "%s/%s", J->root, area)); struct dirent *e;
  while (d && (e = readdir(d)) && n < 26)
    if (isalpha((unsigned char)e->d_name[0]) && !e->d_name[1] && isdir(P(J, "%s/%s/%s", J->root, area, e->d_name)))
      out[n++] = (char)toupper((unsigned char)e->d_name[0]);
  if (d) closedir(d);
  for (int i = 1; i < n; i++) for (int k = i; k > 0 && out[k - 1] > out[k]; k--) { char c = out[k]; out[k] = out[k - 1]; out[k - 1] = c; }
  out[n] = 0;
  return n;
}

/* ---------- folder contents ---------- */

typedef struct { char *name, *path; uint64_t ft; struct stat st; } Ent;

static int ent_cmp(const void *a, const void *b)
{
  const Ent *x = a, *y = b; int c = strcasecmp(x->name, y->name);
  return c ? c : x->ft < y->ft ? 1 : x->ft > y->ft ? -1 : 0; /* versions: newest first */
}

/* kind 'd': folders, 'f': files, 'v': deleted files "<name>;<FILETIME>". Returns -1 if dir is missing. */
static int entries(Job *J, const char *dir, int kind, Ent **out)
{
  DIR *d = opendir(dir); struct dirent *e; int n = 0, cap = 0; Ent *v = NULL;
  *out = NULL;
  if (!d) return -1;
  while ((e = readdir(d))) {
    Ent x = {sdup(J, e->d_name), P(J, "%s/%s", dir, e->d_name), 0, {0}};
    if (x.name[0] == '.' || stat(x.path, &x.st)) continue;
    if (kind == 'd' ? !S_ISDIR(x.st.st_mode) : !S_ISREG(x.st.st_mode)) continue;
    if (kind == 'v') {
      char *semi = strrchr(x.name, ';'), *end;
      if (!semi || !semi[1]) continue;
      x.ft = strtoull(semi + 1, &end, 10);
      if (*end) continue;
      *semi = 0;
    }
    *PUSH(J, v, n, cap) = x;
  }
  closedir(d);
  if (n) qsort(v, n, sizeof *v, ent_cmp);
  *out = v;
  return n;
}

static int mkdirs(Job *J, const char *path)
{
  char *s = sdup(J, path);
  for (char *c = s + 1; *c; c++) if (*c == '/') { *c = 0; mkdir(s, 0777); *c = '/'; }
  mkdir(s, 0777);
  return isdir(s) ? 0 : -1;
}

static int copy_file(const char *from, const char *to)
{
  char buf[65536]; ssize_t r = 0;
  int in = open(from, O_RDONLY), out = in < 0 ? -1 : open(to, O_WRONLY | O_CREAT | O_EXCL, 0666);
  while (out >= 0 && (r = read(in, buf, sizeof buf)) > 0) if (write(out, buf, r) != r) { r = -1; break; }
  if (in >= 0) close(in);
  if (out >= 0) close(out);
  return out < 0 || r < 0 ? -1 : 0;
}

static int move_file(const char *from, const char *to)
{
  if (!rename(from, to)) return 0;
  if (errno != EXDEV || copy_file(from, to)) return -1;
  return unlink(from);
}

static int rm_cb(const char *p, const struct stat *s, int f, struct FTW *w) { (void)s; (void)f; return w->level ? remove(p) : 0; }
static void rmtree(const char *path, int keep_top) { nftw(path, rm_cb, 16, FTW_DEPTH | FTW_PHYS); if (!keep_top) rmdir(path); }

static __thread long long du_sum;
static int du_cb(const char *p, const struct stat *s, int f, struct FTW *w) { (void)p; (void)w; if (f == FTW_F) du_sum += s->st_size; return 0; }
static long long du(const char *path) { du_sum = 0; nftw(path, du_cb, 16, FTW_PHYS); return du_sum; }

static char *iso(Job *J, time_t t)
{
  struct tm tm; char buf[32];
  localtime_r(&t, &tm); strftime(buf, sizeof buf, "%Y-%m-%d %H:%M:%S", &tm);
  return sdup(J, buf);
}
static time_t ft_unix(uint64_t ft) { return ft > FT_EPOCH ? (time_t)((ft - FT_EPOCH) / 10000000) : 0; }
static uint64_t now_ft(void) { return (uint64_t)time(NULL) * 10000000 + FT_EPOCH; }
static double now_ms(void) { struct timespec t; clock_gettime(CLOCK_MONOTONIC, &t); return t.tv_sec * 1e3 + t.tv_nsec / 1e6; }

static char *owner(Job *J, uid_t uid)
{
  struct passwd pw, *r = NULL; char buf[1024];
  getpwuid_r(uid, &pw, buf, sizeof buf, &r);
  return sdup(J, r ? r->pw_name : "standin");
}

/* ---------- "<a|b|c>" chunks: application filters and file extensions ---------- */

typedef struct { char *name; char **f; int n; } Chunk;

static int chunks(Job *J, const char *list, Chunk **out)
{
  char *s = sdup(J, list ? list : ""), *sv, *sv2; int n = 0, cap = 0; Chunk *v = NULL;
  for (char *c = strtok_r(s, "<>", &sv); c; c = strtok_r(NULL, "<>", &sv)) {
    char *name = strtok_r(c, "|", &sv2);
    if (!name) continue;
    Chunk *k = PUSH(J, v, n, cap); int cap2 = 0;
    k->name = name;
    for (char *f = strtok_r(NULL, "|", &sv2); f; f = strtok_r(NULL, "|", &sv2)) *PUSH(J, k->f, k->n, cap2) = f;
  }
  *out = v;
  return n;
}

static int has_ext(const Chunk *app, const char *file)
{
  const char *e = strrchr(file, '.');
  for (int i = 0; e && i < app->n; i++) if (!strcasecmp(e + 1, app->f[i] + (app->f[i][0] == '.'))) return 1;
  return 0;
}

/* ---------- state kept in memory ---------- */

static PropertyInputData *g_settings;               /* call 5 */
static char *g_exclusions, *g_extensions, *g_apps;  /* calls 8, 20, 50: stored as sent */
static const char *default_extensions = "<.tmp|Temporary file|2><.bak|Backup file|2><.log|Log file|2>";
static const char *default_apps = "<Word|doc|docx><Excel|xls|xlsx><Pictures|jpg|png>";
typedef struct { char *computer, *share; int connected; } Share;
static Share g_shares[64]; static int g_nshares;
static char *g_remotes[64]; static int g_nremotes;  /* computers logged on to with call 52 */
typedef struct { uint64_t id, start_ft; double start_ms; char *volume; } Wipe;
static Wipe g_wipes[4]; static int g_nwipes; static uint64_t g_wipe_ids;

static char *locked_copy(Job *J, char *const *s, const char *dflt)
{
  pthread_mutex_lock(&mx); char *r = sdup(J, *s ? *s : dflt); pthread_mutex_unlock(&mx);
  return r;
}
static void store(char **slot, const char *s)
{
  char *c = strdup(s);
  pthread_mutex_lock(&mx); free(*slot); *slot = c; pthread_mutex_unlock(&mx);
}

static int is_local(const char *name)
{
  char host[256] = ""; const char *cn = getenv("COMPUTERNAME");
  gethostname(host, sizeof host - 1);
  return !*name || !strcasecmp(name, "LOCALHOST") || (cn && !strcasecmp(name, cn)) || !strcasecmp(name, host);
}

/* ---------- the recovery bin ---------- */

typedef struct {
  const char *pat, *deleted_by, *owned_by; const Chunk *app; int none, sub; uint64_t secs;
  GetDeletedFileListOutputData *v; int n, cap;
} Search;

static void search_dir(Job *J, Search *S, char L, const char *rel)
{
  char *dir = P(J, "%s/%s", vol_dir(J, "bin", L), rel);
  Ent *e, *d; int n = entries(J, dir, 'v', &e), m;
  time_t now = time(NULL);
  for (int i = 0, j; i < n && !J->cancelled; i = j) {
    for (j = i + 1; j < n && !strcasecmp(e[j].name, e[i].name); j++) {}
    Ent *x = &e[i]; char *by = owner(J, x->st.st_uid);           /* x: the newest version */
    if (S->none || fnmatch(S->pat, x->name, FNM_CASEFOLD) || (S->app && !has_ext(S->app, x->name))
        || (S->secs && now - ft_unix(x->ft) > (time_t)S->secs)
        || (*S->deleted_by && strcasecmp(S->deleted_by, by)) || (*S->owned_by && strcasecmp(S->owned_by, by)))
      continue;
    GetDeletedFileListOutputData *r = PUSH(J, S->v, S->n, S->cap);
    r->FileName = B(J, x->name);
    r->DateModified = B(J, iso(J, x->st.st_mtime));
    r->Type = B(J, "");
    r->Size = B(J, P(J, "%lld", (long long)x->st.st_size));
    r->NumVersion = B(J, P(J, "%d", j - i));
    r->OriginalLocation = B(J, orig_disp(J, L, rel));
    r->DateDeleted = B(J, iso(J, ft_unix(x->ft)));
    r->DeletedBy = B(J, by);
    r->OwnedBy = B(J, by);
    r->RecoveryBinDirectory = B(J, bin_disp(J, L, rel));
    r->uDeletedDate = x->ft;
  }
  if (S->sub && (m = entries(J, dir, 'd', &d)) > 0)
    for (int k = 0; k < m && !J->cancelled; k++) search_dir(J, S, L, join(J, rel, d[k].name));
}

static void search_all(Job *J, Search *S)
{
  char Ls[27]; int n = letters(J, "bin", Ls);
  for (int i = 0; i < n; i++) search_dir(J, S, Ls[i], "");
}

static void search_bin(Job *J) /* 13 */
{
  GetDeletedFileListInputData *in = J->in;
  Search S = {U(in->FileNameFilter), U(in->DeletedBy), U(in->OwnedBy), NULL, 0, (int)in->IncludeSubfolder, in->TimeFilter, NULL, 0, 0};
  char *app = U(in->ApplicationNameFilter), *parent = U(in->ParentDirectory);
  if (!*S.pat) S.pat = "*";
  if (*app) {
    Chunk *a; int n = chunks(J, locked_copy(J, &g_apps, default_apps), &a);
    S.none = 1;
    for (int i = 0; i < n; i++) if (!strcasecmp(a[i].name, app)) { S.app = &a[i]; S.none = 0; }
  }
  if (in->SearchEntireComputer || !*parent) search_all(J, &S);
  else {
    Path p;
    if (parse_path(J, parent, &p) || !p.vol || !isdir(host(J, "bin", &p))) return fail(J, 3);
    search_dir(J, &S, p.vol, p.rel);
  }
  for (int i = 0; !J->cancelled;) {                 /* pieces of 100; none empty but a lone last one */
    int k = S.n - i < 100 ? S.n - i : 100;
    if (!reply(J, k, i + k >= S.n, 0, S.v + i) || (i += k) >= S.n) return;
  }
}

static Ent *pick(Ent *e, int n, const char *name, uint64_t ft) /* ft 0: the newest */
{
  for (int i = 0; i < n; i++) if (!strcasecmp(e[i].name, name) && (!ft || e[i].ft == ft)) return &e[i];
  return NULL;
}

/* Where a restore goes: the target folder, or the original place of bin folder b when the target is "". */
static int dest_dir(Job *J, const char *target, const Path *b, char **out)
{
  Path t;
  if (parse_path(J, target, &t)) return 3;
  if (!t.vol && !*t.rel) t = *b;
  if (t.vol && !isdir(vol_dir(J, "volumes", t.vol))) return 3;
  *out = host(J, "volumes", &t);
  return mkdirs(J, *out) ? 3 : 0;
}

static int restore_one(Job *J, RestoreFileInputData *r, int64_t *ft_out)
{
  Path b; Ent *e; char *dest;
  if (parse_path(J, U(r->RecoveryBinDirectory), &b) || !b.vol) return 2;
  int n = entries(J, host(J, "bin", &b), 'v', &e);
  Ent *v = pick(e, n, U(r->FileName), r->FileDeletedTime);
  if (!v) return 2;
  int err = dest_dir(J, U(r->TargetLocation), &b, &dest);
  if (err) return err;
  char *to = P(J, "%s/%s", dest, v->name);
  if (!access(to, F_OK)) return 80;
  if (move_file(v->path, to)) return 5;
  *ft_out = (int64_t)v->ft;
  return 0;
}

static void restore_files(Job *J) /* 2: one piece per file, each with its record and its own error */
{
  if (!J->cnt) return fail(J, 87);
  for (uint32_t i = 0; i < J->cnt; i++) {
    RestoreFileInputData *r = (RestoreFileInputData *)J->in + i;
    RestoreFileOutputData *o = zalloc(J, sizeof *o);
    o->FileName = bdup(J, r->FileName); o->RecoveryBinPath = bdup(J, r->RecoveryBinDirectory); o->FileState = r->FileState;
    int err = restore_one(J, r, &o->FileDeletedTime);
    if (!reply(J, 1, i + 1 == J->cnt, err, o)) return;
  }
}

static void delete_files(Job *J) /* 3 */
{
  if (!J->cnt) return fail(J, 87);
  for (uint32_t i = 0; i < J->cnt; i++) {
    DeleteRecoveryBinFileInputData *r = (DeleteRecoveryBinFileInputData *)J->in + i;
    DeleteRecoveryBinFileOutputData *o = zalloc(J, sizeof *o);
    o->FileName = bdup(J, r->FileName); o->RecoveryBinPath = bdup(J, r->RecoveryBinDirectory);
    o->FileState = r->FileState; o->IsFromVersionWindow = r->IsFromVersionWindow; o->FileDeletedTime = r->FileDeletedTime;
    Path b; Ent *e; int err = 2, n;
    if (!parse_path(J, U(r->RecoveryBinDirectory), &b) && b.vol && (n = entries(J, host(J, "bin", &b), 'v', &e)) > 0)
      for (int k = 0; k < n; k++)   /* a version by its time, or (time 0, main view) every version */
        if (!strcasecmp(e[k].name, U(r->FileName)) && ((r->IsFromVersionWindow || r->FileDeletedTime) ? e[k].ft == (uint64_t)r->FileDeletedTime : 1))
          err = unlink(e[k].path) ? 5 : 0;
    if (!reply(J, 1, i + 1 == J->cnt, err, o)) return;
  }
}

static int bin_folder(Job *J, BSTR s, Path *p, char **dir)
{
  if (parse_path(J, U(s), p) || !p->vol) return 3;
  *dir = host(J, "bin", p);
  return isdir(*dir) ? 0 : 3;
}

static void delete_folder(Job *J) /* 10 */
{
  Path p; char *dir; int err = bin_folder(J, ((DeleteRecoveryBinDirectoryInputData *)J->in)->ParentDirectory, &p, &dir);
  if (err) return fail(J, err);
  rmtree(dir, !*p.rel);  /* a volume's bin root is emptied, not removed */
  ok(J);
}

/* Moves the newest version of every file under a bin folder to dest (NULL: the original place). */
static int restore_tree(Job *J, char L, const char *rel, const char *dest, int sub)
{
  Ent *e, *d; char *dir = P(J, "%s/%s", vol_dir(J, "bin", L), rel), *to = (char *)dest; int err = 0, n = entries(J, dir, 'v', &e), m;
  Path orig = {L, (char *)rel};
  if (n > 0 && (dest ? mkdirs(J, dest) : dest_dir(J, "", &orig, &to))) return 3;
  for (int i = 0; i < n; i++) {
    if (i && !strcasecmp(e[i].name, e[i - 1].name)) continue;   /* older version */
    char *t = P(J, "%s/%s", to, e[i].name);
    if (!access(t, F_OK)) err = 80;
    else if (move_file(e[i].path, t)) err = 5;
  }
  if (sub && (m = entries(J, dir, 'd', &d)) > 0)
    for (int k = 0; k < m; k++) {
      int r = restore_tree(J, L, join(J, rel, d[k].name), dest ? P(J, "%s/%s", dest, d[k].name) : NULL, 1);
      if (!err) err = r;
    }
  return err;
}

static void restore_folder(Job *J) /* 11 */
{
  RestoreDirectoryInputData *in = J->in; Path p, t; char *dir, *target = U(in->TargetLocation), *dest = NULL;
  int err = bin_folder(J, in->ParentDirectory, &p, &dir);
  if (!err && parse_path(J, target, &t)) err = 3;
  else if (!err && (t.vol || *t.rel)) {   /* "" or NULL: the original place */
    if (t.vol && !isdir(vol_dir(J, "volumes", t.vol))) err = 3;
    else { const char *leaf = strrchr(p.rel, '/'); dest = P(J, "%s/%s", host(J, "volumes", &t), leaf ? leaf + 1 : *p.rel ? p.rel : (char[]){p.vol, 0}); }
  }
  if (!err) err = restore_tree(J, p.vol, p.rel, dest, in->IncludeSubDir);
  err ? fail(J, err) : ok(J);
}

static void empty_bins(Job *J) /* 4: a progress piece per volume, then a final piece at 100 */
{
  char Ls[27]; int n = letters(J, "bin", Ls);
  for (int i = 0; i <= n; i++) {
    EmptyRecycleBinOutputData *o = zalloc(J, sizeof *o);
    if (i < n) rmtree(vol_dir(J, "bin", Ls[i]), 1);
    o->VolumeLabel = B(J, n ? disp(J, Ls[i < n ? i : n - 1]) : "");
    o->uPercentDone = i < n ? 100 * (i + 1) / n : 100;
    if (!reply(J, 1, i == n, 0, o)) return;
  }
}

static void bin_volumes(Job *J) /* 38 */
{
  char Ls[27]; int n = letters(J, "bin", Ls); char **s = zalloc(J, 27 * sizeof *s);
  for (int i = 0; i < n; i++) s[i] = disp(J, Ls[i]);
  reply(J, n, 1, 0, bstr_array(J, s, n));
}

static void list_names(Job *J, const char *area, int kind) /* 9, 16, 17 */
{
  Path p; Ent *e; int n;
  if (parse_path(J, U(((GetDirectoryListInputData *)J->in)->ParentDirectory), &p) || !p.vol
      || (n = entries(J, host(J, area, &p), kind, &e)) < 0) return fail(J, 3);
  char **s = zalloc(J, (n + 1) * sizeof *s);
  for (int i = 0; i < n; i++) s[i] = e[i].name;
  reply(J, n, 1, 0, bstr_array(J, s, n));
}

static void versions(Job *J) /* 47: every version of one file, newest first */
{
  char *full = U(((GetFileVersionsInputData *)J->in)->FileName), *sep = strrchr(full, '\\'), *s2 = strrchr(full, '/');
  Path b; Ent *e; int n, k = 0;
  if (!sep || (s2 && s2 > sep)) sep = s2;
  if (!sep) return fail(J, 2);
  *sep = 0;
  if (parse_path(J, full, &b) || !b.vol || (n = entries(J, host(J, "bin", &b), 'v', &e)) < 0) return fail(J, 3);
  GetFileVersionsOutputData *v = zalloc(J, (n + 1) * sizeof *v);
  for (int i = 0; i < n; i++) {
    if (strcasecmp(e[i].name, sep + 1)) continue;
    GetFileVersionsOutputData *r = &v[k++]; char *by = owner(J, e[i].st.st_uid);
    r->FileName = B(J, e[i].name);
    r->DateModified = B(J, iso(J, e[i].st.st_mtime));
    r->Size = B(J, P(J, "%lld", (long long)e[i].st.st_size));
    r->DateDeleted = B(J, iso(J, ft_unix(e[i].ft)));
    r->DeletedBy = B(J, by); r->OwnedBy = B(J, by);
    r->RecoveryBinPath = B(J, bin_disp(J, b.vol, b.rel));
    r->uDeletedDate = e[i].ft;
  }
  k ? reply(J, k, 1, 0, v) : fail(J, 2);
}

static void top_types(Job *J) /* 42: per application, the bin files with one of its extensions */
{
  Chunk *a; int n = chunks(J, locked_copy(J, &g_apps, default_apps), &a), k = 0;
  ApplicationStatisticsOutputData *v = zalloc(J, (n + 1) * sizeof *v);
  for (int i = 0; i < n; i++) {
    Search S = {"*", "", "", &a[i], 0, 1, 0, NULL, 0, 0};
    search_all(J, &S);
    if (S.n) { v[k].AppName = B(J, a[i].name); v[k++].NumOfFiles = S.n; }
  }
  reply(J, k, 1, 0, v);
}

/* ---------- live volumes ---------- */

static void live_volumes(Job *J) /* 12 */
{
  char Ls[27]; int n = letters(J, "volumes", Ls);
  VolumesOutput *v = zalloc(J, (n + 1) * sizeof *v);
  for (int i = 0; i < n; i++) {
    v[i].wcGUID = B(J, P(J, "\\\\?\\Volume{standin-%c}\\", Ls[i]));
    v[i].cDriveLetter = B(J, P(J, "%c:", Ls[i]));
    v[i].sDirLabel = B(J, "Local Disk");
    v[i].sGuiLabel = B(J, disp(J, Ls[i]));
    v[i].i64SpaceFreed = du(vol_dir(J, "bin", Ls[i]));
    v[i].bValid = 1;
  }
  reply(J, n, 1, 0, v);
}

/* ---------- settings, exclusions, extensions, application filters ---------- */

static const Layout *layout(uint32_t call) { const Layout *l = layouts; while (l->call != call) l++; return l; }

static void get_settings(Job *J) /* 6 */
{
  PropertyInputData *o = zalloc(J, sizeof *o);
  pthread_mutex_lock(&mx);
  if (g_settings) copy_into(J, (char *)o, g_settings, layout(5));
  pthread_mutex_unlock(&mx);
  if (!o->computerName) {   /* nothing stored: computed from the volumes */
    char Ls[27], *drives = ""; int n = letters(J, "volumes", Ls);
    for (int i = 0; i < n; i++) {
      struct statvfs s = {0};
      statvfs(vol_dir(J, "volumes", Ls[i]), &s);
      drives = P(J, "%s<1|20|%llu|10|%llu|0|0|0|0|0|%s>", drives, (unsigned long long)s.f_bavail * s.f_frsize,
                 (unsigned long long)s.f_blocks * s.f_frsize, disp(J, Ls[i]));
    }
    *o = (PropertyInputData){.computerName = B(J, "LOCALHOST"), .EnableAllDrives = 1, .AutoSizeRecoveryBin = 1, .AutoPurge = 1,
      .BinFullWarning = 1, .ConfirmDeletetion = 1, .AutoCommonBinRatio = 10, .FixedSizeCommonBinRatio = 10, .SaveFileVersions = 1,
      .EnableFileVersionLimit = 1, .NumOfFileVersion = 5, .CommonBinPath = B(J, ""), .SavedFileVersionsList = B(J, ""),
      .AvailableFileVersionList = B(J, ""), .NumOfDrives = (uint32_t)n, .IndividualDriveSettings = B(J, drives)};
  }
  reply(J, 1, 1, 0, o);
}

static void set_settings(Job *J) /* 5: keeps the whole record, strings included */
{
  const Layout *l = layout(5); PropertyInputData *s = zalloc(NULL, sizeof *s);
  copy_into(NULL, (char *)s, J->in, l);
  pthread_mutex_lock(&mx);
  PropertyInputData *old = g_settings; g_settings = s;
  pthread_mutex_unlock(&mx);
  for (int k = 0; old && k < l->n; k++) bfree(*(BSTR *)((char *)old + l->off[k]));
  free(old);
  ok(J);
}

static int split_bar(Job *J, const char *list, char ***out)
{
  char *s = sdup(J, list), *sv; int n = 0, cap = 0;
  *out = NULL;
  for (char *c = strtok_r(s, "|", &sv); c; c = strtok_r(NULL, "|", &sv)) *PUSH(J, *out, n, cap) = c;
  return n;
}

static void get_exclusions(Job *J) /* 7 */
{
  char **s; int n = split_bar(J, locked_copy(J, &g_exclusions, ""), &s);
  reply(J, n, 1, 0, bstr_array(J, s, n));
}

static void set_exclusions(Job *J) /* 8 */
{
  ExclusionListInputData *in = J->in; char **s; char *list = U(in->pExclusionList);
  if (split_bar(J, list, &s) != (int)in->NumOfExclusions) return fail(J, 87);
  store(&g_exclusions, list);
  ok(J);
}

static void get_extensions(Job *J) /* 19: excluded iff the exclusion list holds \**<ext> (or the UI's \*\*<ext>) */
{
  Chunk *c; char **x; int n = chunks(J, locked_copy(J, &g_extensions, default_extensions), &c);
  int nx = split_bar(J, locked_copy(J, &g_exclusions, ""), &x);
  SetFileExtensionOutputData *v = zalloc(J, (n + 1) * sizeof *v);
  for (int i = 0; i < n; i++) {
    v[i].FileExtension = B(J, c[i].name);
    v[i].Description = B(J, c[i].n ? c[i].f[0] : "");
    for (int k = 0; k < nx; k++)
      if (!strcasecmp(x[k], P(J, "\\**%s", c[i].name)) || !strcasecmp(x[k], P(J, "\\*\\*%s", c[i].name))) v[i].uExcludeState = 1;
  }
  reply(J, n, 1, 0, v);
}

static void set_extensions(Job *J) /* 20 */
{
  store(&g_extensions, U(((SetFileExtensionInputData *)J->in)->pFileExtensionList));
  ok(J);
}

static void get_apps(Job *J) /* 39: one NUL-terminated UTF-8 string */
{
  reply(J, 1, 1, 0, locked_copy(J, &g_apps, default_apps));
}

static void set_apps(Job *J) /* 50: the reply echoes call 50 */
{
  store(&g_apps, U(((ApplicationExtensionInputData *)J->in)->ExtensionList));
  ok(J);
}

/* ---------- Dig Deeper: remnants in freespace/ ---------- */

typedef struct { const char *pat; int sub; SearchFreeSpaceOutputData *v; int n, cap; } Dig;

static void dig_dir(Job *J, Dig *D, char L, const char *rel)
{
  char *dir = P(J, "%s/%s", vol_dir(J, "freespace", L), rel); Ent *e, *d;
  int n = entries(J, dir, 'f', &e), m;
  for (int i = 0; i < n; i++) {
    if (fnmatch(D->pat, e[i].name, FNM_CASEFOLD)) continue;
    SearchFreeSpaceOutputData *r = PUSH(J, D->v, D->n, D->cap);
    r->FileName = B(J, e[i].name);
    r->FilePath = B(J, orig_disp(J, L, rel));
    r->DateModified = B(J, iso(J, e[i].st.st_mtime));
    r->DateDeleted = B(J, iso(J, e[i].st.st_ctime));
    r->FileSize = (uint64_t)e[i].st.st_size;
    r->lFileRecordNumber = (uint32_t)e[i].st.st_ino;
    r->FileSystemType = B(J, "NTFS");
  }
  if (D->sub && (m = entries(J, dir, 'd', &d)) > 0)
    for (int k = 0; k < m && !J->cancelled; k++) dig_dir(J, D, L, join(J, rel, d[k].name));
}

static void dig_search(Job *J) /* 21: all results in one piece */
{
  SearchFreeSpaceInputData *in = J->in; Path p; char Ls[27];
  Dig D = {U(in->FileName), (int)in->bIncludeSubDir, NULL, 0, 0};
  if (!*D.pat) D.pat = "*";
  if (parse_path(J, U(in->DirectoryPath), &p) || (!p.vol && *p.rel)) return fail(J, 3);
  int n = p.vol ? (Ls[0] = p.vol, 1) : letters(J, "freespace", Ls);
  if (p.vol) host(J, "freespace", &p);
  for (int i = 0; i < n && !J->cancelled; i++) dig_dir(J, &D, Ls[i], p.vol ? p.rel : "");
  reply(J, D.n, 1, 0, D.v);
}

static __thread struct { ino_t ino; const char *name; char found[4096]; } seek;
static int seek_cb(const char *p, const struct stat *s, int f, struct FTW *w)
{
  if (f != FTW_F || (uint32_t)s->st_ino != (uint32_t)seek.ino || strcasecmp(p + w->base, seek.name)) return 0;
  snprintf(seek.found, sizeof seek.found, "%s", p);
  return 1;
}

static void dig_restore(Job *J) /* 22: copies the remnant, which stays */
{
  RestoreFileFromFreeSpaceInputData *in = J->in; char *dest;
  seek.ino = in->uFileRecordNumber; seek.name = U(in->FileName); seek.found[0] = 0;
  if (!in->uFileEntryNumber) nftw(P(J, "%s/freespace", J->root), seek_cb, 16, FTW_PHYS);
  if (!seek.found[0]) return fail(J, 2);
  char *found = sdup(J, seek.found);
  Path none = {0, ""};
  if (!*U(in->TargetLocation)) return fail(J, 3);
  int err = dest_dir(J, U(in->TargetLocation), &none, &dest);
  char *to = err ? NULL : P(J, "%s/%s", dest, U(in->FileName));
  if (!err) err = !access(to, F_OK) ? 80 : copy_file(found, to) ? 5 : 0;
  err ? fail(J, err) : ok(J);
}

/* ---------- free-space wipe jobs ---------- */

static int wipe_ms(void) { const char *s = getenv("UNDELETE_STANDIN_WIPE_MS"); int v = s ? atoi(s) : 0; return v > 0 ? v : 3000; }
static unsigned wipe_pct(const Wipe *w, int ms) { double p = (now_ms() - w->start_ms) * 100 / ms; return p >= 100 ? 100 : (unsigned)p; }
static void wipe_purge(int ms) /* under mx: finished jobs are no longer listed */
{
  for (int i = 0; i < g_nwipes;) if (wipe_pct(&g_wipes[i], ms) >= 100) { free(g_wipes[i].volume); g_wipes[i] = g_wipes[--g_nwipes]; } else i++;
}

static void wipe_start(Job *J) /* 35 */
{
  char *vol = U(((WipeFreeSpaceInputData *)J->in)->VolumeName); Path p; int err = 0;
  if (parse_path(J, vol, &p) || !p.vol || !isdir(vol_dir(J, "volumes", p.vol))) return fail(J, 3);
  pthread_mutex_lock(&mx);
  wipe_purge(wipe_ms());
  for (int i = 0; i < g_nwipes; i++) err = strcasecmp(g_wipes[i].volume, vol) ? 170 : -1;
  if (!err && g_nwipes < 4) g_wipes[g_nwipes++] = (Wipe){++g_wipe_ids, now_ft(), now_ms(), strdup(vol)};
  pthread_mutex_unlock(&mx);
  err > 0 ? fail(J, err) : ok(J);   /* -1: already running on this volume */
}

static void wipe_progress(Job *J) /* 33 */
{
  int ms = wipe_ms(), n;
  pthread_mutex_lock(&mx);
  wipe_purge(ms);
  GetWipeProgOutputData *v = zalloc(J, (g_nwipes + 1) * sizeof *v);
  for (n = 0; n < g_nwipes; n++)
    v[n] = (GetWipeProgOutputData){B(J, g_wipes[n].volume), 0, wipe_pct(&g_wipes[n], ms), g_wipes[n].start_ft, 0, g_wipes[n].id};
  pthread_mutex_unlock(&mx);
  reply(J, n, 1, 0, v);
}

static void wipe_cancel(Job *J) /* 36 */
{
  uint64_t id = ((WipeFreeSpaceCancelInput *)J->in)->wipeId; int err = 87;
  pthread_mutex_lock(&mx);
  for (int i = 0; i < g_nwipes; i++)
    if (g_wipes[i].id == id) { free(g_wipes[i].volume); g_wipes[i] = g_wipes[--g_nwipes]; err = 0; break; }
  pthread_mutex_unlock(&mx);
  err ? fail(J, err) : ok(J);
}

/* ---------- network shares ---------- */

static RemoteShareOutputData *share_rec(Job *J, const Share *s)
{
  RemoteShareOutputData *r = zalloc(J, sizeof *r);
  r->ComputerName = B(J, s->computer); r->ShareName = B(J, s->share); r->IsConnected = (uint32_t)s->connected;
  return r;
}

static void share_create(Job *J) /* 45: Path "\\server\share" */
{
  CreateNewRemoteShareInputData *in = J->in; char *path = U(in->Path), *name = U(in->DisplayAs), *sv;
  char *server = (path[0] == '\\' || path[0] == '/') && path[1] == path[0] ? strtok_r(path + 2, "\\/", &sv) : NULL;
  char *share = server ? strtok_r(NULL, "\\/", &sv) : NULL;
  if (!share) return fail(J, 87);
  Share s = {strdup(server), strdup(*name ? name : share), 1}; int i;
  pthread_mutex_lock(&mx);
  for (i = 0; i < g_nshares && strcasecmp(g_shares[i].share, s.share); i++) {}
  if (i < 64) { if (i < g_nshares) { free(g_shares[i].computer); free(g_shares[i].share); } else g_nshares++; g_shares[i] = s; }
  RemoteShareOutputData *r = share_rec(J, &s);
  pthread_mutex_unlock(&mx);
  i < 64 ? reply(J, 1, 1, 0, r) : fail(J, 87);
}

static void share_list(Job *J) /* 43 */
{
  pthread_mutex_lock(&mx);
  int n = g_nshares; RemoteShareOutputData *v = zalloc(J, (n + 1) * sizeof *v);
  for (int i = 0; i < n; i++) v[i] = *share_rec(J, &g_shares[i]);
  pthread_mutex_unlock(&mx);
  reply(J, n, 1, 0, v);
}

static void share_reconnect(Job *J) /* 44 */
{
  char *name = U(((ReconnectRemoteShareInputData *)J->in)->ShareName); RemoteShareOutputData *r = NULL;
  pthread_mutex_lock(&mx);
  for (int i = 0; i < g_nshares; i++) if (!strcasecmp(g_shares[i].share, name)) { g_shares[i].connected = 1; r = share_rec(J, &g_shares[i]); }
  pthread_mutex_unlock(&mx);
  r ? reply(J, 1, 1, 0, r) : fail(J, 67);
}

static void share_disconnect(Job *J) /* 46 */
{
  DisconnectRemoteShareInputData *in = J->in; char *pc = U(in->ComputerName), *name = U(in->ShareName); int err = 67;
  pthread_mutex_lock(&mx);
  for (int i = 0; i < g_nshares; i++)
    if (!strcasecmp(g_shares[i].share, name) && (!*pc || !strcasecmp(g_shares[i].computer, pc))) {
      free(g_shares[i].computer); free(g_shares[i].share); g_shares[i] = g_shares[--g_nshares]; err = 0; break;
    }
  pthread_mutex_unlock(&mx);
  err ? fail(J, err) : ok(J);
}

/* ---------- licence and remote log-on ---------- */

static void licence(Job *J) /* 48: always an expired trial; another computer only after call 52 */
{
  char *pc = U((BSTR)J->in); int allowed = is_local(pc);
  pthread_mutex_lock(&mx);
  for (int i = 0; i < g_nremotes; i++) if (!strcasecmp(g_remotes[i], pc)) allowed = 1;
  pthread_mutex_unlock(&mx);
  if (!allowed) return fail(J, 5);
  UndeleteLicenseData *o = zalloc(J, sizeof *o);
  *o = (UndeleteLicenseData){.isTrial = 1, .isExpired = 1, .UDEdition = 2, .TrialDaysRemaining = 0, .VersionString = B(J, "10.0.0")};
  reply(J, 1, 1, 0, o);
}

static void logon(Job *J) /* 52 */
{
  RemoteConnectInput *in = J->in; char *pc = U(in->ComputerName);
  if (!*U(in->UserName) || !*U(in->Password)) return fail(J, 1326);
  pthread_mutex_lock(&mx);
  if (!is_local(pc) && g_nremotes < 64) g_remotes[g_nremotes++] = strdup(pc);
  pthread_mutex_unlock(&mx);
  ok(J);
}

/* ---------- exports ---------- */

static void dispatch(Job *J)
{
  switch (J->call) {
  case 2: return restore_files(J);
  case 3: return delete_files(J);
  case 4: return empty_bins(J);
  case 5: return set_settings(J);
  case 6: return get_settings(J);
  case 7: return get_exclusions(J);
  case 8: return set_exclusions(J);
  case 9: return list_names(J, "bin", 'd');
  case 10: return delete_folder(J);
  case 11: return restore_folder(J);
  case 12: return live_volumes(J);
  case 13: return search_bin(J);
  case 16: return list_names(J, "volumes", 'd');
  case 17: return list_names(J, "volumes", 'f');
  case 19: return get_extensions(J);
  case 20: return set_extensions(J);
  case 21: return dig_search(J);
  case 22: return dig_restore(J);
  case 33: return wipe_progress(J);
  case 35: return wipe_start(J);
  case 36: return wipe_cancel(J);
  case 38: return bin_volumes(J);
  case 39: return get_apps(J);
  case 42: return top_types(J);
  case 43: return share_list(J);
  case 44: return share_reconnect(J);
  case 45: return share_create(J);
  case 46: return share_disconnect(J);
  case 47: return versions(J);
  case 48: return licence(J);
  case 50: return set_apps(J);
  case 52: return logon(J);
  default: return fail(J, 50);
  }
}

static void finish(Job *J);

static void *worker(void *arg)
{
  Job *J = arg;
  in_worker = 1;
  usleep(J->delay_ms * 1000);  /* the caller records the handle after SendRequest returns */
  if (!J->cancelled && !shutting_down) dispatch(J);
  if (!J->done && !shutting_down) {   /* cancelled: one terminal piece */
    OutDataStruct o = {J->call, J->handle, 0, 1, 1223, B(J, errmsg(1223)), zero_block};
    J->cb(&o);
  }
  finish(J);
  return NULL;
}

static void finish(Job *J)
{
  pthread_mutex_lock(&mx);
  for (Job **p = &jobs; *p; p = &(*p)->next) if (*p == J) { *p = J->next; break; }
  active--;
  pthread_cond_broadcast(&idle);
  pthread_mutex_unlock(&mx);
  for (Own *o = J->own, *next; o; o = next) { next = o->next; free(o->p); free(o); }
  free(J);
}

EXPORT uint32_t LoadCommSystem(void)
{
  pthread_mutex_lock(&mx); shutting_down = 0; pthread_mutex_unlock(&mx);
  return 0;
}

EXPORT uint32_t UnloadCommSystem(void) /* no callback after this returns; never waits for the calling worker */
{
  pthread_mutex_lock(&mx);
  shutting_down = 1;
  while (active > in_worker) pthread_cond_wait(&idle, &mx);
  pthread_mutex_unlock(&mx);
  return 0;
}

EXPORT uint32_t SendRequest(InputDataStruct *in)
{
  if (!in || shutting_down) return 87;
  Job *J = calloc(1, sizeof *J);
  const char *root = getenv("UNDELETE_STANDIN_ROOT"), *delay = getenv("UNDELETE_STANDIN_DELAY_MS");
  J->call = in->uiCallNumber; J->handle = in->uiOperationHandle; J->cnt = in->uiCntStruct; J->cb = in->callBack;
  J->root = sdup(J, root && *root ? root : ".");
  J->delay_ms = delay ? atoi(delay) : 50;
  copy_input(J, in->input);
  pthread_mutex_lock(&mx);
  J->next = jobs; jobs = J; active++;
  pthread_mutex_unlock(&mx);
  pthread_t t; pthread_attr_t a;
  pthread_attr_init(&a); pthread_attr_setdetachstate(&a, PTHREAD_CREATE_DETACHED);
  int err = pthread_create(&t, &a, worker, J);
  pthread_attr_destroy(&a);
  if (err) finish(J);
  return err ? 8 : 0;
}

EXPORT void CancelOperation(BSTR computerName, uint32_t handle) /* unknown or finished handles are ignored */
{
  (void)computerName;
  pthread_mutex_lock(&mx);
  for (Job *J = jobs; J; J = J->next) if (J->handle == handle && !J->done) J->cancelled = 1;
  pthread_mutex_unlock(&mx);
}
