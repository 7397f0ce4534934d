#!/usr/bin/env bash
# The README's test command: builds and runs tests/Tests.csproj under Mono, then prints "N passed, N failed".
cd "$(dirname "$0")/.."
log=$(mktemp)
set -o pipefail
dotnet test tests/Tests.csproj -nologo 2>&1 | tee "$log"; rc=$?
awk '/^(Passed|Failed)!/{for(i=1;i<=NF;i++){if($i=="Failed:")f+=$(i+1);if($i=="Passed:")p+=$(i+1)}} END{printf "%d passed, %d failed\n",p,f}' "$log"
rm -f "$log"
exit $rc
