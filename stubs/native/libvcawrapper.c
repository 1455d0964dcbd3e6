/* Stand-in for the camera's native projection library libvcawrapper.dll (called by MELTALIX.Enhancer's
 * LibvcaWrapper). It reads the camera project JSON (CamHeight, ORGWidth, ORGHeight, M1, D1, TiltAngle,
 * RollAngle, IsFishEye) and projects 3D points (mm, z up from the ground, camera above the origin) to
 * picture points normalised to 0..1 with a plain lens model: pinhole with radial/tangential
 * distortion, or equidistant fisheye. GenAccessToken stands in for the camera sign-in service: the
 * token is URL-safe text made from the pair token and the time, not a real credential. */
#include <ctype.h>
#include <math.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define OK 0
#define ERR_HANDLE -1
#define ERR_ARG -2
#define ERR_VERSION -3
#define ERR_NO_PROJECT -4
#define ERR_BUFFER -5

#define FOURCC(a, b, c, d) ((uint32_t)(a) | ((uint32_t)(b) << 8) | ((uint32_t)(c) << 16) | ((uint32_t)(d) << 24))
#define LIBVCA_VERSION FOURCC('1', '2', '0', '0')
#define MAGIC 0x4c564341u

typedef struct { int32_t x, y, z; } Point3I;
typedef struct { float x, y; } PointF;

typedef struct {
    uint32_t magic;
    int hasProject;
    double camHeight, width, height, tilt, roll;
    int fisheye;
    double m1[9], d1[14];
} Ctx;

static Ctx *ctx(void *h) { Ctx *c = h; return (c && c->magic == MAGIC) ? c : NULL; }

int LibvcaWrapper_Initial(void **phContext, uint32_t version)
{
    if (!phContext) return ERR_ARG;
    if (version != LIBVCA_VERSION) return ERR_VERSION;
    Ctx *c = calloc(1, sizeof(Ctx));
    c->magic = MAGIC;
    *phContext = c;
    return OK;
}

int LibvcaWrapper_Release(void **phContext)
{
    Ctx *c = phContext ? ctx(*phContext) : NULL;
    if (!c) return ERR_HANDLE;
    c->magic = 0;
    free(c);
    *phContext = NULL;
    return OK;
}

/* The text after "key": in the JSON, or NULL. */
static const char *find_key(const char *json, const char *key)
{
    size_t n = strlen(key);
    for (const char *p = strchr(json, '"'); p; p = strchr(p + 1, '"')) {
        if (strncmp(p + 1, key, n) == 0 && p[n + 1] == '"') {
            const char *q = p + n + 2;
            while (isspace((unsigned char)*q)) q++;
            if (*q == ':') return q + 1;
        }
    }
    return NULL;
}

/* A number, a quoted number or true/false after a key. */
static int read_number(const char *json, const char *key, double *out)
{
    const char *p = find_key(json, key);
    if (!p) return 0;
    while (isspace((unsigned char)*p) || *p == '"') p++;
    if (strncmp(p, "true", 4) == 0) { *out = 1; return 1; }
    if (strncmp(p, "false", 5) == 0) { *out = 0; return 1; }
    char *end;
    double v = strtod(p, &end);
    if (end == p) return 0;
    *out = v;
    return 1;
}

/* All numbers of a (nested) array after a key, in order; returns how many were read. */
static int read_numbers(const char *json, const char *key, double *out, int max)
{
    const char *p = find_key(json, key);
    if (!p) return 0;
    while (isspace((unsigned char)*p)) p++;
    if (*p != '[') return 0;
    int depth = 0, n = 0;
    do {
        if (*p == '[') { depth++; p++; }
        else if (*p == ']') { depth--; p++; }
        else if (*p == '-' || *p == '.' || isdigit((unsigned char)*p)) {
            char *end;
            double v = strtod(p, &end);
            if (n < max) out[n] = v;
            n++;
            p = end;
        } else if (*p) p++;
    } while (depth > 0 && *p);
    return n < max ? n : max;
}

int LibvcaWrapper_SetCameraProject(void *hContext, const char *project)
{
    Ctx *c = ctx(hContext);
    if (!c) return ERR_HANDLE;
    c->hasProject = 0;
    if (!project) return ERR_ARG;
    memset(c->d1, 0, sizeof(c->d1));
    double fisheye = 0;
    c->camHeight = c->tilt = c->roll = 0;
    if (!read_number(project, "ORGWidth", &c->width) || !read_number(project, "ORGHeight", &c->height) ||
        c->width <= 0 || c->height <= 0 || read_numbers(project, "M1", c->m1, 9) != 9)
        return ERR_ARG;
    read_number(project, "CamHeight", &c->camHeight);
    read_number(project, "TiltAngle", &c->tilt);
    read_number(project, "RollAngle", &c->roll);
    read_number(project, "IsFishEye", &fisheye);
    read_numbers(project, "D1", c->d1, 14);
    c->fisheye = fisheye != 0;
    c->hasProject = 1;
    return OK;
}

static void project(const Ctx *c, double x, double y, double z, PointF *out)
{
    /* Camera frame: depth below the camera, then the roll and tilt of the mount. */
    double Z0 = c->camHeight - z;
    double sr = sin(c->roll * M_PI / 180), cr = cos(c->roll * M_PI / 180);
    double st = sin(c->tilt * M_PI / 180), ct = cos(c->tilt * M_PI / 180);
    double X = cr * x + sr * ct * y + sr * st * Z0;
    double Y = -sr * x + cr * ct * y + cr * st * Z0;
    double Z = -st * y + ct * Z0;
    double inv = Z != 0 ? 1 / Z : 1, xn = X * inv, yn = Y * inv, r = sqrt(xn * xn + yn * yn), xd, yd;
    const double *k = c->d1;
    if (c->fisheye) {
        double th = atan(r), th2 = th * th;
        double thd = th * (1 + th2 * (k[0] + th2 * (k[1] + th2 * (k[2] + th2 * k[3]))));
        double s = r > 1e-8 ? thd / r : 1;
        xd = xn * s;
        yd = yn * s;
    } else {
        double r2 = r * r, radial = 1 + r2 * (k[0] + r2 * (k[1] + r2 * k[4]));
        xd = xn * radial + 2 * k[2] * xn * yn + k[3] * (r2 + 2 * xn * xn);
        yd = yn * radial + k[2] * (r2 + 2 * yn * yn) + 2 * k[3] * xn * yn;
    }
    out->x = (float)((c->m1[0] * xd + c->m1[1] * yd + c->m1[2]) / c->width);
    out->y = (float)((c->m1[3] * xd + c->m1[4] * yd + c->m1[5]) / c->height);
}

int LibvcaWrapper_GetProjected2DPoint(void *hContext, const Point3I *point3D, PointF *point2D)
{
    Ctx *c = ctx(hContext);
    if (!c) return ERR_HANDLE;
    if (!point3D || !point2D) return ERR_ARG;
    if (!c->hasProject) return ERR_NO_PROJECT;
    project(c, point3D->x, point3D->y, point3D->z, point2D);
    return OK;
}

/* Eight corners: the ground rectangle bboxWidth x bboxHeight around the point, then the same
 * rectangle raised by the object height. */
int LibvcaWrapper_GetProjectedBoundingBox(void *hContext, const Point3I *point3D, int objectHeight, int bboxWidth,
                                          int bboxHeight, PointF *boundingbox)
{
    Ctx *c = ctx(hContext);
    if (!c) return ERR_HANDLE;
    if (!point3D || !boundingbox || bboxWidth < 0 || bboxHeight < 0) return ERR_ARG;
    if (!c->hasProject) return ERR_NO_PROJECT;
    const double sx[4] = {-1, 1, 1, -1}, sy[4] = {-1, -1, 1, 1};
    for (int i = 0; i < 8; i++)
        project(c, point3D->x + sx[i % 4] * bboxWidth / 2.0, point3D->y + sy[i % 4] * bboxHeight / 2.0,
                point3D->z + (i < 4 ? 0 : objectHeight), &boundingbox[i]);
    return OK;
}

/* URL-safe base64 (no padding) of "pairToken:timestamp", a dot, and a 64-bit FNV-1a digest of it. */
int LibvcaWrapper_GenAccessToken(void *hContext, const char *pairToken, int64_t utcTimestamp, char *accessToken,
                                 uint32_t accessTokenLen)
{
    static const char b64[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_";
    Ctx *c = ctx(hContext);
    if (!c) return ERR_HANDLE;
    if (!accessToken || !accessTokenLen) return ERR_ARG;
    accessToken[0] = 0;
    if (!pairToken || !*pairToken) return ERR_ARG;
    if (utcTimestamp == 0) utcTimestamp = (int64_t)time(NULL);
    size_t n = strlen(pairToken) + 24;
    char *plain = malloc(n);
    uint64_t hash = 1469598103934665603ull;
    int len = snprintf(plain, n, "%s:%lld", pairToken, (long long)utcTimestamp);
    for (int i = 0; i < len; i++) hash = (hash ^ (uint8_t)plain[i]) * 1099511628211ull;
    size_t need = (size_t)(len + 2) / 3 * 4 + 1 + 16 + 1, o = 0;
    if (need > accessTokenLen) { free(plain); return ERR_BUFFER; }
    for (int i = 0; i < len; i += 3) {
        uint32_t v = (uint8_t)plain[i] << 16 | (i + 1 < len ? (uint8_t)plain[i + 1] << 8 : 0) | (i + 2 < len ? (uint8_t)plain[i + 2] : 0);
        for (int j = 0; j < 4 && (j < 2 || i + j - 1 < len); j++) accessToken[o++] = b64[(v >> (18 - 6 * j)) & 63];
    }
    o += snprintf(accessToken + o, accessTokenLen - o, ".%016llx", (unsigned long long)hash);
    free(plain);
    return OK;
}
