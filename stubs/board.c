/* Stand-in for the board on the serial line: a device is not rebuilt here.
   It opens a pseudo-terminal in raw mode and links its other end at the path it is given.
   Like the board's line it echoes every byte it receives. It asks for command bytes with 0x11,
   which the terminal answers with 0x12 and one byte, or with 0x13 when it has nothing to send.
   Each line ending in '\r' is answered with one text frame: 0x05 0x03, the line and '\n', '~';
   inside it '~' and 0x7F go out as 0x7F and the byte XOR 0x20. */
#define _GNU_SOURCE
#include <fcntl.h>
#include <poll.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <termios.h>
#include <unistd.h>

static const char *path;

static void stop(int sig)
{
    unlink(path);
    _exit(0);
}

int main(int argc, char **argv)
{
    unsigned char c, line[256], frame[2 * sizeof line + 8];
    unsigned char ask = 0x11;
    struct termios t;
    struct pollfd p;
    int master, slave, len = 0, n, i, asked = 0, cmdbyte = 0;

    if (argc != 2) {
        fprintf(stderr, "usage: board PATH\n");
        return 2;
    }
    master = posix_openpt(O_RDWR | O_NOCTTY);
    if (master < 0 || grantpt(master) || unlockpt(master)) {
        perror("pty");
        return 1;
    }
    /* Holding the other end open too keeps the line up while no terminal has it. */
    slave = open(ptsname(master), O_RDWR | O_NOCTTY);
    tcgetattr(slave, &t);
    cfmakeraw(&t);
    tcsetattr(slave, TCSANOW, &t);
    path = argv[1];
    unlink(path);
    if (symlink(ptsname(master), path)) {
        perror(path);
        return 1;
    }
    signal(SIGTERM, stop);
    signal(SIGINT, stop);
    p.fd = master;
    p.events = POLLIN;
    for (;;) {
        /* Ask every 20 ms while idle; with no answer within a second, drop what nobody read
           and ask again. */
        if (poll(&p, 1, asked ? 1000 : 20) == 0) {
            if (asked)
                tcflush(slave, TCIFLUSH);
            write(master, &ask, 1);
            asked = 1;
            continue;
        }
        if (read(master, &c, 1) != 1)
            continue;
        write(master, &c, 1);
        if (cmdbyte) {
            cmdbyte = 0;
            if (c == '\r') {
                n = 0;
                frame[n++] = 0x05;
                frame[n++] = 0x03;
                for (i = 0; i < len; i++) {
                    if (line[i] == '~' || line[i] == 0x7F) {
                        frame[n++] = 0x7F;
                        frame[n++] = line[i] ^ 0x20;
                    }
                    else
                        frame[n++] = line[i];
                }
                frame[n++] = '\n';
                frame[n++] = '~';
                write(master, frame, n);
                len = 0;
            }
            else if (len < (int)sizeof line)
                line[len++] = c;
            write(master, &ask, 1);
            asked = 1;
        }
        else if (asked && c == 0x12) {
            asked = 0;
            cmdbyte = 1;
        }
        else if (asked && c == 0x13)
            asked = 0;
    }
}
