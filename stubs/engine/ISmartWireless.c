/*
 * Stand-in for the native wireless-repair engine (x64\ISmartWireless.dll, x86\ISmartWireless.dll),
 * which works on the machine's wireless hardware. It has only the six exports that the add-in
 * declares and repairs nothing: a manual repair reports the "type:value" pairs that the
 * environment variable SMARTWIRELESS_REPORTS lists (separated by spaces), or, unset, each step 1 to
 * 6 as running (1) and then as passed (2). Type 7 is the repair-count report.
 */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef void (*report_callback)(int type, int value);
typedef void (*log_callback)(const char *log);

static report_callback report;
static log_callback log_line;
static int auto_repair;
static int repair_count;

static void log_number(const char *format, int number)
{
    char line[64];
    if (log_line) {
        snprintf(line, sizeof line, format, number);
        log_line(line);
    }
}

static void send_report(int type, int value)
{
    usleep(200 * 1000);
    if (type == 7)
        repair_count = value;
    if (report)
        report(type, value);
}

static void *manual_repair(void *reports)
{
    char *rest = reports, *pair;
    int type, value, step;
    if (!reports) {
        for (step = 1; step <= 6; step++) {
            send_report(step, 1);
            send_report(step, 2);
        }
        return NULL;
    }
    while ((pair = strtok_r(rest, " ", &rest)) != NULL)
        if (sscanf(pair, "%d:%d", &type, &value) == 2)
            send_report(type, value);
    free(reports);
    return NULL;
}

int SWRegisterCallback(report_callback callback) { report = callback; return 0; }

int SWRegisterLogCallback(log_callback callback) { log_line = callback; return 0; }

int SWSetAutoRepair(int status)
{
    auto_repair = status;
    log_number("auto repair %d", status);
    return 0;
}

int SWGetRepairStatus(int *status, int *count)
{
    *status = auto_repair;
    *count = repair_count;
    return 0;
}

int SWStartManualRepair(void)
{
    const char *reports = getenv("SMARTWIRELESS_REPORTS");
    pthread_t thread;
    if (pthread_create(&thread, NULL, manual_repair, reports ? strdup(reports) : NULL) == 0)
        pthread_detach(thread);
    return 0;
}

int SWUnDoRepair(int step, int val)
{
    (void)val;
    log_number("undo step %d", step);
    return 0;
}
