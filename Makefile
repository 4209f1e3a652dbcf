# make test: builds the library, the stand-ins, the example and the tests, and runs the tests.
# make run:  builds and runs the example match on the example files (SECONDS=10 by default).
XUNIT = $(HOME)/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
SECONDS = 10
export MONO_IOMAP = all
export LD_LIBRARY_PATH := $(CURDIR)/bin:$(LD_LIBRARY_PATH)

build:
	dotnet build tests/CS.Rescue.Lib.Tests.csproj

test: build
	cd bin && xvfb-run -a env LD_PRELOAD=$(CURDIR)/bin/libptyshim.so mono $(XUNIT) CS.Rescue.Lib.Tests.dll

run: build
	cd bin && mono Example.exe ../example/layout.xml ../example/robot.xml libai.so $(SECONDS)

.PHONY: build test run
