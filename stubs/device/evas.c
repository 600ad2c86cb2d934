/*
 * Stand-in for the printer's Evas renderer (/system/usr/lib/libevas.so), for running the GUI
 * library off the printer. It keeps the objects a canvas creates; a render fills the visible
 * rectangles into the pixel buffer (the "buffer" method) and writes that frame's visible text
 * objects, in layer then top-to-bottom order, to $EVAS_SCREEN (default /tmp/screen.txt), one line
 * each: "layer=L x=X y=Y color=#RRGGBB text". Text is measured from font size and character count.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { METHOD_BUFFER = 1, METHOD_FB = 2 };
enum { OBJ_RECT, OBJ_TEXT };

typedef struct {
    int magic, depth_type;
    void *dest_buffer;
    int dest_buffer_row_bytes, alpha_threshold, color_key_r, color_key_g, color_key_b;
    void *new_update_region, *free_update_region;
} BufferInfo;

typedef struct Evas Evas;

typedef struct Obj {
    Evas *evas;
    int type, x, y, w, h, r, g, b, a, layer, visible;
    char *text;
    int font_size;
    struct Obj *next;
} Obj;

struct Evas {
    int method, w, h;
    BufferInfo info;
    Obj *objects;
};

typedef struct { int size; } Font;

void evas_init(void) {}

Evas *evas_new(void) { return calloc(1, sizeof(Evas)); }

void evas_free(Evas *e) {
    if (!e) return;
    while (e->objects) {
        Obj *o = e->objects;
        e->objects = o->next;
        free(o->text);
        free(o);
    }
    free(e);
}

int evas_render_method_lookup(const char *name) {
    if (!name) return 0;
    if (!strcmp(name, "buffer")) return METHOD_BUFFER;
    if (!strcmp(name, "fb")) return METHOD_FB;
    return 0;
}

void evas_output_method_set(Evas *e, int method) { e->method = method; }
void evas_output_size_set(Evas *e, int w, int h) { e->w = w; e->h = h; }
void evas_output_viewport_set(Evas *e, int x, int y, int w, int h) { (void)e; (void)x; (void)y; (void)w; (void)h; }
BufferInfo *evas_engine_info_get(Evas *e) { return &e->info; }
void evas_engine_info_set(Evas *e, BufferInfo *info) { if (info != &e->info) e->info = *info; }
void evas_damage_rectangle_add(Evas *e, int x, int y, int w, int h) { (void)e; (void)x; (void)y; (void)w; (void)h; }

static Obj *add_object(Evas *e, int type) {
    Obj *o = calloc(1, sizeof(Obj));
    o->evas = e;
    o->type = type;
    o->r = o->g = o->b = o->a = 255;
    o->next = e->objects;
    e->objects = o;
    return o;
}

Obj *evas_object_rectangle_add(Evas *e) { return add_object(e, OBJ_RECT); }
Obj *evas_object_text_add(Evas *e) { return add_object(e, OBJ_TEXT); }

void evas_object_del(Obj *o) {
    Obj **p = &o->evas->objects;
    while (*p && *p != o) p = &(*p)->next;
    if (*p) *p = o->next;
    free(o->text);
    free(o);
}

void evas_object_move(Obj *o, int x, int y) { o->x = x; o->y = y; }
void evas_object_resize(Obj *o, int w, int h) { o->w = w; o->h = h; }
void evas_object_color_set(Obj *o, int r, int g, int b, int a) { o->r = r; o->g = g; o->b = b; o->a = a; }
void evas_object_color_get(Obj *o, int *r, int *g, int *b, int *a) { *r = o->r; *g = o->g; *b = o->b; *a = o->a; }
void evas_object_layer_set(Obj *o, int layer) { o->layer = layer; }
int evas_object_layer_get(Obj *o) { return o->layer; }
void evas_object_show(Obj *o) { o->visible = 1; }
void evas_object_hide(Obj *o) { o->visible = 0; }
unsigned char evas_object_visible_get(Obj *o) { return (unsigned char)o->visible; }

void evas_object_text_text_set(Obj *o, const char *text) {
    free(o->text);
    o->text = strdup(text ? text : "");
}

void evas_object_text_font_set(Obj *o, const char *font, int size) { (void)font; o->font_size = size; }

Font *evas_imaging_font_load(const char *file, const char *key, int size) {
    (void)file; (void)key;
    Font *f = malloc(sizeof(Font));
    f->size = size;
    return f;
}

static int utf8_length(const char *s) {
    int n = 0;
    for (; s && *s; s++)
        if ((*s & 0xC0) != 0x80) n++;
    return n;
}

/* A character is 3/5 of the font size wide; a line is twice the font size high. */
void evas_imaging_font_string_size_query(Font *f, const char *text, int *w, int *h) {
    *w = utf8_length(text) * f->size * 3 / 5;
    *h = f->size * 2;
}

static int by_layer_then_position(const void *pa, const void *pb) {
    const Obj *a = *(Obj *const *)pa, *b = *(Obj *const *)pb;
    if (a->layer != b->layer) return a->layer - b->layer;
    if (a->y != b->y) return a->y - b->y;
    return a->x - b->x;
}

static void fill(Evas *e, const Obj *o) {
    unsigned int *pixels = e->info.dest_buffer;
    int row = e->info.dest_buffer_row_bytes / 4;
    unsigned int argb = (unsigned)o->a << 24 | (unsigned)o->r << 16 | (unsigned)o->g << 8 | (unsigned)o->b;
    for (int y = o->y < 0 ? 0 : o->y; y < o->y + o->h && y < e->h; y++)
        for (int x = o->x < 0 ? 0 : o->x; x < o->x + o->w && x < e->w && x < row; x++)
            pixels[y * row + x] = argb;
}

void *evas_render_updates(Evas *e) {
    int n = 0;
    for (Obj *o = e->objects; o; o = o->next) n++;
    Obj **sorted = malloc(sizeof(Obj *) * (n ? n : 1));
    n = 0;
    for (Obj *o = e->objects; o; o = o->next) sorted[n++] = o;
    qsort(sorted, n, sizeof(Obj *), by_layer_then_position);

    const char *screen = getenv("EVAS_SCREEN");
    if (!screen || !*screen) screen = "/tmp/screen.txt";
    char tmp[4096];
    snprintf(tmp, sizeof tmp, "%s.tmp", screen);
    FILE *out = fopen(tmp, "w");
    for (int i = 0; i < n; i++) {
        Obj *o = sorted[i];
        if (!o->visible) continue;
        if (o->type == OBJ_RECT && e->method == METHOD_BUFFER && e->info.dest_buffer) fill(e, o);
        if (o->type == OBJ_TEXT && out)
            fprintf(out, "layer=%d x=%d y=%d color=#%02X%02X%02X %s\n", o->layer, o->x, o->y, o->r & 255, o->g & 255, o->b & 255, o->text ? o->text : "");
    }
    if (out) {
        fclose(out);
        rename(tmp, screen);
    }
    free(sorted);
    return e;
}

void evas_render_updates_free(void *updates) { (void)updates; }
