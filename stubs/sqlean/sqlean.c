/* Stand-in for the sqlean SQLite extension bundle (sqlean.dll): only the functions this project's SQL calls. */
/*
 * regexp(pattern, text), so that `text REGEXP pattern` works: PCRE2 search (look-aheads included),
 * 1 when the pattern matches somewhere in text, 0 when not, NULL when either value is NULL.
 *
 * VV_LineCrossingDirection(trace, line): trace and line are SpatiaLite geometry BLOBs (a trace is a
 * POINT/LINESTRING with Z = time, walked in point order; a line is a LINESTRING, walked from its
 * first to its last point). A point is on the Out side of a line segment a->b when
 * (b-a) x (p-a) > 0 and on the In side when it is < 0 (image coordinates, y down: In is the side
 * the rule overlay marks "In"); trace points lying on a segment's line are skipped. The result is
 * the direction of the trace's first crossing:
 * 1 = Out -> In, 2 = In -> Out, 0 = no crossing; NULL when an argument is not a geometry BLOB.
 */
#include <sqlite3ext.h>
SQLITE_EXTENSION_INIT1
#define PCRE2_CODE_UNIT_WIDTH 8
#include <pcre2.h>
#include <string.h>
#include <stdlib.h>

static void regexp_free(void *code) { pcre2_code_free((pcre2_code *)code); }

static void regexp_func(sqlite3_context *ctx, int argc, sqlite3_value **argv)
{
    (void)argc;
    if (sqlite3_value_type(argv[0]) == SQLITE_NULL || sqlite3_value_type(argv[1]) == SQLITE_NULL)
        return;

    pcre2_code *code = (pcre2_code *)sqlite3_get_auxdata(ctx, 0);
    if (!code) {
        const unsigned char *pattern = sqlite3_value_text(argv[0]);
        int errorcode;
        PCRE2_SIZE erroroffset;
        code = pcre2_compile((PCRE2_SPTR)pattern, PCRE2_ZERO_TERMINATED, PCRE2_UTF, &errorcode, &erroroffset, NULL);
        if (!code) {
            PCRE2_UCHAR message[256];
            pcre2_get_error_message(errorcode, message, sizeof(message));
            sqlite3_result_error(ctx, (const char *)message, -1);
            return;
        }
        sqlite3_set_auxdata(ctx, 0, code, regexp_free);
        code = (pcre2_code *)sqlite3_get_auxdata(ctx, 0);
        if (!code) {
            sqlite3_result_error_nomem(ctx);
            return;
        }
    }

    const unsigned char *text = sqlite3_value_text(argv[1]);
    pcre2_match_data *match = pcre2_match_data_create_from_pattern(code, NULL);
    if (!match) {
        sqlite3_result_error_nomem(ctx);
        return;
    }
    int rc = pcre2_match(code, (PCRE2_SPTR)text, (PCRE2_SIZE)sqlite3_value_bytes(argv[1]), 0, 0, match, NULL);
    pcre2_match_data_free(match);
    if (rc >= 0)
        sqlite3_result_int(ctx, 1);
    else if (rc == PCRE2_ERROR_NOMATCH)
        sqlite3_result_int(ctx, 0);
    else
        sqlite3_result_error(ctx, "regexp: match failed", -1);
}

/* SpatiaLite BLOB: 0x00, endian (1 = little), srid (4), MBR (4 doubles), 0x7C, class (4), body, 0xFE. */
typedef struct { double x, y; } pt;

static unsigned int read_u32(const unsigned char *p, int little)
{
    return little ? (unsigned)p[0] | (unsigned)p[1] << 8 | (unsigned)p[2] << 16 | (unsigned)p[3] << 24
                  : (unsigned)p[3] | (unsigned)p[2] << 8 | (unsigned)p[1] << 16 | (unsigned)p[0] << 24;
}

static double read_double(const unsigned char *p, int little)
{
    unsigned char b[8];
    double d;
    int native_little = 1;
    native_little = *(unsigned char *)&native_little;
    for (int i = 0; i < 8; i++)
        b[i] = (little == native_little) ? p[i] : p[7 - i];
    memcpy(&d, b, 8);
    return d;
}

/* Reads the x/y of a POINT or LINESTRING (XY, Z, M or ZM); returns the point count, -1 on a bad BLOB. */
static int read_points(sqlite3_value *value, pt **points)
{
    *points = NULL;
    if (sqlite3_value_type(value) != SQLITE_BLOB)
        return -1;
    const unsigned char *blob = sqlite3_value_blob(value);
    int size = sqlite3_value_bytes(value);
    if (size < 45 || blob[0] != 0x00 || blob[38] != 0x7C || blob[size - 1] != 0xFE)
        return -1;
    int little = blob[1] == 0x01;
    unsigned int cls = read_u32(blob + 39, little);
    int dims = (cls >= 3000) ? 4 : (cls >= 1000) ? 3 : 2;
    unsigned int kind = cls % 1000;
    const unsigned char *body = blob + 43;
    int count;
    if (kind == 1)
        count = 1;
    else if (kind == 2) {
        if (size < 48)
            return -1;
        count = (int)read_u32(body, little);
        body += 4;
    } else
        return -1;
    if (count < 0 || body + (size_t)count * dims * 8 > blob + size - 1)
        return -1;
    *points = (pt *)sqlite3_malloc(sizeof(pt) * (count ? count : 1));
    if (!*points)
        return -1;
    for (int i = 0; i < count; i++) {
        (*points)[i].x = read_double(body + (size_t)i * dims * 8, little);
        (*points)[i].y = read_double(body + (size_t)i * dims * 8 + 8, little);
    }
    return count;
}

static double cross(pt a, pt b, pt p) { return (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x); }

static void line_crossing_direction_func(sqlite3_context *ctx, int argc, sqlite3_value **argv)
{
    (void)argc;
    pt *trace, *line;
    int traceCount = read_points(argv[0], &trace);
    int lineCount = read_points(argv[1], &line);
    if (traceCount < 0 || lineCount < 0) {
        sqlite3_free(trace);
        sqlite3_free(line);
        return;
    }

    /* Per line segment: the side of the last trace point off that segment's line (points on it are skipped). */
    int segments = lineCount > 1 ? lineCount - 1 : 0;
    int *lastSide = (int *)sqlite3_malloc(sizeof(int) * 2 * (segments ? segments : 1));
    int direction = 0;
    if (lastSide) {
        memset(lastSide, 0, sizeof(int) * 2 * (segments ? segments : 1));
        for (int i = 0; i < traceCount && !direction; i++) {
            for (int j = 0; j < segments; j++) {
                pt a = line[j], b = line[j + 1];
                double s = cross(a, b, trace[i]);
                int side = s > 0 ? 1 : s < 0 ? -1 : 0;
                if (side == 0)
                    continue;
                if (lastSide[2 * j] != 0 && side != lastSide[2 * j]) {
                    pt p = trace[lastSide[2 * j + 1]], q = trace[i];
                    if (cross(p, q, a) * cross(p, q, b) <= 0) {
                        direction = lastSide[2 * j] > 0 ? 1 : 2;
                        break;
                    }
                }
                lastSide[2 * j] = side;
                lastSide[2 * j + 1] = i;
            }
        }
        sqlite3_free(lastSide);
    }
    sqlite3_free(trace);
    sqlite3_free(line);
    sqlite3_result_int(ctx, direction);
}

#ifdef _WIN32
__declspec(dllexport)
#endif
int sqlite3_sqlean_init(sqlite3 *db, char **pzErrMsg, const sqlite3_api_routines *pApi)
{
    (void)pzErrMsg;
    SQLITE_EXTENSION_INIT2(pApi);
    int rc = sqlite3_create_function(db, "regexp", 2, SQLITE_UTF8 | SQLITE_DETERMINISTIC, 0, regexp_func, 0, 0);
    if (rc == SQLITE_OK)
        rc = sqlite3_create_function(db, "VV_LineCrossingDirection", 2, SQLITE_UTF8 | SQLITE_DETERMINISTIC, 0,
                                     line_crossing_direction_func, 0, 0);
    return rc;
}
