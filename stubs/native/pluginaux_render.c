/* Stand-in for the render, fisheye, VCA overlay and input exports of the native module
 * pluginaux_6.0.0.2.dll (called by MELTALIX.Enhancer's Renderer and InputHandler). A plain software
 * renderer: it keeps what the setters are given (copied during the call), keeps the fisheye view
 * (pan/tilt/zoom) that mouse, wheel and joystick move, and draws the in picture, the outline, the VCA
 * overlay and text (one filled box per character) into the caller's out picture. It does not draw
 * into windows. */
#include <math.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define OK 0
#define ERR_HANDLE -1
#define ERR_ARG -2
#define ERR_VERSION -3

#define FOURCC(a, b, c, d) ((uint32_t)(a) | ((uint32_t)(b) << 8) | ((uint32_t)(c) << 16) | ((uint32_t)(d) << 24))
#define RENDER_VERSION FOURCC('6', '0', '0', '2')
#define INPUT_VERSION FOURCC('1', '0', '0', '1')
#define MAGIC_RENDER 0x52454e44u
#define MAGIC_VCA 0x56434121u
#define MAGIC_INPUT 0x494e5054u

/* Layouts of the C# structs in RendererOption.cs (sequential, natural alignment). */
typedef struct { int32_t x, y; } VPoint;
typedef struct { float x, y; } VPointF;
typedef struct { int32_t x, y, w, h; } VRect;
typedef struct { int32_t w, h; } VSize;
typedef struct { uint32_t Width, Height, Stride, Format; uint8_t *Buffer; } VPicture;
typedef struct { const uint16_t *Text; uint32_t Color; } VTextParams;
typedef struct { int32_t bEnable; uint32_t Types; VPoint BeginPos, EndPos; VRect RectangleRoi, EllipseRoi; } VOutline;
typedef struct { uint32_t Flags, bEnable; VPoint FOVCenter; uint32_t FOVRadius, MountType, PresentType; } VFisheye;
typedef struct {
    uint32_t Flags;
    VPicture InVPicture, OutVPicture;
    VRect OutRoi;
    const uint16_t *OutText;
    VTextParams LiveStatParams;
    VOutline OutlineParams;
    VFisheye FisheyeOption;
    void *VcaContext;
} VOption;

typedef struct { int32_t Enable, ShowRule, ShowRuleName, ShowTrackingBlock, ShowTrackingPosition, ShowObjectID,
                 ShowObjectDuration, ShowObjectSpeed, ShowExclusiveArea, ShowCellMotion; } VcaOption;
typedef struct { int32_t Count; const VPointF *Points; } VcaPolygon;
typedef struct { const char *RuleName; int32_t Triggered; VPointF Points[3]; const char *DirectionText; } VcaLine;
typedef struct { const char *RuleName; int32_t Triggered; int32_t Count; const VPointF *Points; int32_t LineType; } VcaField;
typedef struct { const char *RuleName; int32_t Triggered; VPointF Points[3]; int32_t TotalIn, TotalOut; } VcaCounting;
typedef struct { const char *RuleName; int32_t Triggered; VPointF Points[14]; int32_t TotalIn, TotalOut; } VcaFlowPath;
typedef struct { int32_t TotalIn, TotalOut; } VcaSummary;
typedef struct { int32_t ID; float Left, Top, Right, Bottom; int32_t Loitering; } VcaBox;
typedef struct { int32_t ID, Height; VPointF Origin, Peak; VPointF Points[8]; int32_t Loitering, Speed, Is2DBlockStyle; } VcaHuman;
typedef struct { int32_t DurationCount; const int32_t *Durations; } VcaAttribute;
typedef struct { float X, Y, Width, Height; } VcaFace;
typedef struct { VPointF Points[4]; } VcaVehicle;
typedef struct { const char *ActiveCells; int32_t LayoutWidth, LayoutHeight; } VcaCellMotion;
typedef struct { int32_t X, Y, Z; } JoystickState;

/* One kept shape: a polyline (closed or open) in 0..1 picture coordinates. */
typedef struct {
    char *name, *text;
    int triggered, closed, lineType, id, a, b;
    int n;
    VPointF *pts;
} Shape;
typedef struct { int n; Shape *items; } ShapeList;
typedef struct { int n; int32_t *values; } IntList;

enum { L_MOTION, L_LINE, L_FIELD, L_COUNTING, L_FLOWPATH, L_EXCLUSIVE, L_BOX, L_HUMAN, L_FACE, L_VEHICLE, L_MISSING, L_COUNT };

typedef struct RenderCtx RenderCtx;
typedef struct {
    uint32_t magic;
    RenderCtx *owner;
    VcaOption option;
    ShapeList lists[L_COUNT];
    int fieldObjectCount;
    ShapeList *fieldObjects;
    int humanAttrCount, vehicleAttrCount;
    IntList *humanAttrs, *vehicleAttrs;
    VcaSummary summary;
    char *activeCells;
    int layoutW, layoutH;
    VSize outputSize;
    int bitmapUpdates;
} VcaCtx;

struct RenderCtx {
    uint32_t magic;
    VPicture in, out;
    uint8_t *inCopy;
    size_t inLen;
    VRect roi, clip;
    uint16_t *outText, *liveText;
    uint32_t liveColor;
    VOutline outline;
    VFisheye fisheye;
    VcaCtx *vca;
    char *model;
    float pan, tilt, zoom;
    int dragging, lastX, lastY;
    void *window;
    int frames;
};

typedef struct { uint32_t magic; } InputCtx;

/* ---- helpers ---- */

static char *dup_str(const char *s)
{
    if (!s) return NULL;
    size_t n = strlen(s) + 1;
    char *d = malloc(n);
    memcpy(d, s, n);
    return d;
}

static uint16_t *dup_wstr(const uint16_t *s)
{
    if (!s) return NULL;
    size_t n = 0;
    while (s[n]) n++;
    uint16_t *d = malloc((n + 1) * sizeof(uint16_t));
    memcpy(d, s, (n + 1) * sizeof(uint16_t));
    return d;
}

static void shape_set(Shape *s, const char *name, int triggered, int closed, int n, const VPointF *pts)
{
    memset(s, 0, sizeof(*s));
    s->name = dup_str(name);
    s->triggered = triggered;
    s->closed = closed;
    s->n = (pts && n > 0) ? n : 0;
    if (s->n) {
        s->pts = malloc(sizeof(VPointF) * s->n);
        memcpy(s->pts, pts, sizeof(VPointF) * s->n);
    }
}

static void list_clear(ShapeList *l)
{
    for (int i = 0; i < l->n; i++) {
        free(l->items[i].name);
        free(l->items[i].text);
        free(l->items[i].pts);
    }
    free(l->items);
    l->n = 0;
    l->items = NULL;
}

static Shape *list_reset(ShapeList *l, uint32_t count)
{
    list_clear(l);
    l->n = (int)count;
    l->items = count ? calloc(count, sizeof(Shape)) : NULL;
    return l->items;
}

static RenderCtx *render_ctx(void *h) { RenderCtx *c = h; return (c && c->magic == MAGIC_RENDER) ? c : NULL; }
static VcaCtx *vca_ctx(void *h) { VcaCtx *c = h; return (c && c->magic == MAGIC_VCA) ? c : NULL; }

/* ---- drawing into the out picture (RGBA, 4 bytes a pixel) ---- */

typedef struct { uint8_t r, g, b; } Rgb;
static const Rgb C_RULE = {0, 255, 0}, C_TRIGGERED = {255, 0, 0}, C_EXCLUSIVE = {0, 0, 255},
                 C_OBJECT = {255, 255, 0}, C_OUTLINE = {0, 255, 255};
static const Rgb TEXT_COLORS[4] = {{250, 235, 215}, {255, 0, 0}, {0, 255, 0}, {255, 255, 0}};

static void put(RenderCtx *c, int x, int y, Rgb col)
{
    VPicture *o = &c->out;
    if (x < c->clip.x || y < c->clip.y || x >= c->clip.x + c->clip.w || y >= c->clip.y + c->clip.h) return;
    if (x < 0 || y < 0 || x >= (int)o->Width || y >= (int)o->Height) return;
    uint8_t *p = o->Buffer + (size_t)y * o->Stride + (size_t)x * 4;
    p[0] = col.r; p[1] = col.g; p[2] = col.b; p[3] = 255;
}

static void line(RenderCtx *c, int x0, int y0, int x1, int y1, Rgb col)
{
    int dx = abs(x1 - x0), sx = x0 < x1 ? 1 : -1, dy = -abs(y1 - y0), sy = y0 < y1 ? 1 : -1, e = dx + dy;
    for (;;) {
        put(c, x0, y0, col);
        if (x0 == x1 && y0 == y1) break;
        int e2 = 2 * e;
        if (e2 >= dy) { e += dy; x0 += sx; }
        if (e2 <= dx) { e += dx; y0 += sy; }
    }
}

static void fill(RenderCtx *c, int x, int y, int w, int h, Rgb col)
{
    for (int j = y; j < y + h; j++)
        for (int i = x; i < x + w; i++) put(c, i, j, col);
}

/* Text: one filled 6x10 box per character, spaces left empty. */
static void text(RenderCtx *c, const uint16_t *s, int x, int y, Rgb col)
{
    for (int i = 0; s && s[i]; i++, x += 8)
        if (s[i] != ' ') fill(c, x, y, 6, 10, col);
}

/* Fisheye geometry: circle centre and radius in the in picture. */
static void fe_circle(RenderCtx *c, double *cx, double *cy, double *r)
{
    double w = c->in.Width ? c->in.Width : 1024, h = c->in.Height ? c->in.Height : 1024;
    *cx = (c->fisheye.Flags & 0x2) ? c->fisheye.FOVCenter.x : w / 2;
    *cy = (c->fisheye.Flags & 0x2) ? c->fisheye.FOVCenter.y : h / 2;
    *r = ((c->fisheye.Flags & 0x4) && c->fisheye.FOVRadius) ? c->fisheye.FOVRadius : (w < h ? w : h) / 2;
}

/* The display region: the out ROI, else the whole out picture, else a square of the circle's size. */
static VRect display(RenderCtx *c)
{
    if (c->roi.w > 0 && c->roi.h > 0) return c->roi;
    if (c->out.Width && c->out.Height) return (VRect){0, 0, (int)c->out.Width, (int)c->out.Height};
    double cx, cy, r;
    fe_circle(c, &cx, &cy, &r);
    return (VRect){0, 0, (int)(2 * r), (int)(2 * r)};
}

/* The fisheye view: centre in the in picture and in-picture pixels per display pixel. */
static void fe_view(RenderCtx *c, double *vx, double *vy, double *scale)
{
    double cx, cy, r;
    fe_circle(c, &cx, &cy, &r);
    double rr = r * c->tilt / 90.0, a = c->pan * M_PI / 180.0;
    *vx = cx + rr * cos(a);
    *vy = cy + rr * sin(a);
    *scale = 2.0 * r / c->zoom / display(c).h;
}

static void point_to_pan_tilt(RenderCtx *c, double x, double y, float *pan, float *tilt)
{
    double cx, cy, r;
    fe_circle(c, &cx, &cy, &r);
    double p = atan2(y - cy, x - cx) * 180.0 / M_PI, t = 90.0 * hypot(x - cx, y - cy) / r;
    *pan = (float)(p < 0 ? p + 360.0 : p);
    *tilt = (float)(t > 90.0 ? 90.0 : t);
}

static void set_ptz(RenderCtx *c, double pan, double tilt, double zoom)
{
    pan = fmod(pan, 360.0);
    c->pan = (float)(pan < 0 ? pan + 360.0 : pan);
    c->tilt = (float)(tilt < 0 ? 0 : tilt > 90 ? 90 : tilt);
    c->zoom = (float)(zoom < 1 ? 1 : zoom > 8 ? 8 : zoom);
}

/* Maps a 0..1 in-picture point to the out picture, for the plain or the fisheye view. */
static void map_point(RenderCtx *c, int fisheye, VPointF p, int *x, int *y)
{
    VRect d = display(c);
    if (!fisheye) {
        *x = d.x + (int)lround(p.x * (d.w - 1));
        *y = d.y + (int)lround(p.y * (d.h - 1));
        return;
    }
    double vx, vy, s, iw = c->in.Width ? c->in.Width : 1024, ih = c->in.Height ? c->in.Height : 1024;
    fe_view(c, &vx, &vy, &s);
    *x = d.x + d.w / 2 + (int)lround((p.x * iw - vx) / s);
    *y = d.y + d.h / 2 + (int)lround((p.y * ih - vy) / s);
}

static void draw_shape(RenderCtx *c, int fisheye, const Shape *s, Rgb col)
{
    for (int i = 0; i + 1 < s->n || (s->closed && s->n > 2 && i < s->n); i++) {
        int x0, y0, x1, y1;
        map_point(c, fisheye, s->pts[i], &x0, &y0);
        map_point(c, fisheye, s->pts[(i + 1) % s->n], &x1, &y1);
        line(c, x0, y0, x1, y1, col);
    }
}

static void draw_list(RenderCtx *c, int fisheye, const ShapeList *l, const Rgb *col)
{
    for (int i = 0; i < l->n; i++)
        draw_shape(c, fisheye, &l->items[i], col ? *col : (l->items[i].triggered ? C_TRIGGERED : C_RULE));
}

static void draw_vca(RenderCtx *c, int fisheye)
{
    VcaCtx *v = c->vca;
    if (!v || !v->option.Enable) return;
    if (v->option.ShowRule) {
        const int rules[] = {L_MOTION, L_LINE, L_FIELD, L_COUNTING, L_FLOWPATH};
        for (int i = 0; i < 5; i++) draw_list(c, fisheye, &v->lists[rules[i]], NULL);
        for (int i = 0; i < v->fieldObjectCount; i++) draw_list(c, fisheye, &v->fieldObjects[i], &C_TRIGGERED);
    }
    if (v->option.ShowExclusiveArea) draw_list(c, fisheye, &v->lists[L_EXCLUSIVE], &C_EXCLUSIVE);
    if (v->option.ShowTrackingBlock) {
        const int objects[] = {L_BOX, L_HUMAN, L_FACE, L_VEHICLE, L_MISSING};
        for (int i = 0; i < 5; i++) {
            const ShapeList *l = &v->lists[objects[i]];
            for (int j = 0; j < l->n; j++) draw_shape(c, fisheye, &l->items[j], l->items[j].a ? C_TRIGGERED : C_OBJECT);
        }
    }
}

static int render(RenderCtx *c, void *window, int clear, int fisheye)
{
    if (!c) return ERR_HANDLE;
    if (!window) return ERR_ARG;
    c->window = window;
    c->frames++;
    if (!c->out.Buffer || !c->out.Width || !c->out.Height) return OK; /* nothing to draw into */
    VRect d = c->clip = display(c);
    double vx = 0, vy = 0, s = 1;
    if (fisheye) fe_view(c, &vx, &vy, &s);
    for (int y = d.y; y < d.y + d.h; y++) {
        for (int x = d.x; x < d.x + d.w; x++) {
            Rgb col = {0, 0, 0};
            if (!clear && c->inCopy) {
                double sx, sy;
                if (fisheye) {
                    sx = vx + (x - d.x - d.w / 2.0) * s;
                    sy = vy + (y - d.y - d.h / 2.0) * s;
                } else {
                    sx = (x - d.x + 0.5) * c->in.Width / d.w - 0.5;
                    sy = (y - d.y + 0.5) * c->in.Height / d.h - 0.5;
                }
                long ix = lround(sx), iy = lround(sy);
                if (ix >= 0 && iy >= 0 && ix < (long)c->in.Width && iy < (long)c->in.Height) {
                    const uint8_t *p = c->inCopy + (size_t)iy * c->in.Stride;
                    if (c->in.Format == 1) { p += ix * 4; col = (Rgb){p[0], p[1], p[2]}; }
                    else { p += ix; col = (Rgb){p[0], p[0], p[0]}; } /* YV12: the Y plane as grey */
                }
            }
            put(c, x, y, col);
        }
    }
    if (clear) return OK;
    if (c->outline.bEnable) {
        VOutline *o = &c->outline;
        if (o->Types & 0x1) put(c, o->BeginPos.x, o->BeginPos.y, C_OUTLINE);
        if (o->Types & 0x2) line(c, o->BeginPos.x, o->BeginPos.y, o->EndPos.x, o->EndPos.y, C_OUTLINE);
        if (o->Types & 0x4) {
            VRect r = o->RectangleRoi;
            int x1 = r.x + r.w - 1, y1 = r.y + r.h - 1;
            line(c, r.x, r.y, x1, r.y, C_OUTLINE); line(c, x1, r.y, x1, y1, C_OUTLINE);
            line(c, x1, y1, r.x, y1, C_OUTLINE); line(c, r.x, y1, r.x, r.y, C_OUTLINE);
        }
        if (o->Types & 0x8) {
            VRect r = o->EllipseRoi;
            for (int i = 0; i < 360; i++)
                put(c, (int)lround(r.x + r.w / 2.0 + (r.w - 1) / 2.0 * cos(i * M_PI / 180)),
                    (int)lround(r.y + r.h / 2.0 + (r.h - 1) / 2.0 * sin(i * M_PI / 180)), C_OUTLINE);
        }
    }
    draw_vca(c, fisheye);
    text(c, c->liveText, d.x + 4, d.y + 4, TEXT_COLORS[c->liveColor < 4 ? c->liveColor : 0]);
    text(c, c->outText, d.x + 4, d.y + d.h - 14, TEXT_COLORS[0]);
    return OK;
}

/* ---- render exports ---- */

int VVTKRender_Initial(void **phContext, uint32_t version)
{
    if (!phContext) return ERR_ARG;
    if (version != RENDER_VERSION) return ERR_VERSION;
    RenderCtx *c = calloc(1, sizeof(RenderCtx));
    c->magic = MAGIC_RENDER;
    c->zoom = 1.0f;
    *phContext = c;
    return OK;
}

int VVTKRender_Release(void **phContext)
{
    RenderCtx *c = phContext ? render_ctx(*phContext) : NULL;
    if (!c) return ERR_HANDLE;
    if (c->vca && c->vca->owner == c) c->vca->owner = NULL;
    free(c->inCopy); free(c->outText); free(c->liveText); free(c->model);
    c->magic = 0;
    free(c);
    *phContext = NULL;
    return OK;
}

int VVTKRender_SetOption(void *hContext, const VOption *o)
{
    RenderCtx *c = render_ctx(hContext);
    if (!c) return ERR_HANDLE;
    if (!o) return ERR_ARG;
    if (o->Flags & 0x1) { c->in = o->InVPicture; c->in.Buffer = NULL; }
    if (o->Flags & 0x2) {
        size_t len = (size_t)c->in.Stride * c->in.Height * (c->in.Format == 1 ? 2 : 3) / 2;
        if (!o->InVPicture.Buffer || !len) return ERR_ARG;
        if (len != c->inLen) { free(c->inCopy); c->inCopy = malloc(len); c->inLen = len; }
        memcpy(c->inCopy, o->InVPicture.Buffer, len);
    }
    /* The out picture is where OneFrame draws, so its buffer is the caller's until the next option. */
    if (o->Flags & 0x4) { uint8_t *b = c->out.Buffer; c->out = o->OutVPicture; c->out.Buffer = b; }
    if (o->Flags & 0x8) c->out.Buffer = o->OutVPicture.Buffer;
    if (o->Flags & 0x10) c->roi = o->OutRoi;
    if (o->Flags & 0x20) { free(c->outText); c->outText = dup_wstr(o->OutText); }
    if (o->Flags & 0x40) c->outline = o->OutlineParams;
    if (o->Flags & 0x80) { free(c->liveText); c->liveText = dup_wstr(o->LiveStatParams.Text); c->liveColor = o->LiveStatParams.Color; }
    if (o->Flags & 0x100) {
        const VFisheye *f = &o->FisheyeOption;
        if (f->Flags & 0x1) c->fisheye.bEnable = f->bEnable;
        if (f->Flags & 0x2) c->fisheye.FOVCenter = f->FOVCenter;
        if (f->Flags & 0x4) c->fisheye.FOVRadius = f->FOVRadius;
        if (f->Flags & 0x8) c->fisheye.MountType = f->MountType;
        if (f->Flags & 0x10) c->fisheye.PresentType = f->PresentType;
        c->fisheye.Flags |= f->Flags;
    }
    if (o->Flags & 0x200) {
        VcaCtx *v = vca_ctx(o->VcaContext);
        if (o->VcaContext && !v) return ERR_HANDLE;
        if (c->vca && c->vca->owner == c) c->vca->owner = NULL;
        c->vca = v;
        if (v) v->owner = c;
    }
    return OK;
}

int VVTKRender_OneFrame(void *hContext, void *hDstWindow, int bClear)
{
    return render(render_ctx(hContext), hDstWindow, bClear, 0);
}

int VVTKRenderFisheye_OneFrame(void *hContext, void *hDstWindow, int bClear)
{
    return render(render_ctx(hContext), hDstWindow, bClear, 1);
}

int VVTKRenderFisheye_SetModelName(void *hContext, const char *name)
{
    RenderCtx *c = render_ctx(hContext);
    if (!c) return ERR_HANDLE;
    if (!name || !*name) return ERR_ARG;
    free(c->model);
    c->model = dup_str(name);
    return OK;
}

int VVTKRenderFisheye_SetPanTiltZoom(void *hContext, float pan, float tilt, float zoom)
{
    RenderCtx *c = render_ctx(hContext);
    if (!c) return ERR_HANDLE;
    set_ptz(c, pan, tilt, zoom);
    return OK;
}

int VVTKRenderFisheye_GetPanTiltZoom(void *hContext, float *pan, float *tilt, float *zoom)
{
    RenderCtx *c = render_ctx(hContext);
    if (!c) return ERR_HANDLE;
    if (!pan || !tilt || !zoom) return ERR_ARG;
    *pan = c->pan; *tilt = c->tilt; *zoom = c->zoom;
    return OK;
}

int VVTKRenderFisheye_InVPicturePointToPanTilt(void *hContext, int x, int y, float *pan, float *tilt)
{
    RenderCtx *c = render_ctx(hContext);
    if (!c) return ERR_HANDLE;
    if (!pan || !tilt) return ERR_ARG;
    point_to_pan_tilt(c, x, y, pan, tilt);
    return OK;
}

int VVTKRenderFisheye_OutRoiPointToInVPicturePoint(void *hContext, int xo, int yo, int *xi, int *yi)
{
    RenderCtx *c = render_ctx(hContext);
    if (!c) return ERR_HANDLE;
    if (!xi || !yi) return ERR_ARG;
    VRect d = display(c);
    double vx, vy, s;
    fe_view(c, &vx, &vy, &s);
    *xi = (int)lround(vx + (xo - d.x - d.w / 2.0) * s);
    *yi = (int)lround(vy + (yo - d.y - d.h / 2.0) * s);
    return OK;
}

int VVTKRenderFisheye_MouseClickEvent(void *hContext, int x, int y)
{
    RenderCtx *c = render_ctx(hContext);
    if (!c) return ERR_HANDLE;
    c->dragging = 1; c->lastX = x; c->lastY = y;
    return OK;
}

/* A drag moves the view centre against the mouse, as if the picture were pulled along. */
int VVTKRenderFisheye_MouseMoveEvent(void *hContext, int x, int y)
{
    RenderCtx *c = render_ctx(hContext);
    if (!c) return ERR_HANDLE;
    if (!c->dragging || (x == c->lastX && y == c->lastY)) return OK;
    double vx, vy, s;
    fe_view(c, &vx, &vy, &s);
    float pan, tilt;
    point_to_pan_tilt(c, vx - (x - c->lastX) * s, vy - (y - c->lastY) * s, &pan, &tilt);
    set_ptz(c, pan, tilt, c->zoom);
    c->lastX = x; c->lastY = y;
    return OK;
}

int VVTKRenderFisheye_MouseReleaseEvent(void *hContext, int x, int y)
{
    RenderCtx *c = render_ctx(hContext);
    if (!c) return ERR_HANDLE;
    VVTKRenderFisheye_MouseMoveEvent(hContext, x, y);
    c->dragging = 0;
    return OK;
}

/* One wheel notch (120) zooms by 10 %, within 1x..8x. */
int VVTKRenderFisheye_MouseWheelEvent(void *hContext, int x, int y, int wheel)
{
    RenderCtx *c = render_ctx(hContext);
    if (!c) return ERR_HANDLE;
    set_ptz(c, c->pan, c->tilt, c->zoom * pow(1.1, wheel / 120.0));
    return OK;
}

/* Joystick deflection: x and y move pan and tilt by a hundredth of a degree a unit, z zooms. */
int VVTKRenderFisheye_JoystickControl(void *hContext, int x, int y, int z)
{
    RenderCtx *c = render_ctx(hContext);
    if (!c) return ERR_HANDLE;
    set_ptz(c, c->pan + x / 100.0, c->tilt + y / 100.0, c->zoom * pow(1.1, z / 100.0));
    return OK;
}

/* ---- VCA overlay exports ---- */

int VVTKRenderVCA_Initial(void **phContext)
{
    if (!phContext) return ERR_ARG;
    VcaCtx *v = calloc(1, sizeof(VcaCtx));
    v->magic = MAGIC_VCA;
    *phContext = v;
    return OK;
}

int VVTKRenderVCA_Release(void **phContext)
{
    VcaCtx *v = phContext ? vca_ctx(*phContext) : NULL;
    if (!v) return ERR_HANDLE;
    if (v->owner && v->owner->vca == v) v->owner->vca = NULL;
    for (int i = 0; i < L_COUNT; i++) list_clear(&v->lists[i]);
    for (int i = 0; i < v->fieldObjectCount; i++) list_clear(&v->fieldObjects[i]);
    for (int i = 0; i < v->humanAttrCount; i++) free(v->humanAttrs[i].values);
    for (int i = 0; i < v->vehicleAttrCount; i++) free(v->vehicleAttrs[i].values);
    free(v->fieldObjects); free(v->humanAttrs); free(v->vehicleAttrs); free(v->activeCells);
    v->magic = 0;
    free(v);
    *phContext = NULL;
    return OK;
}

#define VCA_BEGIN(arr) \
    VcaCtx *v = vca_ctx(hContext); \
    if (!v) return ERR_HANDLE; \
    if (count && !(arr)) return ERR_ARG;

int VVTKRenderVCA_SetOption(void *hContext, const VcaOption *option)
{
    VcaCtx *v = vca_ctx(hContext);
    if (!v) return ERR_HANDLE;
    if (!option) return ERR_ARG;
    v->option = *option;
    return OK;
}

static int set_polygons(void *hContext, int list, uint32_t count, const VcaPolygon *rules)
{
    VCA_BEGIN(rules)
    Shape *s = list_reset(&v->lists[list], count);
    for (uint32_t i = 0; i < count; i++) shape_set(&s[i], NULL, 0, 1, rules[i].Count, rules[i].Points);
    return OK;
}

int VVTKRenderVCA_SetMotionDetectionAlert(void *hContext, uint32_t count, const VcaPolygon *rules)
{
    return set_polygons(hContext, L_MOTION, count, rules);
}

int VVTKRenderVCA_SetExclusiveArea(void *hContext, uint32_t count, const VcaPolygon *rules)
{
    return set_polygons(hContext, L_EXCLUSIVE, count, rules);
}

int VVTKRenderVCA_SetMissingObject(void *hContext, uint32_t count, const VcaPolygon *objects)
{
    return set_polygons(hContext, L_MISSING, count, objects);
}

int VVTKRenderVCA_SetLineDetection(void *hContext, uint32_t count, const VcaLine *rules)
{
    VCA_BEGIN(rules)
    Shape *s = list_reset(&v->lists[L_LINE], count);
    for (uint32_t i = 0; i < count; i++) {
        shape_set(&s[i], rules[i].RuleName, rules[i].Triggered, 0, 3, rules[i].Points);
        s[i].text = dup_str(rules[i].DirectionText);
    }
    return OK;
}

int VVTKRenderVCA_SetFieldDetection(void *hContext, uint32_t count, const VcaField *rules)
{
    VCA_BEGIN(rules)
    Shape *s = list_reset(&v->lists[L_FIELD], count);
    for (uint32_t i = 0; i < count; i++) {
        shape_set(&s[i], rules[i].RuleName, rules[i].Triggered, 1, rules[i].Count, rules[i].Points);
        s[i].lineType = rules[i].LineType;
    }
    return OK;
}

int VVTKRenderVCA_SetFieldDetectionObjects(void *hContext, uint32_t fieldIndex, uint32_t count, const VcaPolygon *objects)
{
    VCA_BEGIN(objects)
    if ((int)fieldIndex >= v->lists[L_FIELD].n) return ERR_ARG;
    if ((int)fieldIndex >= v->fieldObjectCount) {
        v->fieldObjects = realloc(v->fieldObjects, sizeof(ShapeList) * (fieldIndex + 1));
        memset(v->fieldObjects + v->fieldObjectCount, 0, sizeof(ShapeList) * (fieldIndex + 1 - v->fieldObjectCount));
        v->fieldObjectCount = fieldIndex + 1;
    }
    Shape *s = list_reset(&v->fieldObjects[fieldIndex], count);
    for (uint32_t i = 0; i < count; i++) shape_set(&s[i], NULL, 1, 1, objects[i].Count, objects[i].Points);
    return OK;
}

int VVTKRenderVCA_SetCounting(void *hContext, uint32_t count, const VcaCounting *rules)
{
    VCA_BEGIN(rules)
    Shape *s = list_reset(&v->lists[L_COUNTING], count);
    for (uint32_t i = 0; i < count; i++) {
        shape_set(&s[i], rules[i].RuleName, rules[i].Triggered, 0, 3, rules[i].Points);
        s[i].a = rules[i].TotalIn; s[i].b = rules[i].TotalOut;
    }
    return OK;
}

int VVTKRenderVCA_SetFlowPathCounting(void *hContext, uint32_t count, const VcaFlowPath *rules)
{
    VCA_BEGIN(rules)
    Shape *s = list_reset(&v->lists[L_FLOWPATH], count);
    for (uint32_t i = 0; i < count; i++) {
        shape_set(&s[i], rules[i].RuleName, rules[i].Triggered, 0, 14, rules[i].Points);
        s[i].a = rules[i].TotalIn; s[i].b = rules[i].TotalOut;
    }
    return OK;
}

int VVTKRenderVCA_SetSummary(void *hContext, const VcaSummary *summary)
{
    VcaCtx *v = vca_ctx(hContext);
    if (!v) return ERR_HANDLE;
    if (!summary) return ERR_ARG;
    v->summary = *summary;
    return OK;
}

/* Tracking shapes keep their loitering flag in Shape.a (drawn in the triggered colour). */
int VVTKRenderVCA_SetBoundingBox(void *hContext, uint32_t count, const VcaBox *boxes)
{
    VCA_BEGIN(boxes)
    Shape *s = list_reset(&v->lists[L_BOX], count);
    for (uint32_t i = 0; i < count; i++) {
        const VcaBox *b = &boxes[i];
        VPointF pts[4] = {{b->Left, b->Top}, {b->Right, b->Top}, {b->Right, b->Bottom}, {b->Left, b->Bottom}};
        shape_set(&s[i], NULL, 0, 1, 4, pts);
        s[i].id = b->ID; s[i].a = b->Loitering;
    }
    return OK;
}

int VVTKRenderVCA_SetHuman(void *hContext, uint32_t count, const VcaHuman *humans)
{
    VCA_BEGIN(humans)
    Shape *s = list_reset(&v->lists[L_HUMAN], count);
    for (uint32_t i = 0; i < count; i++) {
        const VcaHuman *h = &humans[i];
        /* A 3D box is drawn as its bottom and top rectangles joined corner to corner; a 2D block as
         * its first four points. */
        VPointF pts[16];
        int n = 4;
        memcpy(pts, h->Points, sizeof(VPointF) * 4);
        if (!h->Is2DBlockStyle) {
            const int path[] = {0, 4, 5, 1, 5, 6, 2, 6, 7, 3, 7, 4};
            for (int k = 0; k < 12; k++) pts[4 + k] = h->Points[path[k]];
            n = 16;
        }
        shape_set(&s[i], NULL, 0, 1, n, pts);
        s[i].id = h->ID; s[i].a = h->Loitering; s[i].b = h->Speed; s[i].lineType = h->Height;
    }
    return OK;
}

static int set_attribute(VcaCtx *v, int humans, uint32_t index, const VcaAttribute *a)
{
    int *n = humans ? &v->humanAttrCount : &v->vehicleAttrCount;
    IntList **l = humans ? &v->humanAttrs : &v->vehicleAttrs;
    if (!a || (a->DurationCount && !a->Durations) || a->DurationCount < 0) return ERR_ARG;
    if ((int)index >= v->lists[humans ? L_HUMAN : L_VEHICLE].n) return ERR_ARG;
    if ((int)index >= *n) {
        *l = realloc(*l, sizeof(IntList) * (index + 1));
        memset(*l + *n, 0, sizeof(IntList) * (index + 1 - *n));
        *n = index + 1;
    }
    IntList *d = &(*l)[index];
    free(d->values);
    d->n = a->DurationCount;
    d->values = d->n ? malloc(sizeof(int32_t) * d->n) : NULL;
    if (d->n) memcpy(d->values, a->Durations, sizeof(int32_t) * d->n);
    return OK;
}

int VVTKRenderVCA_SetHumanAttribute(void *hContext, uint32_t index, const VcaAttribute *attribute)
{
    VcaCtx *v = vca_ctx(hContext);
    return v ? set_attribute(v, 1, index, attribute) : ERR_HANDLE;
}

int VVTKRenderVCA_SetVehicleAttribute(void *hContext, uint32_t index, const VcaAttribute *attribute)
{
    VcaCtx *v = vca_ctx(hContext);
    return v ? set_attribute(v, 0, index, attribute) : ERR_HANDLE;
}

int VVTKRenderVCA_SetFace(void *hContext, uint32_t count, const VcaFace *faces)
{
    VCA_BEGIN(faces)
    Shape *s = list_reset(&v->lists[L_FACE], count);
    for (uint32_t i = 0; i < count; i++) {
        const VcaFace *f = &faces[i];
        VPointF pts[4] = {{f->X, f->Y}, {f->X + f->Width, f->Y}, {f->X + f->Width, f->Y + f->Height}, {f->X, f->Y + f->Height}};
        shape_set(&s[i], NULL, 0, 1, 4, pts);
    }
    return OK;
}

int VVTKRenderVCA_SetVehicle(void *hContext, uint32_t count, const VcaVehicle *vehicles)
{
    VCA_BEGIN(vehicles)
    Shape *s = list_reset(&v->lists[L_VEHICLE], count);
    for (uint32_t i = 0; i < count; i++) shape_set(&s[i], NULL, 0, 1, 4, vehicles[i].Points);
    return OK;
}

int VVTKRenderVCA_SetCellMotion(void *hContext, const VcaCellMotion *cellMotion)
{
    VcaCtx *v = vca_ctx(hContext);
    if (!v) return ERR_HANDLE;
    if (!cellMotion) return ERR_ARG;
    free(v->activeCells);
    v->activeCells = dup_str(cellMotion->ActiveCells);
    v->layoutW = cellMotion->LayoutWidth;
    v->layoutH = cellMotion->LayoutHeight;
    return OK;
}

int VVTKRenderVCA_SetOutputSize(void *hContext, VSize outputSize)
{
    VcaCtx *v = vca_ctx(hContext);
    if (!v) return ERR_HANDLE;
    if (outputSize.w <= 0 || outputSize.h <= 0) return ERR_ARG;
    v->outputSize = outputSize;
    return OK;
}

/* The overlay bitmap needs an output size first. */
int VVTKRenderVCA_UpdateBitmap(void *hContext)
{
    VcaCtx *v = vca_ctx(hContext);
    if (!v) return ERR_HANDLE;
    if (v->outputSize.w <= 0) return ERR_ARG;
    v->bitmapUpdates++;
    return OK;
}

/* ---- input exports (no joystick device here: the state reads as centred) ---- */

int VVTKInput_Initial(void **phContext, uint32_t version)
{
    if (!phContext) return ERR_ARG;
    if (version != INPUT_VERSION) return ERR_VERSION;
    InputCtx *c = calloc(1, sizeof(InputCtx));
    c->magic = MAGIC_INPUT;
    *phContext = c;
    return OK;
}

int VVTKInput_Release(void **phContext)
{
    InputCtx *c = phContext ? *phContext : NULL;
    if (!c || c->magic != MAGIC_INPUT) return ERR_HANDLE;
    c->magic = 0;
    free(c);
    *phContext = NULL;
    return OK;
}

int VVTKInput_GetJoystickState(void *hContext, JoystickState *state)
{
    InputCtx *c = hContext;
    if (!c || c->magic != MAGIC_INPUT) return ERR_HANDLE;
    if (!state) return ERR_ARG;
    memset(state, 0, sizeof(*state));
    return OK;
}
