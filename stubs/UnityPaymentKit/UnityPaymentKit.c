/* Stand-in for the native UnityPaymentKit plug-in and the store behind it.
 * It answers each call at once through the engine's UnitySendMessage, handing results
 * as malloc'd blocks (Header, Meta, Contents) that PaymentKit's Allocator reads and frees.
 * The store answers unpaid; only a test's own call (PaymentKitTest_openStore) sets it paid. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef void (*SendMessageFn)(const char *objectName, const char *methodName, const char *message);

typedef struct {
  void **dataBlock;
  uint32_t headerSize, metaSize, contentSize, contentCount, dataBlockCount;
  char reserved[4];
} Header;

typedef struct { char reserved[8]; } MetaProduct;
typedef struct { char *id, *localizedTitle, *localizedDescription, *localizedPrice, *currency; double price; } Product;
typedef struct { char *iOSStoreReceipt; int iOSDeprecatedReceipt; char reserved[4]; } MetaPurchase;
typedef struct { char *orderId, *productId, *data, *androidSignature; } Purchase;

static SendMessageFn sendMessage;
static char listenerName[256];

/* The engine hands its UnitySendMessage here once */
void UnityStub_setSendMessage(SendMessageFn fn) { sendMessage = fn; }

static void send(const char *method, const char *message) {
  if (sendMessage && listenerName[0]) sendMessage(listenerName, method, message);
}

/* One block: Header, Meta, then count contents; strings are listed in dataBlock */
static Header *block_new(uint32_t metaSize, uint32_t contentSize, uint32_t count, uint32_t strings) {
  Header *h = calloc(1, sizeof(Header) + metaSize + (size_t)contentSize * count);
  h->dataBlock = calloc(strings + 1, sizeof(void *));
  h->headerSize = sizeof(Header);
  h->metaSize = metaSize;
  h->contentSize = contentSize;
  h->contentCount = count;
  return h;
}

static char *block_str(Header *h, const char *s) {
  return h->dataBlock[h->dataBlockCount++] = strdup(s);
}

#define CONTENTS(h) ((void *)((char *)(h) + (h)->headerSize + (h)->metaSize))

/* The message is the block's address in hex */
static void block_send(const char *method, Header *h) {
  char message[32];
  snprintf(message, sizeof message, "%lx", (unsigned long)(uintptr_t)h);
  send(method, message);
}

/* The store */
static const struct { const char *id, *title, *description, *currency; double price; } catalogue[] = {
  {"coin100", "100 Coins", "A bag of 100 coins", "JPY", 120},
  {"coin500", "500 Coins", "A chest of 500 coins", "JPY", 480},
  {"coin1200", "1200 Coins", "A vault of 1200 coins", "JPY", 1000},
};
#define CATALOGUE_SIZE (int)(sizeof catalogue / sizeof catalogue[0])
#define MAX_ORDERS 256

static struct { char orderId[16]; int product, consumed; } orders[MAX_ORDERS];
static int orderCount, firstOrder, paid;

static int find_product(const char *id) {
  for (int i = 0; i < CATALOGUE_SIZE; i++) {
    if (id && strcmp(catalogue[i].id, id) == 0) return i;
  }
  return -1;
}

static int owned_order(int product) {
  for (int i = firstOrder; i < orderCount; i++) {
    if (orders[i].product == product && !orders[i].consumed) return i;
  }
  return -1;
}

/* Tests only: a store of their own, paid or not, with none of the earlier orders */
void PaymentKitTest_openStore(int isPaid) {
  paid = isPaid;
  firstOrder = orderCount;
}

void PaymentKit_setEventListenerName(const char *name) {
  snprintf(listenerName, sizeof listenerName, "%s", name ? name : "");
}

void PaymentKit_initAndroid(const char *publicKey) {
  if (publicKey && publicKey[0]) send("__PaymentKit__OnSetupSucceeded", "billing set up");
  else send("__PaymentKit__OnSetupFailed", "empty public key");
}

void PaymentKit_requestProductDetails(const char **productIds, int length) {
  char message[300];
  for (int i = 0; i < length; i++) {
    if (find_product(productIds[i]) < 0) {
      snprintf(message, sizeof message, "unknown product: %s", productIds[i]);
      send("__PaymentKit__OnQueryInventoryFailed", message);
      return;
    }
  }
  Header *h = block_new(sizeof(MetaProduct), sizeof(Product), length, 5 * length);
  Product *products = CONTENTS(h);
  for (int i = 0; i < length; i++) {
    int c = find_product(productIds[i]);
    snprintf(message, sizeof message, "%s %g", catalogue[c].currency, catalogue[c].price);
    products[i].id = block_str(h, catalogue[c].id);
    products[i].localizedTitle = block_str(h, catalogue[c].title);
    products[i].localizedDescription = block_str(h, catalogue[c].description);
    products[i].localizedPrice = block_str(h, message);
    products[i].currency = block_str(h, catalogue[c].currency);
    products[i].price = catalogue[c].price;
  }
  block_send("__PaymentKit__OnUpdateProductDetails", h);
}

/* Sends the given orders as one OnPurchaseSucceeded block */
static void send_purchases(const int *list, int count) {
  Header *h = block_new(sizeof(MetaPurchase), sizeof(Purchase), count, 4 * count);
  Purchase *purchases = CONTENTS(h);
  for (int i = 0; i < count; i++) {
    int c = orders[list[i]].product;
    char data[256], signature[20];
    snprintf(data, sizeof data, "{\"orderId\":\"%s\",\"productId\":\"%s\",\"price\":%g,\"currency\":\"%s\"}",
             orders[list[i]].orderId, catalogue[c].id, catalogue[c].price, catalogue[c].currency);
    uint64_t hash = 14695981039346656037ULL;
    for (const char *p = data; *p; p++) hash = (hash ^ (unsigned char)*p) * 1099511628211ULL;
    snprintf(signature, sizeof signature, "%016llx", (unsigned long long)hash);
    purchases[i].orderId = block_str(h, orders[list[i]].orderId);
    purchases[i].productId = block_str(h, catalogue[c].id);
    purchases[i].data = block_str(h, data);
    purchases[i].androidSignature = block_str(h, signature);
  }
  block_send("__PaymentKit__OnPurchaseSucceeded", h);
}

void PaymentKit_startPayment(const char *productId) {
  int c = find_product(productId);
  const char *finished = "failure";
  if (c < 0) {
    send("__PaymentKit__OnPurchaseFailed", "unknown product");
  } else if (owned_order(c) >= 0) {
    send("__PaymentKit__OnPurchaseAlreadyOwned", productId);
  } else if (!paid || orderCount == MAX_ORDERS) {
    send("__PaymentKit__OnPurchaseCanceled", productId);
  } else {
    int o = orderCount++;
    snprintf(orders[o].orderId, sizeof orders[o].orderId, "GPA.%04d", o + 1);
    orders[o].product = c;
    orders[o].consumed = 0;
    send_purchases(&o, 1);
    finished = "success";
  }
  send("__PaymentKit__OnPurchaseFinished", finished);
}

void PaymentKit_resumePayment(void) {
  int list[MAX_ORDERS], count = 0;
  for (int i = firstOrder; i < orderCount; i++) {
    if (!orders[i].consumed) list[count++] = i;
  }
  if (count == 0) return;
  send_purchases(list, count);
  send("__PaymentKit__OnPurchaseFinished", "success");
}
