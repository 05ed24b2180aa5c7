/*
 * libkernel32.so: a stand-in for Windows kernel32's profile-string functions,
 * GetPrivateProfileString and WritePrivateProfileString, so that Garlavel's
 * IniUtil runs under Mono on Linux (Garlavel.dll.config maps kernel32.dll here).
 *
 * Windows' INI semantics: "[section]" lines, "key=value" lines, names matched
 * without case and trimmed, values trimmed and unquoted, ';' comments kept.
 * Mono passes Ansi strings as UTF-8; the file is kept in UTF-8 too. The length
 * returned is counted in the caller's (UTF-16) characters, so that it matches
 * the string Mono hands back; the buffer size is taken as bytes.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static char *load(const char *file, size_t *n)
{
  FILE *f = fopen(file, "rb");
  char *b = NULL;
  long sz;
  *n = 0;
  if (!f) return NULL;
  if (fseek(f, 0, SEEK_END) == 0 && (sz = ftell(f)) >= 0 && fseek(f, 0, SEEK_SET) == 0
      && (b = malloc(sz + 1)) != NULL)
    b[*n = fread(b, 1, sz, f)] = 0;
  fclose(f);
  return b;
}

/* One line of the file: [ls, le) its text, nx the start of the next line;
   s, e its text trimmed; kind '[' a section (name in s, e), '=' a key=value
   (key in s, e, value in v, ve), 0 anything else. */
typedef struct { size_t ls, le, nx; const char *s, *e, *v, *ve; int kind; } line;

static void trim(const char **s, const char **e)
{
  while (*s < *e && (**s == ' ' || **s == '\t')) (*s)++;
  while (*e > *s && ((*e)[-1] == ' ' || (*e)[-1] == '\t' || (*e)[-1] == '\r')) (*e)--;
}

static int next(const char *b, size_t n, size_t at, line *l)
{
  const char *p;
  if (at >= n) return 0;
  l->ls = at;
  p = memchr(b + at, '\n', n - at);
  l->nx = p ? (size_t)(p - b) + 1 : n;
  l->le = p ? (size_t)(p - b) : n;
  if (l->le > at && b[l->le - 1] == '\r') l->le--;
  l->s = b + at; l->e = b + l->le; trim(&l->s, &l->e);
  l->kind = 0;
  if (l->s < l->e && *l->s == '[') {
    const char *c = memchr(l->s, ']', l->e - l->s);
    l->kind = '['; l->s++; if (c) l->e = c;
    trim(&l->s, &l->e);
  } else if (l->s < l->e && *l->s != ';' && (p = memchr(l->s, '=', l->e - l->s))) {
    l->kind = '='; l->v = p + 1; l->ve = l->e; l->e = p;
    trim(&l->s, &l->e); trim(&l->v, &l->ve);
  }
  return 1;
}

static int same(const char *s, const char *e, const char *name)
{
  size_t n = strlen(name);
  while (n && (name[n - 1] == ' ' || name[n - 1] == '\t')) n--;
  while (n && (*name == ' ' || *name == '\t')) { name++; n--; }
  return (size_t)(e - s) == n && strncasecmp(s, name, n) == 0;
}

/* UTF-16 characters in n bytes of UTF-8 (NULs count as one) */
static int units(const char *s, size_t n)
{
  int u = 0;
  for (; n; s++, n--)
    if ((*s & 0xC0) != 0x80) u += ((unsigned char)*s >= 0xF0) ? 2 : 1;
  return u;
}

/* copies what fits of [s, e) into room bytes at d, cut on a character; the bytes copied */
static size_t put(char *d, size_t room, const char *s, const char *e)
{
  size_t n = (size_t)(e - s);
  if (n > room) { n = room; while (n && (s[n] & 0xC0) == 0x80) n--; }
  memcpy(d, s, n);
  return n;
}

int GetPrivateProfileString(const char *app, const char *key, const char *def,
                            char *ret, unsigned size, const char *file)
{
  size_t n, at = 0, pos = 0;
  char *b;
  int in = 0, list = !app || !key;
  line l;
  if (!ret || !size) return 0;
  b = file ? load(file, &n) : NULL;
  while (b && next(b, n, at, &l)) {
    at = l.nx;
    if (l.kind == '[') {
      in = app && same(l.s, l.e, app);
      if (!app) goto add;
    } else if (l.kind == '=' && in) {
      if (!key) goto add;
      if (same(l.s, l.e, key)) {
        const char *v = l.v, *ve = l.ve;
        if (ve - v >= 2 && (*v == '"' || *v == '\'') && ve[-1] == *v) { v++; ve--; }
        pos = put(ret, size - 1, v, ve);
        ret[pos] = 0;
        free(b);
        return units(ret, pos);
      }
    }
    continue;
  add: /* a name of the list: each ends with a NUL, the list with another */
    if (size < 2) break;
    if (pos + (l.e - l.s) + 2 > size) {
      pos += put(ret + pos, size - 2 - pos, l.s, l.e);
      ret[pos] = ret[pos + 1] = 0;
      free(b);
      return units(ret, pos);
    }
    pos += put(ret + pos, size, l.s, l.e);
    ret[pos++] = 0;
  }
  free(b);
  if (list) {
    if (size < 2) { ret[0] = 0; return 0; }
    ret[pos] = 0;
    if (pos == 0) ret[1] = 0;
    return units(ret, pos);
  }
  if (!def) def = "";
  at = strlen(def);
  while (at && def[at - 1] == ' ') at--;
  pos = put(ret, size - 1, def, def + at);
  ret[pos] = 0;
  return units(ret, pos);
}

int WritePrivateProfileString(const char *app, const char *key, const char *val,
                              const char *file)
{
  size_t n = 0, at = 0, a = (size_t)-1, z = 0, ins = 0;
  char *b, *mid;
  int in = 0, sec = 0, ok;
  FILE *f;
  line l;
  if (!app || !file) return 0;
  b = load(file, &n);
  while (b && next(b, n, at, &l)) {
    at = l.nx;
    if (l.kind == '[') {
      if (in && !key) { z = l.ls; break; }       /* end of the section deleted */
      in = same(l.s, l.e, app);
      if (in && !sec) { sec = 1; ins = l.nx; if (!key) { a = l.ls; z = n; } }
    } else if (in && key) {
      if (l.kind == '=' && same(l.s, l.e, key)) { /* the key: rewritten in place */
        a = l.ls; z = val ? l.le : l.nx;
        break;
      }
      if (l.kind || l.s < l.e) ins = l.nx;        /* after the section's last line */
    }
  }
  if (a == (size_t)-1) {                          /* a new key, maybe a new section */
    if (!key || !val) { free(b); return 1; }
    a = z = sec ? ins : n;
  }
  mid = malloc(strlen(app) + (key ? strlen(key) : 0) + (val ? strlen(val) : 0) + 16);
  if (!mid) { free(b); return 0; }
  mid[0] = 0;
  if (a > 0 && a == n && b[n - 1] != '\n') strcat(mid, "\r\n");
  if (key && val && z == a && !sec) sprintf(mid + strlen(mid), "[%s]\r\n", app);
  if (key && val) sprintf(mid + strlen(mid), "%s=%s%s", key, val, z == a ? "\r\n" : "");
  ok = (f = fopen(file, "wb")) != NULL;
  if (ok) {
    fwrite(b, 1, a, f); fputs(mid, f);
    if (z < n) fwrite(b + z, 1, n - z, f);
    ok = fclose(f) == 0;
  }
  free(mid); free(b);
  return ok;
}
