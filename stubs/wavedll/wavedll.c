/*
 * Stand-in for wavedll.dll, the Blast agent's native status library, and for kernel32's
 * SetDllDirectory, which Horizon.WaveLib.Net imports. It is not the agent's library: it holds no
 * session of its own, and returns only what a test has seeded with WaveDll_SeedStatus.
 * Built by the test project (tests/Horizon.Tests.csproj) as libwavedll.so; the dllmap entries of
 * Horizon.WaveLib.Net.dll.config send both imports here under Mono.
 */
#include <stdlib.h>
#include <string.h>

#define TRUE 1
#define FALSE 0
#define MAX_COMPONENTS 64

typedef struct
{
    int componentId;
    int size;
    void *data;
} SeededStatus;

static SeededStatus seeded[MAX_COMPONENTS];
static int seededCount;
static int waveSession;

static SeededStatus *FindStatus(int componentId)
{
    int i;
    for (i = 0; i < seededCount; i++)
    {
        if (seeded[i].componentId == componentId)
        {
            return &seeded[i];
        }
    }
    return NULL;
}

/* Test only: stores a copy of one component's status; a size of 0 removes it. */
int WaveDll_SeedStatus(int componentId, const void *data, int size)
{
    SeededStatus *status = FindStatus(componentId);
    if (status == NULL)
    {
        if (seededCount == MAX_COMPONENTS)
        {
            return FALSE;
        }
        status = &seeded[seededCount++];
        status->componentId = componentId;
        status->data = NULL;
    }

    free(status->data);
    status->data = NULL;
    status->size = 0;
    if (size > 0)
    {
        status->data = malloc((size_t)size);
        memcpy(status->data, data, (size_t)size);
        status->size = size;
    }
    return TRUE;
}

int WaveDll_InitLog(const void *logName, const void *logDir)
{
    return logName != NULL ? TRUE : FALSE;
}

void *WaveDll_Init(void)
{
    return &waveSession;
}

int WaveDll_Exit(void *waveHandle)
{
    return waveHandle == &waveSession ? TRUE : FALSE;
}

/* Copies out what was seeded for the component; fails when nothing was or the size differs. */
int WaveDll_GetStatus(void *waveHandle, int componentId, void *buffer, int *size)
{
    SeededStatus *status = FindStatus(componentId);
    if (waveHandle != &waveSession || status == NULL || status->size == 0 || *size != status->size)
    {
        return FALSE;
    }
    memcpy(buffer, status->data, (size_t)status->size);
    return TRUE;
}

int WaveDll_GetData(void *waveHandle, int componentId, void *buffer, int *size)
{
    return WaveDll_GetStatus(waveHandle, componentId, buffer, size);
}

int SetDllDirectory(const void *pathName)
{
    return pathName != NULL ? TRUE : FALSE;
}
