#!/usr/bin/env bash
# Stops what deploy/start.sh started (nginx, fastcgi-mono-server4, the service and SQL Server stand-ins), each by its own PID.
cd "$(dirname "$0")/.."
RUN=${ELVODEX_RUN:-$PWD/deploy/run}
for name in nginx.pid.start fastcgi.pid services.pid sqlserver.pid; do
  f="$RUN/$name"
  [ -f "$f" ] || continue
  pid=$(cat "$f")
  if kill -0 "$pid" 2>/dev/null; then
    kill "$pid" 2>/dev/null
    for _ in $(seq 1 20); do kill -0 "$pid" 2>/dev/null || break; sleep 0.25; done
    kill -0 "$pid" 2>/dev/null && kill -9 "$pid" 2>/dev/null
  fi
  rm -f "$f"
done
echo "ELVODEX stopped"
