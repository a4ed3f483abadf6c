/* Stand-in for the product's ExpressReport sender (ExpMGRpt.dll). A mail-mode report ('M') is
 * delivered by SMTP (no authentication, no TLS) to Server:dwSMTPPort, from Address to szETo. HTTPS
 * ('H') and modem ('D') reports are written with their destination into the spool folder named by
 * $EXPMG_SPOOL, one file a report. Returns TRUE when the report went out, else FALSE with the reason
 * in MessageErr. */
#include <netdb.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <time.h>
#include <unistd.h>

typedef struct {
    unsigned FilteringMethod, SuppressTime;
    char szETo[101], szSubject[513], szERepto[101], szErrorsTo[101], Server[257], Address[81];
    unsigned dwSMTPPort, dwMailOption, POPFlag;
    unsigned char MDMode;
    char szPOPServer[514], szPOPUsr[257], szPOPPwd[257];
    unsigned dwSMTPFlag;
    char szSMTPPUsr[257], szSMTPPwd[257];
    unsigned dwSMTPAuthMethod, dwEncMode, dwPOPPort, dwPOPTime, RASFlag;
    char szRASEntry[514], szRASUsr[257], szRASPwd[257], szRas[4], szPhoneNumber1[65], szPhoneNumber2[65],
        szSerialPort[512], szDialMode[16];
    unsigned dwRedialItvl;
    char Comment1[41], Comment2[41], Comment3[41], Comment4[41], szUserSystemCode[64];
    int dwStatus;
    unsigned dwCloseWaitTime;
    char szModemCommand1[64], szModemCommand2[64];
    unsigned dwBaudRate, dwByteSize, dwStopBits;
    int bParityFlag;
    unsigned dwParityType;
    int bDtrDsr, bRtsCts, bXonXoff;
    unsigned dwAliveLevel, dwDialTestMode;
    char szUrl1[513], szUrl2[513], szProxy[257];
    unsigned dwProxyPort, dwHTTPProxy, dwSmime;
    char szProxyUserName[256], szProxyPassWord[49];
    unsigned dwHTTPProxyAuth;
    char szIPAddr[16];
} EXPMG_SETTING_DATA;

typedef struct {
    void *hCancel, *hWnd;
    unsigned dwWindowMessage1, dwWindowMessage2;
    char MessageErr[1024];
} INFOSTATE;

static const char *status_names[] = { "NOTIFY", "TEST", "OPEN", "STOP" };

static int fail(INFOSTATE *state, const char *format, ...)
{
    va_list args;
    va_start(args, format);
    vsnprintf(state->MessageErr, sizeof state->MessageErr, format, args);
    va_end(args);
    return 0;
}

/* The report itself: what it is, for which server, and the settings it was sent with. */
static void write_report(FILE *f, const EXPMG_SETTING_DATA *d)
{
    fprintf(f, "Report: %s\r\nUserSystemCode: %s\r\nIPAddress: %s\r\nMode: %c\r\nFilteringMethod: %u\r\n"
               "SuppressTime: %u\r\nAliveLevel: %u\r\nComment: %s %s %s %s\r\n",
            status_names[d->dwStatus & 3], d->szUserSystemCode, d->szIPAddr, d->MDMode, d->FilteringMethod,
            d->SuppressTime, d->dwAliveLevel, d->Comment1, d->Comment2, d->Comment3, d->Comment4);
    if (d->MDMode == 'M')
        fprintf(f, "Server: %s\r\nSMTPPort: %u\r\nAddress: %s\r\nEto: %s\r\nEncMode: %u\r\nOption: %u\r\n",
                d->Server, d->dwSMTPPort, d->Address, d->szETo, d->dwEncMode, d->dwMailOption);
}

/* Sends one command (when given) and reads the reply; returns its code. */
static int smtp(FILE *in, int fd, const char *command)
{
    char line[1024];
    if (command && write(fd, command, strlen(command)) < 0) return 0;
    do {
        if (!fgets(line, sizeof line, in)) return 0;
    } while (strlen(line) > 3 && line[3] == '-');
    return atoi(line);
}

static int send_mail(const EXPMG_SETTING_DATA *d, INFOSTATE *state)
{
    struct addrinfo hints = { .ai_socktype = SOCK_STREAM }, *addr;
    char port[16], command[1200], *body = NULL;
    size_t size = 0;
    int fd, ok;
    FILE *in, *text;
    snprintf(port, sizeof port, "%u", d->dwSMTPPort);
    if (getaddrinfo(d->Server, port, &hints, &addr) != 0) return fail(state, "Unknown mail server %s.", d->Server);
    fd = socket(addr->ai_family, addr->ai_socktype, addr->ai_protocol);
    ok = fd >= 0 && connect(fd, addr->ai_addr, addr->ai_addrlen) == 0;
    freeaddrinfo(addr);
    if (!ok) {
        if (fd >= 0) close(fd);
        return fail(state, "Cannot connect to %s:%s.", d->Server, port);
    }
    in = fdopen(dup(fd), "r");
    text = open_memstream(&body, &size);
    fprintf(text, "From: %s\r\nTo: %s\r\nSubject: %s\r\n\r\n", d->Address, d->szETo, d->szSubject);
    write_report(text, d);
    fprintf(text, ".\r\n");
    fclose(text);
    ok = smtp(in, fd, NULL) / 100 == 2 && smtp(in, fd, "HELO localhost\r\n") / 100 == 2;
    snprintf(command, sizeof command, "MAIL FROM:<%s>\r\n", d->Address);
    ok = ok && smtp(in, fd, command) / 100 == 2;
    snprintf(command, sizeof command, "RCPT TO:<%s>\r\n", d->szETo);
    ok = ok && smtp(in, fd, command) / 100 == 2;
    ok = ok && smtp(in, fd, "DATA\r\n") == 354 && smtp(in, fd, body) / 100 == 2;
    if (ok) smtp(in, fd, "QUIT\r\n");
    free(body);
    fclose(in);
    close(fd);
    return ok ? 1 : fail(state, "The mail server %s:%s refused the report.", d->Server, port);
}

static int spool(const EXPMG_SETTING_DATA *d, INFOSTATE *state)
{
    const char *dir = getenv("EXPMG_SPOOL");
    char path[4096];
    struct timespec now;
    FILE *f;
    if (!dir) return fail(state, "The spool folder (EXPMG_SPOOL) is not set.");
    clock_gettime(CLOCK_REALTIME, &now);
    snprintf(path, sizeof path, "%s/%s-%s-%c-%ld%09ld.txt", dir, d->szUserSystemCode, status_names[d->dwStatus & 3],
             d->MDMode, (long)now.tv_sec, now.tv_nsec);
    if (!(f = fopen(path, "w"))) return fail(state, "Cannot write %s.", path);
    if (d->MDMode == 'H')
        fprintf(f, "Destination: %s %s\r\nProxy: %s:%u\r\n", d->szUrl1, d->szUrl2, d->dwHTTPProxy ? d->szProxy : "",
                d->dwProxyPort);
    else
        fprintf(f, "Destination: %s %s\r\nSerialPort: %s\r\nDialMode: %s\r\n", d->szPhoneNumber1, d->szPhoneNumber2,
                d->szSerialPort, d->szDialMode);
    write_report(f, d);
    return fclose(f) == 0 ? 1 : fail(state, "Cannot write %s.", path);
}

int ExpMGSendReport(EXPMG_SETTING_DATA *data, INFOSTATE *state)
{
    if (data->MDMode == 'M') return send_mail(data, state);
    if (data->MDMode == 'H' || data->MDMode == 'D') return spool(data, state);
    return fail(state, "Unknown report method %c.", data->MDMode);
}
