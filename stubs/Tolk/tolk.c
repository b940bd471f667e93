/* Stand-in for Tolk, the screen-reader library the mod speaks through: it "speaks" by printing each
 * Tolk_Output text as one UTF-8 line on standard output. Built with `cc -shared -fPIC -o Tolk.dll`.
 * Signatures as src/Tolk.cs declares them: C# bool marshals as a 4-byte int, strings are UTF-16. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

static int loaded = 0;
static const uint16_t reader_name[] = { 'T', 'o', 'l', 'k', ' ', 's', 't', 'a', 'n', 'd', '-', 'i', 'n', 0 };

void Tolk_Load(void) { loaded = 1; }
void Tolk_Unload(void) { loaded = 0; }
int Tolk_IsLoaded(void) { return loaded; }
int Tolk_HasSpeech(void) { return loaded; }
int Tolk_Silence(void) { return loaded; }
const uint16_t *Tolk_DetectScreenReader(void) { return loaded ? reader_name : NULL; }

/* Prints the UTF-16 text as one UTF-8 line; line breaks inside the text become spaces. */
int Tolk_Output(const uint16_t *text, int interrupt)
{
    (void)interrupt;
    if (!loaded || text == NULL) return 0;
    size_t n = 0;
    while (text[n]) n++;
    char *out = malloc(n * 3 + 2), *p = out;
    if (out == NULL) return 0;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = text[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && text[i + 1] >= 0xDC00 && text[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (text[++i] - 0xDC00);
        else if (c >= 0xD800 && c < 0xE000)
            c = 0xFFFD;
        if (c == '\n' || c == '\r') c = ' ';
        if (c < 0x80) *p++ = (char)c;
        else if (c < 0x800) { *p++ = (char)(0xC0 | c >> 6); *p++ = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { *p++ = (char)(0xE0 | c >> 12); *p++ = (char)(0x80 | (c >> 6 & 0x3F)); *p++ = (char)(0x80 | (c & 0x3F)); }
        else { *p++ = (char)(0xF0 | c >> 18); *p++ = (char)(0x80 | (c >> 12 & 0x3F)); *p++ = (char)(0x80 | (c >> 6 & 0x3F)); *p++ = (char)(0x80 | (c & 0x3F)); }
    }
    *p++ = '\n';
    fwrite(out, 1, (size_t)(p - out), stdout);
    fflush(stdout);
    free(out);
    return 1;
}
