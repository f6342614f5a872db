/* Stand-in for usbDspResMgr.dll, used by 003_TalviTec under Mono.
 * Not the real DLL: the real one guards the key that signs the subscription
 * check's client assertion. This stand-in always refuses (-1), so signing is
 * refused and supkBase64.dll is never reached. */
#include <stdint.h>

int attach(int id, void *arg)
{
    (void)id;
    (void)arg;
    return -1;
}

int detach(void *a1, void *a2)
{
    (void)a1;
    (void)a2;
    return -1;
}
