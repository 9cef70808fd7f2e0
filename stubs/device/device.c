/*
 * Stand-in for the Windows Mobile device DLLs that VelsaNix P/Invokes, for Mono on Linux:
 *   coredll.dll  - LoadIcon, GetModuleHandle (tray icon, frmMain.Initialization.cs)
 *   sms.dll      - SmsOpen, SmsSendMessage, SmsClose (SMS on OS major < 5), SmsGetPhoneNumber
 *   cemapi.dll   - export #48, SendSMSMessage (SMS on OS major >= 5: the branch Linux takes)
 *   phone.dll    - PhoneMakeCall
 *   cellcore.dll - SimInitialize, SimGetRecordInfo, SimReadRecord, SimDeinitialize
 * Built into libvelsanixdevice.so beside VelsaNix.exe; the dllmap entries of App.config
 * (VelsaNix.exe.config) send every one of those DLL names here.
 *
 * What a device would do (send an SMS, dial, read the SIM) is recorded as one line per call in
 * the log file named by the environment variable VELSANIX_DEVICE_LOG, or device.log beside this
 * library. SIM reads answer from sim.txt beside this library (lines "phone=..." and
 * "provider=..."), or from the defaults below.
 *
 * Marshalling (Mono on Linux): the DllImports give no CharSet, so managed strings arrive as
 * UTF-8 char*. Buffers the code fills itself (SMS address, PhoneMakeCallInfo.pszDestAddress)
 * hold UTF-16 (uint16_t). bool arrives as a 4-byte BOOL; IntPtr results are intptr_t.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define S_OK                0
#define E_FAIL              ((intptr_t)0x80004005)
#define E_INVALIDARG        ((intptr_t)0x80070057)
#define SIM_E_NOTFOUND      ((intptr_t)0x88000414)
#define SMS_ADDRESS_CHARS   256
#define SIM_RECORDTYPE_TRANSPARENT 1
#define EF_SPN              0x6F46
#define EF_SPN_SIZE         17

#define DEFAULT_PHONE       "5550100"
#define DEFAULT_PROVIDER    "VELSANIX SIM"

/* ---- Log ---- */
static pthread_mutex_t m_LogLock = PTHREAD_MUTEX_INITIALIZER;
static int m_nNextHandle = 1;

/* Folder of this library, with a trailing slash. */
static void OwnDir(char *sDir, size_t nSize)
{
    Dl_info info;
    sDir[0] = '\0';
    if (dladdr((void *)OwnDir, &info) && info.dli_fname)
    {
        const char *slash = strrchr(info.dli_fname, '/');
        if (slash && (size_t)(slash - info.dli_fname + 1) < nSize)
        {
            memcpy(sDir, info.dli_fname, slash - info.dli_fname + 1);
            sDir[slash - info.dli_fname + 1] = '\0';
        }
    }
}

static void LogLine(const char *sFormat, ...)
{
    char sPath[4096];
    const char *sEnv = getenv("VELSANIX_DEVICE_LOG");
    if (sEnv && *sEnv)
        snprintf(sPath, sizeof(sPath), "%s", sEnv);
    else
    {
        OwnDir(sPath, sizeof(sPath) - 16);
        strcat(sPath, "device.log");
    }

    time_t now = time(NULL);
    struct tm tmNow;
    char sTime[32];
    localtime_r(&now, &tmNow);
    strftime(sTime, sizeof(sTime), "%Y-%m-%d %H:%M:%S", &tmNow);

    pthread_mutex_lock(&m_LogLock);
    FILE *f = fopen(sPath, "a");
    if (f)
    {
        va_list args;
        va_start(args, sFormat);
        fprintf(f, "%s ", sTime);
        vfprintf(f, sFormat, args);
        fputc('\n', f);
        va_end(args);
        fclose(f);
    }
    pthread_mutex_unlock(&m_LogLock);
}

/* Copies text for one log line: line breaks become \n so each call stays on one line. */
static void OneLine(const char *sIn, char *sOut, size_t nSize)
{
    size_t o = 0;
    for (; sIn && *sIn && o + 2 < nSize; sIn++)
    {
        if (*sIn == '\n' || *sIn == '\r')
        {
            sOut[o++] = '\\';
            sOut[o++] = *sIn == '\n' ? 'n' : 'r';
        }
        else
            sOut[o++] = *sIn;
    }
    sOut[o] = '\0';
}

/* UTF-16 (null-terminated, at most nMax units) to UTF-8. */
static void Utf16ToUtf8(const uint16_t *pIn, size_t nMax, char *sOut, size_t nSize)
{
    size_t o = 0;
    for (size_t i = 0; pIn && i < nMax && pIn[i] && o + 5 < nSize; i++)
    {
        uint32_t c = pIn[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < nMax && pIn[i + 1] >= 0xDC00 && pIn[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (pIn[++i] - 0xDC00);
        if (c < 0x80)
            sOut[o++] = (char)c;
        else if (c < 0x800)
        {
            sOut[o++] = (char)(0xC0 | (c >> 6));
            sOut[o++] = (char)(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            sOut[o++] = (char)(0xE0 | (c >> 12));
            sOut[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            sOut[o++] = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            sOut[o++] = (char)(0xF0 | (c >> 18));
            sOut[o++] = (char)(0x80 | ((c >> 12) & 0x3F));
            sOut[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            sOut[o++] = (char)(0x80 | (c & 0x3F));
        }
    }
    sOut[o] = '\0';
}

/* ---- SIM data ---- */
/* Value of "key=" in sim.txt beside this library, else the default. */
static void SimValue(const char *sKey, const char *sDefault, char *sOut, size_t nSize)
{
    char sPath[4096], sLine[512];
    size_t nKey = strlen(sKey);
    snprintf(sOut, nSize, "%s", sDefault);
    OwnDir(sPath, sizeof(sPath) - 16);
    strcat(sPath, "sim.txt");
    FILE *f = fopen(sPath, "r");
    if (!f)
        return;
    while (fgets(sLine, sizeof(sLine), f))
    {
        sLine[strcspn(sLine, "\r\n")] = '\0';
        if (strncmp(sLine, sKey, nKey) == 0 && sLine[nKey] == '=')
        {
            snprintf(sOut, nSize, "%s", sLine + nKey + 1);
            break;
        }
    }
    fclose(f);
}

/* ---- coredll.dll ---- */
void *GetModuleHandle(const char *lpModuleName)
{
    /* NULL names the program itself, as on the device. */
    void *h = dlopen(lpModuleName, RTLD_LAZY | RTLD_NOLOAD);
    LogLine("MODULE name=%s handle=%s", lpModuleName ? lpModuleName : "(self)", h ? "found" : "none");
    return h;
}

void *LoadIcon(void *hInst, const char *lpIconName)
{
    /* A Linux-built exe carries no native icon resources, so the lookup finds none (NULL),
       which is what the device answers for a missing resource. */
    LogLine("ICON name=%s found=0", lpIconName ? lpIconName : "(null)");
    return NULL;
}

/* ---- sms.dll ---- */
int SmsOpen(const char *ptsMessageProtocol, int dwMessageModes, intptr_t *psmshHandle, intptr_t *phMessageAvailableEvent)
{
    if (!psmshHandle)
        return (int)E_INVALIDARG;
    pthread_mutex_lock(&m_LogLock);
    *psmshHandle = m_nNextHandle++;
    pthread_mutex_unlock(&m_LogLock);
    if (phMessageAvailableEvent)
        *phMessageAvailableEvent = 0;
    LogLine("SMSOPEN protocol=%s modes=%d", ptsMessageProtocol ? ptsMessageProtocol : "", dwMessageModes);
    return S_OK;
}

/* psmsaDestinationAddress: SMS_ADDRESS = int32 address type, then 256 UTF-16 chars. */
int SmsSendMessage(intptr_t smshHandle, const uint8_t *psmsaSMSCAddress, const uint8_t *psmsaDestinationAddress,
                   const uint8_t *pstValidityPeriod, const char *pbData, int dwDataSize,
                   const uint8_t *pbProviderSpecificData, int dwProviderSpecificDataSize,
                   int smsdeDataEncoding, int dwOptions, int *psmsmidMessageID)
{
    static int nMessageID = 0;
    char sTo[SMS_ADDRESS_CHARS * 4 + 1], sText[4096];
    if (smshHandle == 0 || !psmsaDestinationAddress || !pbData)
        return (int)E_INVALIDARG;
    Utf16ToUtf8((const uint16_t *)(psmsaDestinationAddress + 4), SMS_ADDRESS_CHARS, sTo, sizeof(sTo));
    if (!sTo[0])
        return (int)E_INVALIDARG;
    OneLine(pbData, sText, sizeof(sText));
    if (psmsmidMessageID)
        *psmsmidMessageID = __sync_add_and_fetch(&nMessageID, 1);
    LogLine("SMS via=sms to=%s text=%s", sTo, sText);
    return S_OK;
}

int SmsClose(intptr_t smshHandle)
{
    LogLine("SMSCLOSE");
    return smshHandle == 0 ? (int)E_INVALIDARG : S_OK;
}

intptr_t SmsGetPhoneNumber(uint8_t *psmsaAddress)
{
    char sPhone[256];
    if (!psmsaAddress)
        return E_INVALIDARG;
    SimValue("phone", DEFAULT_PHONE, sPhone, sizeof(sPhone));
    /* Address type: 1 (international) for a leading '+', else 0 (unknown). */
    int32_t nType = sPhone[0] == '+' ? 1 : 0;
    memset(psmsaAddress, 0, 4 + SMS_ADDRESS_CHARS * 2);
    memcpy(psmsaAddress, &nType, 4);
    uint16_t *pOut = (uint16_t *)(psmsaAddress + 4);
    for (size_t i = 0; sPhone[i] && i < SMS_ADDRESS_CHARS - 1; i++)
        pOut[i] = (uint8_t)sPhone[i];
    LogLine("SIM phone=%s", sPhone);
    return S_OK;
}

/* ---- cemapi.dll ---- */
/* Export #48 (dllentry name="#48" in App.config). 0 means sent. */
int SendSMSMessage(const char *RecipientAddress, const char *MessageText, int DeliveryReportRequested)
{
    char sTo[512], sText[4096];
    if (!RecipientAddress || !*RecipientAddress || !MessageText)
        return (int)E_INVALIDARG;
    OneLine(RecipientAddress, sTo, sizeof(sTo));
    OneLine(MessageText, sText, sizeof(sText));
    LogLine("SMS via=cemapi to=%s text=%s", sTo, sText);
    return S_OK;
}

/* ---- phone.dll ---- */
typedef struct
{
    intptr_t cbSize;
    intptr_t dwFlags;
    const uint16_t *pszDestAddress;
    const uint16_t *pszAppName;
    const uint16_t *pszCalledParty;
    const uint16_t *pszComment;
} PHONEMAKECALLINFO;

#define PMCF_PROMPTBEFORECALLING 0x00000002

intptr_t PhoneMakeCall(PHONEMAKECALLINFO *ppmci)
{
    char sTo[1024];
    if (!ppmci || ppmci->cbSize != (intptr_t)sizeof(PHONEMAKECALLINFO) || !ppmci->pszDestAddress)
        return E_INVALIDARG;
    Utf16ToUtf8(ppmci->pszDestAddress, 256, sTo, sizeof(sTo));
    if (!sTo[0])
        return E_INVALIDARG;
    LogLine("CALL to=%s prompt=%d", sTo, (ppmci->dwFlags & PMCF_PROMPTBEFORECALLING) ? 1 : 0);
    return S_OK;
}

/* ---- cellcore.dll ---- */
typedef struct
{
    intptr_t cbSize;
    intptr_t dwParams;
    intptr_t dwRecordType;
    intptr_t dwItemCount;
    intptr_t dwSize;
} SIMRECORDINFO;

intptr_t SimInitialize(intptr_t dwFlags, void *lpfnCallBack, intptr_t dwParam, intptr_t *lphSim)
{
    if (!lphSim)
        return E_INVALIDARG;
    pthread_mutex_lock(&m_LogLock);
    *lphSim = m_nNextHandle++;
    pthread_mutex_unlock(&m_LogLock);
    LogLine("SIMOPEN");
    return S_OK;
}

intptr_t SimGetRecordInfo(intptr_t hSim, intptr_t dwAddress, SIMRECORDINFO *lpSimRecordInfo)
{
    if (hSim == 0 || !lpSimRecordInfo)
        return E_INVALIDARG;
    if (dwAddress != EF_SPN)
        return SIM_E_NOTFOUND;
    /* EF_SPN: one display-condition byte, then 16 name bytes padded with 0xFF. */
    lpSimRecordInfo->dwParams = 0x1F;
    lpSimRecordInfo->dwRecordType = SIM_RECORDTYPE_TRANSPARENT;
    lpSimRecordInfo->dwItemCount = 1;
    lpSimRecordInfo->dwSize = EF_SPN_SIZE;
    return S_OK;
}

intptr_t SimReadRecord(intptr_t hSim, intptr_t dwAddress, intptr_t dwRecordType, intptr_t dwIndex,
                       uint8_t *lpData, intptr_t dwBufferSize, intptr_t *lpdwBytesRead)
{
    char sProvider[256];
    uint8_t record[EF_SPN_SIZE];
    if (hSim == 0 || !lpData)
        return E_INVALIDARG;
    if (dwAddress != EF_SPN)
        return SIM_E_NOTFOUND;
    if (dwBufferSize < EF_SPN_SIZE)
        return E_INVALIDARG;
    SimValue("provider", DEFAULT_PROVIDER, sProvider, sizeof(sProvider));
    memset(record, 0xFF, sizeof(record));
    record[0] = 0x00;
    size_t n = strlen(sProvider);
    memcpy(record + 1, sProvider, n < EF_SPN_SIZE - 1 ? n : EF_SPN_SIZE - 1);
    memcpy(lpData, record, EF_SPN_SIZE);
    if (lpdwBytesRead)
        *lpdwBytesRead = EF_SPN_SIZE;
    LogLine("SIM provider=%.*s", (int)(n < EF_SPN_SIZE - 1 ? n : EF_SPN_SIZE - 1), sProvider);
    return S_OK;
}

intptr_t SimDeinitialize(intptr_t hSim)
{
    LogLine("SIMCLOSE");
    return hSim == 0 ? E_INVALIDARG : S_OK;
}
