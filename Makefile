# Builds the program, its tests and the board stand-in; `make test` runs the tests, `make run` the program.
BOARD ?= /dev/ttyUSB9
PRELOAD = LD_PRELOAD=$(CURDIR)/stubs/ptyline.so

build: stubs/board stubs/ptyline.so
	xbuild /nologo /v:minimal src/SerialPortTerminal.csproj

stubs/board: stubs/board.c
	gcc -O2 -Wall -o $@ $<

stubs/ptyline.so: stubs/ptyline.c
	gcc -O2 -Wall -shared -fPIC -o $@ $< -ldl

test: build
	xbuild /nologo /v:minimal tests/Tests.csproj
	$(PRELOAD) xvfb-run -a nunit-console -nologo -noshadow tests/bin/Tests.dll

run: build
	stubs/board $(BOARD) & board=$$!; \
	$(PRELOAD) mono src/bin/SerialPortTerminal.exe; \
	kill $$board

.PHONY: build test run
