/*
 * Stand-in for qx3dlib, the native library LogManagerInterface imports: its log manager only.
 * Each agent handle keeps a category and an output file, and every printed line is written there
 * as "[LEVEL][category] text". Stop closes an agent's file; Destroy stops and frees every agent,
 * and a handle it freed is ignored afterwards.
 */
#include <pthread.h>
#include <stdbool.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct LogAgent
{
    char catagory[128];
    FILE *out;
    bool syn;
    struct LogAgent *next;
} LogAgent;

static const char *level_names[] = { "CRITICAL", "ERROR", "MAINTANCE", "WARNING", "INFO", "DEBUG" };
static LogAgent *agents = NULL;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static const char *level_name(int log_level)
{
    return log_level >= 0 && log_level < 6 ? level_names[log_level] : "UNKNOWN";
}

static bool known(LogAgent *agent)
{
    for (LogAgent *a = agents; a != NULL; a = a->next)
    {
        if (a == agent)
        {
            return true;
        }
    }
    return false;
}

static void close_agent(LogAgent *agent)
{
    if (agent->out != NULL)
    {
        fclose(agent->out);
        agent->out = NULL;
    }
}

static int write_line(LogAgent *agent, int log_level, const char *catagory, const char *text, int len)
{
    int written = -1;
    pthread_mutex_lock(&lock);
    if (known(agent) && agent->out != NULL)
    {
        fprintf(agent->out, "[%s][%s] %.*s\n", level_name(log_level), catagory != NULL ? catagory : agent->catagory, len, text);
        if (agent->syn)
        {
            fflush(agent->out);
        }
        written = len;
    }
    pthread_mutex_unlock(&lock);
    return written;
}

LogAgent *LogManager_NewLogAgent(void)
{
    LogAgent *agent = calloc(1, sizeof(LogAgent));
    pthread_mutex_lock(&lock);
    agent->next = agents;
    agents = agent;
    pthread_mutex_unlock(&lock);
    return agent;
}

int LogManager_Init(LogAgent *agent)
{
    int result = -1;
    pthread_mutex_lock(&lock);
    if (known(agent))
    {
        close_agent(agent);
        agent->catagory[0] = '\0';
        result = 0;
    }
    pthread_mutex_unlock(&lock);
    return result;
}

int LogManager_SetCatagory(LogAgent *agent, const char *catagory, const char *output, bool syn, bool old_file_save)
{
    int result = -1;
    pthread_mutex_lock(&lock);
    if (known(agent) && catagory != NULL && output != NULL)
    {
        close_agent(agent);
        snprintf(agent->catagory, sizeof(agent->catagory), "%s", catagory);
        agent->syn = syn;
        agent->out = fopen(output, old_file_save ? "a" : "w");
        result = agent->out != NULL ? 0 : -1;
    }
    pthread_mutex_unlock(&lock);
    return result;
}

int LogManager_Stop(LogAgent *agent)
{
    int result = -1;
    pthread_mutex_lock(&lock);
    if (known(agent))
    {
        close_agent(agent);
        result = 0;
    }
    pthread_mutex_unlock(&lock);
    return result;
}

int LogManager_Destroy(void)
{
    pthread_mutex_lock(&lock);
    while (agents != NULL)
    {
        LogAgent *next = agents->next;
        close_agent(agents);
        free(agents);
        agents = next;
    }
    pthread_mutex_unlock(&lock);
    return 0;
}

int LogManager_print2(LogAgent *agent, int log_level, const char *str, int len)
{
    if (str == NULL)
    {
        return -1;
    }
    return write_line(agent, log_level, NULL, str, len > 0 ? len : (int)strlen(str));
}

int LogManager_print3(LogAgent *agent, int log_level, int log_catagory, const char *bstr, int len)
{
    char catagory[16];
    snprintf(catagory, sizeof(catagory), "%d", log_catagory);
    return bstr != NULL ? write_line(agent, log_level, catagory, bstr, len) : -1;
}

int LogManager_printf2(LogAgent *agent, int log_level, const char *fmt, int len)
{
    return LogManager_print2(agent, log_level, fmt, len);
}
