#!/usr/bin/env bash
# Stops what deploy/start.sh started (nginx, fastcgi-mono-server4, the service, SQS and SQL Server stand-ins), each by its own
# PID, and the RabbitMQ node if start.sh started it.
cd "$(dirname "$0")/.."
RUN=${ELVODEX_RUN:-$PWD/deploy/run}
for name in nginx.pid.start fastcgi.pid services.pid sqs.pid sqlserver.pid; do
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
if [ -f "$RUN/rabbitmq.started" ]; then
  RABBIT_ENV=(ERL_EPMD_ADDRESS=127.0.0.1 RABBITMQ_NODE_IP_ADDRESS=127.0.0.1)
  env "${RABBIT_ENV[@]}" rabbitmqctl stop > /dev/null 2>&1
  env "${RABBIT_ENV[@]}" epmd -kill > /dev/null 2>&1
  rm -f "$RUN/rabbitmq.started"
fi
echo "ELVODEX stopped"
