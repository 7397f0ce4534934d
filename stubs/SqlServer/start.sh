#!/usr/bin/env bash
# Stand-in for SQL Server (stubs/SqlServer): starts it on 127.0.0.1:PORT with its databases in DATA. A database that is
# not in DATA yet is created and gets its scripts from 002_FenneNix/Database loaded in name order: Tenant/*.sql into the
# tenant database (the Initial Catalog of DatabaseConnection in 003_ELVODEX/Web.config), Master/*.sql into master,
# NCKEYS/*.sql into NCKEYS. Login: user sa with the password of that connection string (or SQL_PASSWORD).
# Usage: stubs/SqlServer/start.sh [PORT] [DATA]      (the shell is replaced by the server, so $! is the server's PID)
set -euo pipefail
cd "$(dirname "$0")/../.."
CONFIG=003_ELVODEX/Web.config
conn() { sed -n "s/.*name=\"DatabaseConnection\" connectionString=\"[^\"]*$1=\([^;\"]*\).*/\1/p" "$CONFIG" 2>/dev/null | head -1; }
PORT=${1:-$(conn 'Data Source=127\.0\.0\.1,\?' || true)}
PORT=${PORT:-14330}
DATA=${2:-stubs/SqlServer/data}
TENANT=${SQL_TENANT:-$(conn 'Initial Catalog')}
TENANT=${TENANT:-ELVODEX}
PASSWORD=${SQL_PASSWORD:-$(conn 'Password')}
DLL=stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll
[ -f "$DLL" ] || dotnet build stubs/SqlServer/SqlServer.csproj -nologo -v:q >&2
loads=()
for f in 002_FenneNix/Database/Tenant/*.sql; do [ -f "$f" ] && loads+=(--load "$TENANT=$f"); done
for f in 002_FenneNix/Database/Master/*.sql; do [ -f "$f" ] && loads+=(--load "master=$f"); done
for f in 002_FenneNix/Database/NCKEYS/*.sql; do [ -f "$f" ] && loads+=(--load "NCKEYS=$f"); done
exec dotnet "$DLL" --port "$PORT" --data "$DATA" --user sa ${PASSWORD:+--password "$PASSWORD"} "${loads[@]}"
