/* Stand-in for the native UnityPaymentKit plug-in, the store behind it and the GACCT server.
 * It answers each call at once through the engine's UnitySendMessage, handing results
 * as malloc'd blocks (Header, Meta, Contents) that PaymentKit's Allocator reads and frees.
 * The store answers unpaid; only a test's own call (PaymentKitTest_openStore) sets it paid. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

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
typedef struct { char *reasons; int statusCode, isError; } GACCTError;
typedef struct { GACCTError error; } MetaAge;
typedef struct { char reserved[8]; } Age;
typedef struct { int age; char reserved[4]; GACCTError error; } MetaChargeLimit;
typedef struct { double price; int active; char reserved[4]; } ChargeLimit;
typedef struct { int CurrentFreeCoin, CurrentPaidCoin, AdditionalFreeCoin, AdditionalPaidCoin; GACCTError error; } MetaVerify;
typedef struct { char *orderId, *productId; } Verify;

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

#define META(h) ((void *)((char *)(h) + (h)->headerSize))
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

/* The GACCT server: users are known by their token */
static char *userAgent;
static struct User { char *token; int year, month, day, paidCoins; } *users;
static int userCount;

static struct User *find_user(const char *token) {
  for (int i = 0; i < userCount; i++) {
    if (strcmp(users[i].token, token) == 0) return &users[i];
  }
  users = realloc(users, (userCount + 1) * sizeof *users);
  users[userCount] = (struct User){strdup(token), 0, 0, 0, 0};
  return &users[userCount++];
}

/* Each served request is logged with its url and user agent, never the token */
static void serve(const char *request, const char *url) {
  fprintf(stderr, "GACCT %s %s User-Agent: %s\n", request, url, userAgent ? userAgent : "");
}

static void set_error(Header *h, GACCTError *error, int statusCode, const char *reasons) {
  error->statusCode = statusCode;
  error->isError = statusCode != 200;
  error->reasons = reasons ? block_str(h, reasons) : NULL;
}

void GACCT_setUserAgent(const char *agent) {
  free(userAgent);
  userAgent = strdup(agent ? agent : "");
}

void GACCT_sendAge(const char *url, const char *token, int year, int month, int day) {
  time_t now = time(NULL);
  serve("age", url);
  Header *h = block_new(sizeof(MetaAge), sizeof(Age), 0, 1);
  MetaAge *meta = META(h);
  if (!token || !token[0]) {
    set_error(h, &meta->error, 401, "no token");
  } else if (month < 1 || month > 12 || day < 1 || day > 31 || year > localtime(&now)->tm_year + 1900) {
    set_error(h, &meta->error, 400, "impossible date");
  } else {
    struct User *user = find_user(token);
    user->year = year;
    user->month = month;
    user->day = day;
    set_error(h, &meta->error, 200, NULL);
  }
  block_send("__GACCT__OnAgeResponse", h);
}

void GACCT_sendChargeLimit(const char *url, const char *token, const char *currency, const double *prices, int count) {
  serve("chargelimit", url);
  struct User *user = find_user(token ? token : "");
  if (!user->year) count = 0;
  Header *h = block_new(sizeof(MetaChargeLimit), sizeof(ChargeLimit), count, 1);
  MetaChargeLimit *meta = META(h);
  ChargeLimit *limits = CONTENTS(h);
  if (!user->year) {
    set_error(h, &meta->error, 400, "no age for this token");
  } else {
    time_t now = time(NULL);
    struct tm *today = localtime(&now);
    meta->age = today->tm_year + 1900 - user->year
      - (today->tm_mon + 1 < user->month || (today->tm_mon + 1 == user->month && today->tm_mday < user->day));
    for (int i = 0; i < count; i++) {
      limits[i].price = prices[i];
      limits[i].active = meta->age >= 20 || user->paidCoins + prices[i] <= (meta->age < 16 ? 5000 : 10000);
    }
    set_error(h, &meta->error, 200, NULL);
  }
  block_send("__GACCT__OnChargeLimitResponse", h);
}

static int find_order(const Purchase *purchase) {
  for (int i = 0; i < orderCount; i++) {
    if (purchase->orderId && strcmp(orders[i].orderId, purchase->orderId) == 0) return i;
  }
  return -1;
}

void GACCT_sendVerify(const char *url, const char *token, const MetaPurchase *meta,
                      const Purchase *purchases, int purchaseCount, const Product *products, int productCount) {
  int list[MAX_ORDERS], bad = -1, sum = 0;
  serve("verify", url);
  /* Each purchase is checked and taken; on an error, the ones taken are given back */
  for (int i = 0; i < purchaseCount && bad < 0; i++) {
    int o = find_order(&purchases[i]), listed = 0;
    for (int p = 0; p < productCount; p++) {
      listed |= purchases[i].productId && products[p].id && strcmp(products[p].id, purchases[i].productId) == 0;
    }
    if (o < 0 || orders[o].consumed || !listed || strcmp(catalogue[orders[o].product].id, purchases[i].productId) != 0) bad = i;
    else orders[list[i] = o].consumed = 1;
  }
  Header *h = block_new(sizeof(MetaVerify), sizeof(Verify), bad < 0 ? purchaseCount : 0, 1 + 2 * purchaseCount);
  MetaVerify *answer = META(h);
  Verify *verified = CONTENTS(h);
  struct User *user = find_user(token ? token : "");
  if (bad >= 0) {
    char reasons[300];
    for (int i = 0; i < bad; i++) orders[list[i]].consumed = 0;
    snprintf(reasons, sizeof reasons, "order %s is not an open order of the products given", purchases[bad].orderId);
    set_error(h, &answer->error, 400, reasons);
  } else {
    for (int i = 0; i < purchaseCount; i++) {
      sum += (int)catalogue[orders[list[i]].product].price;
      verified[i].orderId = block_str(h, orders[list[i]].orderId);
      verified[i].productId = block_str(h, catalogue[orders[list[i]].product].id);
    }
    user->paidCoins += sum;
    answer->AdditionalPaidCoin = sum;
    set_error(h, &answer->error, 200, NULL);
  }
  answer->CurrentPaidCoin = user->paidCoins;
  block_send("__GACCT__OnVerifyResponse", h);
}
