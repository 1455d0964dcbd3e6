/* Stand-in for the IPP-style image memory exports of the native module pluginaux_6.0.0.2.dll (called by
 * MELTALIX.Enhancer's MManager): aligned allocation, byte fill, strided copy, resize and rotate of
 * 8-bit one-channel and four-channel (alpha kept) images, with nearest, linear and cubic sampling.
 * Pixel centres sit at whole coordinates. */
#include <math.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define STS_OK 0
#define STS_SIZE -6
#define STS_NULLPTR -8
#define STS_STEP -14
#define STS_INTERPOLATION -22
#define STS_FACTOR -23
#define STS_CHANNELS -53

#define INTER_NN 1
#define INTER_LINEAR 2
#define INTER_CUBIC 4

typedef struct { int32_t width, height; } IppiSize;
typedef struct { int32_t x, y, width, height; } IppiRect;

void *ippMalloc(int32_t length)
{
    void *p = NULL;
    if (length <= 0 || posix_memalign(&p, 64, (size_t)length) != 0) return NULL;
    return p;
}

void ippFree(void *ptr)
{
    free(ptr);
}

int32_t ippsSet_8u(uint8_t value, uint8_t *dst, int32_t len)
{
    if (!dst) return STS_NULLPTR;
    if (len <= 0) return STS_SIZE;
    memset(dst, value, (size_t)len);
    return STS_OK;
}

/* Every copy kind (host, host to device, device to host) is a host copy here. */
int32_t ippiCopyManaged_8u_C1R(const uint8_t *src, int32_t srcStep, uint8_t *dst, int32_t dstStep, IppiSize roi, uint32_t flags)
{
    (void)flags;
    if (!src || !dst) return STS_NULLPTR;
    if (roi.width <= 0 || roi.height <= 0) return STS_SIZE;
    if (srcStep < roi.width || dstStep < roi.width) return STS_STEP;
    for (int32_t y = 0; y < roi.height; y++)
        memmove(dst + (size_t)y * dstStep, src + (size_t)y * srcStep, (size_t)roi.width);
    return STS_OK;
}

/* The source area actually read: the ROI within the image. */
static IppiRect clip_roi(IppiSize size, IppiRect roi)
{
    int32_t x0 = roi.x > 0 ? roi.x : 0, y0 = roi.y > 0 ? roi.y : 0;
    int32_t x1 = roi.x + roi.width < size.width ? roi.x + roi.width : size.width;
    int32_t y1 = roi.y + roi.height < size.height ? roi.y + roi.height : size.height;
    return (IppiRect){x0, y0, x1 - x0, y1 - y0};
}

static int pixel(const uint8_t *src, int32_t step, IppiRect r, int ch, int c, int x, int y)
{
    x = x < r.x ? r.x : x >= r.x + r.width ? r.x + r.width - 1 : x;
    y = y < r.y ? r.y : y >= r.y + r.height ? r.y + r.height - 1 : y;
    return src[(size_t)y * step + (size_t)x * ch + c];
}

static double cubic(double t, double a, double b, double c, double d)
{
    return b + 0.5 * t * (c - a + t * (2 * a - 5 * b + 4 * c - d + t * (3 * (b - c) + d - a)));
}

/* Samples channel c at (x, y); returns 0 when the point lies outside the source ROI. */
static int sample(const uint8_t *src, int32_t step, IppiRect r, int ch, int c, double x, double y, uint32_t inter, uint8_t *out)
{
    if (x < r.x - 0.5 || y < r.y - 0.5 || x >= r.x + r.width - 0.5 || y >= r.y + r.height - 0.5) return 0;
    double v;
    if (inter == INTER_NN) {
        v = pixel(src, step, r, ch, c, (int)floor(x + 0.5), (int)floor(y + 0.5));
    } else {
        int x0 = (int)floor(x), y0 = (int)floor(y);
        double fx = x - x0, fy = y - y0;
        if (inter == INTER_LINEAR) {
            double top = pixel(src, step, r, ch, c, x0, y0) * (1 - fx) + pixel(src, step, r, ch, c, x0 + 1, y0) * fx;
            double bottom = pixel(src, step, r, ch, c, x0, y0 + 1) * (1 - fx) + pixel(src, step, r, ch, c, x0 + 1, y0 + 1) * fx;
            v = top * (1 - fy) + bottom * fy;
        } else {
            double rows[4];
            for (int j = 0; j < 4; j++)
                rows[j] = cubic(fx, pixel(src, step, r, ch, c, x0 - 1, y0 - 1 + j), pixel(src, step, r, ch, c, x0, y0 - 1 + j),
                                pixel(src, step, r, ch, c, x0 + 1, y0 - 1 + j), pixel(src, step, r, ch, c, x0 + 2, y0 - 1 + j));
            v = cubic(fy, rows[0], rows[1], rows[2], rows[3]);
        }
    }
    v = floor(v + 0.5);
    *out = (uint8_t)(v < 0 ? 0 : v > 255 ? 255 : v);
    return 1;
}

static int check(const void *src, IppiSize size, int32_t srcStep, IppiRect srcRoi, const void *dst, int32_t dstStep,
                 IppiRect dstRoi, int ch, uint32_t inter)
{
    if (!src || !dst) return STS_NULLPTR;
    if (size.width <= 0 || size.height <= 0 || srcRoi.width <= 0 || srcRoi.height <= 0 || dstRoi.width <= 0 || dstRoi.height <= 0)
        return STS_SIZE;
    if (srcStep < size.width * ch || dstStep < (dstRoi.x + dstRoi.width) * ch) return STS_STEP;
    if (inter != INTER_NN && inter != INTER_LINEAR && inter != INTER_CUBIC) return STS_INTERPOLATION;
    if (clip_roi(size, srcRoi).width <= 0 || clip_roi(size, srcRoi).height <= 0) return STS_SIZE;
    return STS_OK;
}

/* The work buffer holds the source column of every destination column. */
int32_t ippiResizeGetBufSize(IppiRect srcRoi, IppiRect dstRoi, int32_t nChannel, uint32_t interpolation, int32_t *pBufferSize)
{
    if (!pBufferSize) return STS_NULLPTR;
    if (srcRoi.width <= 0 || srcRoi.height <= 0 || dstRoi.width <= 0 || dstRoi.height <= 0) return STS_SIZE;
    if (nChannel != 1 && nChannel != 3 && nChannel != 4) return STS_CHANNELS;
    if (interpolation != INTER_NN && interpolation != INTER_LINEAR && interpolation != INTER_CUBIC) return STS_INTERPOLATION;
    *pBufferSize = dstRoi.width * (int32_t)sizeof(double);
    return STS_OK;
}

/* Destination (xd, yd) takes the source point ((xd + 0.5 - xShift) / xFactor - 0.5, ...). */
static int32_t resize(const uint8_t *src, IppiSize size, int32_t srcStep, IppiRect srcRoi, uint8_t *dst, int32_t dstStep,
                      IppiRect dstRoi, double xFactor, double yFactor, double xShift, double yShift, uint32_t inter,
                      uint8_t *pBuffer, int ch)
{
    int32_t sts = check(src, size, srcStep, srcRoi, dst, dstStep, dstRoi, ch, inter);
    if (sts != STS_OK) return sts;
    if (!pBuffer) return STS_NULLPTR;
    if (!(xFactor > 0) || !(yFactor > 0)) return STS_FACTOR;
    IppiRect r = clip_roi(size, srcRoi);
    double *xs = (double *)pBuffer;
    for (int32_t i = 0; i < dstRoi.width; i++) xs[i] = (dstRoi.x + i + 0.5 - xShift) / xFactor - 0.5;
    for (int32_t yd = dstRoi.y; yd < dstRoi.y + dstRoi.height; yd++) {
        double ys = (yd + 0.5 - yShift) / yFactor - 0.5;
        uint8_t *row = dst + (size_t)yd * dstStep;
        for (int32_t i = 0; i < dstRoi.width; i++)
            for (int c = 0; c < (ch == 4 ? 3 : ch); c++)
                sample(src, srcStep, r, ch, c, xs[i], ys, inter, row + (size_t)(dstRoi.x + i) * ch + c);
    }
    return STS_OK;
}

int32_t ippiResizeSqrPixel_8u_C1R(const uint8_t *src, IppiSize srcSize, int32_t srcStep, IppiRect srcRoi, uint8_t *dst,
                                  int32_t dstStep, IppiRect dstRoi, double xFactor, double yFactor, double xShift,
                                  double yShift, uint32_t interpolation, uint8_t *pBuffer)
{
    return resize(src, srcSize, srcStep, srcRoi, dst, dstStep, dstRoi, xFactor, yFactor, xShift, yShift, interpolation, pBuffer, 1);
}

int32_t ippiResizeSqrPixel_8u_AC4R(const uint8_t *src, IppiSize srcSize, int32_t srcStep, IppiRect srcRoi, uint8_t *dst,
                                   int32_t dstStep, IppiRect dstRoi, double xFactor, double yFactor, double xShift,
                                   double yShift, uint32_t interpolation, uint8_t *pBuffer)
{
    return resize(src, srcSize, srcStep, srcRoi, dst, dstStep, dstRoi, xFactor, yFactor, xShift, yShift, interpolation, pBuffer, 4);
}

/* Source (x, y) goes to (x cos a + y sin a + xShift, -x sin a + y cos a + yShift), angle a in degrees;
 * destination pixels whose source falls outside the source ROI are left as they were. */
static int32_t rotate(const uint8_t *src, IppiSize size, int32_t srcStep, IppiRect srcRoi, uint8_t *dst, int32_t dstStep,
                      IppiRect dstRoi, double angle, double xShift, double yShift, uint32_t inter, int ch)
{
    int32_t sts = check(src, size, srcStep, srcRoi, dst, dstStep, dstRoi, ch, inter);
    if (sts != STS_OK) return sts;
    IppiRect r = clip_roi(size, srcRoi);
    double a = angle * M_PI / 180.0, ca = cos(a), sa = sin(a);
    for (int32_t yd = dstRoi.y; yd < dstRoi.y + dstRoi.height; yd++) {
        uint8_t *row = dst + (size_t)yd * dstStep;
        for (int32_t xd = dstRoi.x; xd < dstRoi.x + dstRoi.width; xd++) {
            double dx = xd - xShift, dy = yd - yShift;
            double xs = dx * ca - dy * sa, ys = dx * sa + dy * ca;
            for (int c = 0; c < (ch == 4 ? 3 : ch); c++)
                sample(src, srcStep, r, ch, c, xs, ys, inter, row + (size_t)xd * ch + c);
        }
    }
    return STS_OK;
}

int32_t ippiRotate_8u_C1R(const uint8_t *src, IppiSize srcSize, int32_t srcStep, IppiRect srcRoi, uint8_t *dst, int32_t dstStep,
                          IppiRect dstRoi, double angle, double xShift, double yShift, uint32_t interpolation)
{
    return rotate(src, srcSize, srcStep, srcRoi, dst, dstStep, dstRoi, angle, xShift, yShift, interpolation, 1);
}

int32_t ippiRotate_8u_AC4R(const uint8_t *src, IppiSize srcSize, int32_t srcStep, IppiRect srcRoi, uint8_t *dst, int32_t dstStep,
                           IppiRect dstRoi, double angle, double xShift, double yShift, uint32_t interpolation)
{
    return rotate(src, srcSize, srcStep, srcRoi, dst, dstStep, dstRoi, angle, xShift, yShift, interpolation, 4);
}
