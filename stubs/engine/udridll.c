/* Stand-in for the Undelete engine (Undelete.API.Foundation.dll / UDRIDLL.dll), not the engine.
   This file stands in for the remote installer UDRIDLL.dll, built as UDRIDLL.dll.so. The real one
   installs the product on other computers; this one only remembers, for the life of the process,
   which computers it "installed" on, and answers RemoteInstallEx from that and from its input. */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

enum { INSTALL_SUCCESS = 0, NEEDCRED = 1, ALREADY_INSTALLED = 2, NOPRODUCTTOREMOVE = 3, FAILURE = 99 };
enum { DOINSTALL_CLIENT, DOINSTALL_CLIENT_NOAD, DOINSTALL_PRO, DOINSTALL_SERVER, DOREMOVE };

static pthread_mutex_t mx = PTHREAD_MUTEX_INITIALIZER;
static char *installed[256];
static int n_installed;

static char *narrow(const uint16_t *s) /* NUL-terminated UTF-16 computer name, ASCII kept, rest '?' */
{
  size_t n = 0;
  while (s && s[n]) n++;
  char *o = malloc(n + 1);
  for (size_t i = 0; i < n; i++) o[i] = s[i] < 0x80 ? (char)s[i] : '?';
  o[n] = 0;
  return o;
}

__attribute__((visibility("default")))
int32_t RemoteInstallEx(const uint16_t *computerName, const uint16_t *domainName, const uint16_t *userName,
                        const uint16_t *password, const uint16_t *sourceDir, const uint16_t *installDir, int32_t action)
{
  (void)domainName; (void)password; (void)sourceDir; (void)installDir;
  if (!userName || !userName[0]) return NEEDCRED;
  if (action < DOINSTALL_CLIENT || action > DOREMOVE) return FAILURE;
  char *pc = narrow(computerName);
  int i, result;
  pthread_mutex_lock(&mx);
  for (i = 0; i < n_installed && strcasecmp(installed[i], pc); i++) {}
  if (action == DOREMOVE) {
    result = i < n_installed ? INSTALL_SUCCESS : NOPRODUCTTOREMOVE;
    if (i < n_installed) { free(installed[i]); installed[i] = installed[--n_installed]; }
  } else {
    result = i < n_installed ? ALREADY_INSTALLED : n_installed < 256 ? INSTALL_SUCCESS : FAILURE;
    if (result == INSTALL_SUCCESS) { installed[n_installed++] = pc; pc = NULL; }
  }
  pthread_mutex_unlock(&mx);
  free(pc);
  return result;
}
