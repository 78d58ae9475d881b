/* A small native stand-in for the App Store bridge that iOSAppPurchase reaches through
 * DllImport("__Internal"). There is no store here: every product the game asks for is offered,
 * and a purchase is unpaid, answered after the store dialog's pause, unless a test's own call to
 * store_set_paid has set the stand-in paid. Answers go back through UnitySendMessage to the
 * IAPManager object, as a native plug-in's do. */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef void (*send_message_fn)(const char *object, const char *method, const char *message);

static send_message_fn UnitySendMessage;
static int paid;
static int receipts;

void store_set_send_message(send_message_fn send) { UnitySendMessage = send; }

void store_set_paid(int value) { paid = value; }

/* ids come joined by colons; each is offered back as "id:price:title:description", joined by "##". */
void _Init(const char *message)
{
    char *ids = strdup(message), *reply = malloc(strlen(message) * 3 + 64), *save = NULL;
    reply[0] = '\0';
    for (char *id = strtok_r(ids, ":", &save); id; id = strtok_r(NULL, ":", &save))
    {
        const char *title = strrchr(id, '.') ? strrchr(id, '.') + 1 : id;
        sprintf(reply + strlen(reply), "%s%s:0.99:%s:%s", reply[0] ? "##" : "", id, title, title);
    }
    UnitySendMessage("IAPManager", "InitializationComplete", reply);
    free(ids);
    free(reply);
}

void _Restore(void) { }

static void *answer(void *id)
{
    char reply[512];
    sleep(1);
    if (paid)
        snprintf(reply, sizeof reply, "%s:receipt%d", (char *)id, ++receipts);
    else
        snprintf(reply, sizeof reply, "Error:payment not made for %s", (char *)id);
    UnitySendMessage("IAPManager", "PurchaseComplete", reply);
    free(id);
    return NULL;
}

void _Buy(const char *message)
{
    pthread_t thread;
    pthread_create(&thread, NULL, answer, strdup(message));
    pthread_detach(thread);
}
