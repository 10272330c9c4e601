#!/usr/bin/env bash
# ./run.sh test   builds and runs all tests under Xvfb
# ./run.sh        builds and starts the program
# Both build before the run (NuGet would take http_proxy too), then start the stand-in of the store's site (stubs/jdsite.py) first and make it the HTTP proxy.
set -e
cd "$(dirname "$0")"
if [ "$1" = test ]; then dotnet build tests; else dotnet build FastBuy.csproj -o out; fi
port=${JDSITE_PORT:-8123}
python3 stubs/jdsite.py "$port" 2>"${TMPDIR:-/tmp}/jdsite.log" &
trap 'kill $!' EXIT
export http_proxy=http://127.0.0.1:$port
if [ "$1" = test ]; then xvfb-run -a dotnet test tests --no-build; else mono out/FastBuy.exe; fi
