/* Stand-in for the Windows API calls that Program.Main makes at start (kernel32.dll, Shcore.dll),
   mapped to this library by the dllmaps in pdfMachineMerge.exe.config. */
#include <stdint.h>

#define IMAGE_FILE_MACHINE_UNKNOWN 0
#define IMAGE_FILE_MACHINE_I386 0x014c
#define IMAGE_FILE_MACHINE_AMD64 0x8664
#define IMAGE_FILE_MACHINE_ARM64 0xAA64

/* Not under WOW64; the native machine is this machine's own architecture. */
int IsWow64Process2(void *process, uint16_t *processMachine, uint16_t *nativeMachine)
{
    *processMachine = IMAGE_FILE_MACHINE_UNKNOWN;
#if defined(__aarch64__)
    *nativeMachine = IMAGE_FILE_MACHINE_ARM64;
#elif defined(__x86_64__)
    *nativeMachine = IMAGE_FILE_MACHINE_AMD64;
#else
    *nativeMachine = IMAGE_FILE_MACHINE_I386;
#endif
    return 1;
}

/* S_OK: there is no per-monitor DPI setting to change here. */
int SetProcessDpiAwareness(int value)
{
    return 0;
}
