/*
 * Stand-in for the native LibBarcodePay library that GInit declares (RsaEncrypt, LibVersion).
 * Built as libLibBarcodePay.so beside the executable. RsaEncrypt RSA-encrypts (PKCS#1 v1.5) the
 * text with the public key of the pay server stand-in (stubs/PayServer) and writes it base64.
 */
#include <string.h>
#include <openssl/evp.h>
#include <openssl/pem.h>
#include <openssl/rsa.h>

#define VERSION "LibBarcodePay-stub-1.0"

/* The public half of stubs/PayServer/pay_private.pem, a test key. */
static const char *public_key =
    "-----BEGIN PUBLIC KEY-----\n"
    "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEA1gmcDySNj9f/tU8BEtDK\n"
    "HuUr6ONRM5LoTgKNlN68MdsqXOm+xWAkMJyVdN7D/aukDG3s+Gx+Elx5AEwQHoXO\n"
    "7mkHNrqUqum56TWHNRhDAlS5Px8gE2w9z/Wv5aXrzfB0CDeIaZM1Swntvn/RgEU1\n"
    "dGLWw0rmAdvK9u4q7syjpBYHu+IdWly4NPT+HzJJM1UTXBLaHpmJnHgr75Gcb04p\n"
    "1Zs8srFTeV5Stcy7t8Y3HJLBHH/vP2GtEUKC03GkbNm20egm/Mfnzu/3pdFWLvZE\n"
    "nGl78AAn7TK+zd3GydWrIbZCIwyLtjHs2wVs0bfclDlvke7hBwzKWZt61gCy80De\n"
    "ZQIDAQAB\n"
    "-----END PUBLIC KEY-----\n";

/* False where the text can't be encrypted or its base64 doesn't fit in size bytes. */
int RsaEncrypt(const char *data, char *cipher_text, int size)
{
    BIO *bio = BIO_new_mem_buf(public_key, -1);
    EVP_PKEY *key = PEM_read_bio_PUBKEY(bio, NULL, NULL, NULL);
    EVP_PKEY_CTX *ctx = key ? EVP_PKEY_CTX_new(key, NULL) : NULL;
    unsigned char out[512];
    size_t out_len = sizeof(out);
    int ok = ctx && EVP_PKEY_encrypt_init(ctx) > 0
        && EVP_PKEY_CTX_set_rsa_padding(ctx, RSA_PKCS1_PADDING) > 0
        && EVP_PKEY_encrypt(ctx, out, &out_len, (const unsigned char *)data, strlen(data)) > 0
        && (int)(4 * ((out_len + 2) / 3)) < size;
    if (ok)
        EVP_EncodeBlock((unsigned char *)cipher_text, out, (int)out_len);
    EVP_PKEY_CTX_free(ctx);
    EVP_PKEY_free(key);
    BIO_free(bio);
    return ok;
}

void LibVersion(char *version, int size)
{
    if (size > 0) {
        strncpy(version, VERSION, size - 1);
        version[size - 1] = 0;
    }
}
