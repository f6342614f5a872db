/* Stand-in for DWNetSet2.dll (GetProxyInfo), used by 003_TalviTec under Mono.
 * Not the real DLL: it reads this machine's proxy setting from the http_proxy
 * (or HTTP_PROXY) variable, "http://[user[:password]@]host[:port]".
 * Strings are UTF-16 buffers of 256 characters (CharSet.Unicode); returns 0. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define BUF 256

static void put(uint16_t *dst, const char *src, size_t len)
{
    size_t i;
    if (dst == NULL)
        return;
    if (len > BUF - 1)
        len = BUF - 1;
    for (i = 0; i < len; i++)
        dst[i] = (unsigned char)src[i];
    dst[len] = 0;
}

int GetProxyInfo(int32_t *use, uint16_t *host, int32_t *port, uint16_t *user, uint16_t *password)
{
    const char *p = getenv("http_proxy");
    const char *at, *colon, *end;
    if (p == NULL || *p == '\0')
        p = getenv("HTTP_PROXY");
    *use = 0;
    *port = 0;
    put(host, "", 0);
    put(user, "", 0);
    put(password, "", 0);
    if (p == NULL || *p == '\0')
        return 0;
    if (strstr(p, "://") != NULL)
        p = strstr(p, "://") + 3;
    end = p + strcspn(p, "/");
    at = memchr(p, '@', end - p);
    if (at != NULL) {
        colon = memchr(p, ':', at - p);
        put(user, p, (colon ? colon : at) - p);
        if (colon)
            put(password, colon + 1, at - colon - 1);
        p = at + 1;
    }
    colon = memchr(p, ':', end - p);
    put(host, p, (colon ? colon : end) - p);
    *port = colon ? atoi(colon + 1) : 80;
    *use = 1;
    return 0;
}
