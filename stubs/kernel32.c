/*
 * Stand-in for the Windows kernel32 call SetThreadExecutionState, which Mono on Linux does not have.
 * It keeps each thread's execution state and returns the previous one. A call with ES_CONTINUOUS set
 * makes its flags the state that lasts until the next such call; ES_CONTINUOUS alone clears an
 * earlier request. Nothing here keeps a real machine awake.
 * Build: gcc -shared -fPIC -o stubs/libkernel32.so stubs/kernel32.c, loaded with LD_PRELOAD.
 */
#define ES_CONTINUOUS 0x80000000u

static __thread unsigned int state = ES_CONTINUOUS;

unsigned int SetThreadExecutionState(unsigned int flags)
{
    unsigned int previous = state;
    if (flags & ES_CONTINUOUS)
        state = flags;
    return previous;
}
