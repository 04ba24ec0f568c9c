/*
 * A stand-in for the DDEML functions of Windows' user32.dll, working inside one process: the
 * functions that src/Ddeml.cs calls, with its values and constants. A partner's callback is
 * called directly, on the caller's thread. src/DdeCnt.csproj builds it into libuser32.dll.so
 * on machines other than Windows.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef void *HANDLE;
typedef HANDLE (*CALLBACK)(uint32_t, uint32_t, HANDLE, HANDLE, HANDLE, HANDLE, HANDLE, HANDLE);

enum {
	XTYPF_FLAGS = 0x000e, XTYP_ADVDATA = 0x4010, XTYP_ADVREQ = 0x2022, XTYP_ADVSTART = 0x1030,
	XTYP_ADVSTOP = 0x8040, XTYP_CONNECT = 0x1062, XTYP_CONNECT_CONFIRM = 0x8072,
	XTYP_REQUEST = 0x20b0, XTYP_DISCONNECT = 0x80c2, DNS_REGISTER = 1, DNS_UNREGISTER = 2,
	DMLERR_NOTPROCESSED = 0x4009, DMLERR_NO_CONV_ESTABLISHED = 0x400a
};
#define TIMEOUT_ASYNC 0xffffffffu

/* an instance; a string or data handle, its bytes ending in a NUL; an advise link; a conversation */
struct inst { uintptr_t id; CALLBACK cb; char *service; uint32_t err; struct inst *next; };
struct blob { uintptr_t h; uint32_t size; char *bytes; struct blob *next; };
struct link { char *item; uint32_t fmt; struct link *next; };
struct conv { uintptr_t hcli, hsrv; struct inst *cli, *srv; HANDLE topic; struct link *links; struct conv *next; };

static uintptr_t last;	/* each instance id, handle and transaction id is a new number */
static struct inst *insts;
static struct blob *blobs;
static struct conv *convs;

static struct inst *find_inst(uint32_t id)
{
	struct inst *i = insts;
	while (i && i->id != id)
		i = i->next;
	return i;
}

static struct blob *find_blob(HANDLE h)
{
	struct blob *b = blobs;
	while (b && b->h != (uintptr_t)h)
		b = b->next;
	return b;
}

static const char *text(HANDLE h)
{
	struct blob *b = find_blob(h);
	return b ? b->bytes : "";
}

static HANDLE new_blob(const void *src, uint32_t size)
{
	struct blob *b = malloc(sizeof *b);
	b->h = ++last;
	b->size = size;
	b->bytes = calloc(size + 1, 1);
	memcpy(b->bytes, src, size);
	b->next = blobs;
	blobs = b;
	return (HANDLE)b->h;
}

static int free_blob(HANDLE h)
{
	for (struct blob **p = &blobs; *p; p = &(*p)->next)
		if ((*p)->h == (uintptr_t)h) {
			struct blob *b = *p;
			*p = b->next;
			free(b->bytes);
			free(b);
			return 1;
		}
	return 0;
}

static struct link **find_link(struct conv *c, const char *item)
{
	struct link **l = &c->links;
	while (*l && strcmp((*l)->item, item))
		l = &(*l)->next;
	return l;
}

static void drop_link(struct link **l)
{
	struct link *k = *l;
	*l = k->next;
	free(k->item);
	free(k);
}

uint32_t DdeInitialize(uint32_t *pidInst, CALLBACK pfnCallback, uint32_t afCmd, uint32_t ulRes)
{
	struct inst *i = calloc(1, sizeof *i);
	i->id = *pidInst = ++last;
	i->cb = pfnCallback;
	i->next = insts;
	insts = i;
	return 0;
}

int DdeUninitialize(uint32_t idInst)
{
	struct inst *i = find_inst(idInst), **p = &insts;
	if (!i)
		return 0;
	for (struct conv **c = &convs; *c;) {
		struct conv *v = *c;
		if (v->cli != i && v->srv != i) {
			c = &v->next;
			continue;
		}
		*c = v->next;
		if (v->cli == i)
			v->srv->cb(XTYP_DISCONNECT, 0, (HANDLE)v->hsrv, 0, 0, 0, 0, 0);
		else
			v->cli->cb(XTYP_DISCONNECT, 0, (HANDLE)v->hcli, 0, 0, 0, 0, 0);
		while (v->links)
			drop_link(&v->links);
		free_blob(v->topic);
		free(v);
		c = &convs;	/* the callback may have changed the list */
	}
	while (*p != i)
		p = &(*p)->next;
	*p = i->next;
	free(i->service);
	free(i);
	return 1;
}

HANDLE DdeCreateStringHandle(uint32_t idInst, const char *psz, int iCodePage)
{
	return new_blob(psz, strlen(psz));
}

int DdeFreeStringHandle(uint32_t idInst, HANDLE hsz)
{
	return free_blob(hsz);
}

uint32_t DdeQueryString(uint32_t idInst, HANDLE hsz, char *psz, uint32_t cchMax, int iCodePage)
{
	struct blob *b = find_blob(hsz);
	uint32_t n;
	if (!b)
		return 0;
	if (!psz)
		return b->size;
	if (!cchMax)
		return 0;
	n = b->size < cchMax - 1 ? b->size : cchMax - 1;
	memcpy(psz, b->bytes, n);
	psz[n] = 0;
	return n;
}

HANDLE DdeNameService(uint32_t idInst, HANDLE hsz1, HANDLE hsz2, uint32_t afCmd)
{
	struct inst *i = find_inst(idInst);
	if (!i || (afCmd & DNS_REGISTER && !find_blob(hsz1)))
		return 0;
	if (afCmd & (DNS_REGISTER | DNS_UNREGISTER)) {
		free(i->service);
		i->service = afCmd & DNS_REGISTER ? strdup(text(hsz1)) : NULL;
	}
	return (HANDLE)1;
}

HANDLE DdeConnect(uint32_t idInst, HANDLE hszService, HANDLE hszTopic, void *pCC)
{
	struct inst *i = find_inst(idInst), *s = insts;
	struct conv *c;
	if (!i)
		return 0;
	while (s && !(s->service && !strcmp(s->service, text(hszService))))
		s = s->next;
	if (!s || !s->cb(XTYP_CONNECT, 0, 0, hszTopic, hszService, 0, 0, 0)) {
		i->err = DMLERR_NO_CONV_ESTABLISHED;
		return 0;
	}
	c = calloc(1, sizeof *c);
	c->hcli = ++last;
	c->hsrv = ++last;
	c->cli = i;
	c->srv = s;
	c->topic = new_blob(text(hszTopic), strlen(text(hszTopic)));
	c->next = convs;
	convs = c;
	s->cb(XTYP_CONNECT_CONFIRM, 0, (HANDLE)c->hsrv, c->topic, hszService, 0, 0, 0);
	return (HANDLE)c->hcli;
}

HANDLE DdeClientTransaction(unsigned char *pData, uint32_t cbData, HANDLE hConv, HANDLE hszItem,
	uint32_t wFmt, uint32_t wType, uint32_t dwTimeout, uint32_t *pdwResult)
{
	struct conv *c = convs;
	struct link **l;
	HANDLE r;
	while (c && c->hcli != (uintptr_t)hConv)
		c = c->next;
	if (!c)
		return 0;
	wType &= ~XTYPF_FLAGS;
	r = c->srv->cb(wType, wFmt, (HANDLE)c->hsrv, c->topic, hszItem, 0, 0, 0);
	l = find_link(c, text(hszItem));
	if (wType == XTYP_ADVSTART && r && !*l) {
		*l = calloc(1, sizeof **l);
		(*l)->item = strdup(text(hszItem));
		(*l)->fmt = wFmt;
	}
	if (wType == XTYP_ADVSTOP && *l)
		drop_link(l);
	if (wType == XTYP_REQUEST && !r)
		c->cli->err = DMLERR_NOTPROCESSED;
	return dwTimeout == TIMEOUT_ASYNC ? (HANDLE)++last : r;
}

int DdePostAdvise(uint32_t idInst, HANDLE hszTopic, HANDLE hszItem)
{
	struct inst *i = find_inst(idInst);
	for (struct conv *c = convs; c; c = c->next) {
		struct link *l;
		HANDLE d;
		if (c->srv != i || strcmp(text(c->topic), text(hszTopic)) || !(l = *find_link(c, text(hszItem))))
			continue;
		d = i->cb(XTYP_ADVREQ, l->fmt, (HANDLE)c->hsrv, c->topic, hszItem, 0, 0, 0);
		if (d) {
			c->cli->cb(XTYP_ADVDATA, l->fmt, (HANDLE)c->hcli, c->topic, hszItem, d, 0, 0);
			free_blob(d);
		}
	}
	return 1;
}

HANDLE DdeCreateDataHandle(uint32_t idInst, const unsigned char *pSrc, uint32_t cb, uint32_t cbOff,
	HANDLE hszItem, uint32_t wFmt, uint32_t afCmd)
{
	return new_blob(pSrc + cbOff, cb);
}

uint32_t DdeGetData(HANDLE hData, unsigned char *pDst, uint32_t cbMax, uint32_t cbOff)
{
	struct blob *b = find_blob(hData);
	uint32_t n;
	if (!b)
		return 0;
	if (!pDst)
		return b->size;
	n = b->size > cbOff ? b->size - cbOff : 0;
	if (n > cbMax)
		n = cbMax;
	memcpy(pDst, b->bytes + cbOff, n);
	return n;
}

int DdeFreeDataHandle(HANDLE hData)
{
	return free_blob(hData);
}

uint32_t DdeGetLastError(uint32_t idInst)
{
	struct inst *i = find_inst(idInst);
	return i ? i->err : 0;
}
