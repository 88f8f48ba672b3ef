/* Stand-in for user32's CallNextHookEx, built with gcc into libuser32.so, where Mono finds "user32.dll".
   Only Windows has a hook chain: this process installs no other hook, so there is no next hook and it returns 0. */
#include <stdint.h>

intptr_t CallNextHookEx(void *hhk, int nCode, intptr_t wParam, intptr_t lParam)
{
    return 0;
}
