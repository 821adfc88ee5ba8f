#!/usr/bin/env bash
# Builds everything, starts the Gas stand-in on 127.0.0.1:8765 and runs all tests under mono and
# xvfb-run. Needs the PostgreSQL role and database of the README. Ends with "N passed, N failed".
set -u
cd "$(dirname "$0")/.."
dotnet build PELBETOR.slnx -nologo -v q || exit 1
root=$(mktemp -d)
python3 stubs/gas_stub.py --port 8765 --root "$root" 2>"$root.log" &
stub=$!
trap 'kill $stub 2>/dev/null' EXIT
sleep 1
out=tests/PELBETOR.Tests/bin/Debug/net48
MONO_IOMAP=all PELBETOR_GAS_ROOT="$root" xvfb-run -a mono "$out/xunit.console.exe" "$out/PELBETOR.Tests.dll" \
  -noshadow -parallel none -xml "$root/results.xml"
rc=$?
total=$(grep -o '<assembly [^>]*' "$root/results.xml" 2>/dev/null | grep -o ' passed="[0-9]*"\| failed="[0-9]*"' | tr -dc '0-9 ')
set -- $total
echo "${1:-0} passed, ${2:-0} failed"
exit $rc
