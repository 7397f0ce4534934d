#!/usr/bin/env bash
# Starts ELVODEX on this machine: the SQL Server stand-in (stubs/SqlServer) with the schema and seed loaded, the service
# and SQS stand-ins, RabbitMQ (if installed),
# fastcgi-mono-server4 (the web application under Mono) and nginx, all bound to 127.0.0.1.
# Stop with deploy/stop.sh. Ports: WEB_PORT (8080), FCGI_PORT (9000); the SQL port is the one in 003_ELVODEX/Web.config.
set -euo pipefail
cd "$(dirname "$0")/.."
REPO=$PWD
WEB=$REPO/003_ELVODEX
RUN=${ELVODEX_RUN:-$REPO/deploy/run}
WEB_PORT=${WEB_PORT:-8080}
FCGI_PORT=${FCGI_PORT:-9000}
SQL_PORT=$(sed -n 's/.*name="DatabaseConnection" connectionString="Data Source=127\.0\.0\.1,\([0-9]*\);.*/\1/p' "$WEB/Web.config")
mkdir -p "$RUN/logs" "$RUN/tmp" "$RUN/data"

if [ -f "$RUN/fastcgi.pid" ] && kill -0 "$(cat "$RUN/fastcgi.pid")" 2>/dev/null; then
  echo "ELVODEX already runs (deploy/stop.sh stops it)"; exit 1
fi
[ -f "$WEB/bin/ELVODEX.dll" ] || dotnet build "$REPO/ELVODEX.sln" -nologo -v:q

wait_port() {  # wait until something listens on 127.0.0.1:$1
  for _ in $(seq 1 ${2:-60}); do (echo > /dev/tcp/127.0.0.1/$1) 2>/dev/null && return 0; sleep 0.5; done
  echo "nothing listens on 127.0.0.1:$1 (logs in $RUN/logs)"; return 1
}

# 1. the SQL Server stand-in (stubs/SqlServer), with the schema and the seed loaded into new databases
SQL_DB=$(sed -n 's/.*name="DatabaseConnection" connectionString="[^"]*Initial Catalog=\([^;]*\);.*/\1/p' "$WEB/Web.config")
SQL_PASSWORD=$(sed -n 's/.*name="DatabaseConnection" connectionString="[^"]*Password=\([^;]*\);.*/\1/p' "$WEB/Web.config")
SQL_DLL=$REPO/stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll
[ -f "$SQL_DLL" ] || dotnet build "$REPO/stubs/SqlServer/SqlServer.csproj" -nologo -v:q
loads=()
for f in "$REPO"/002_FenneNix/Database/Tenant/*.sql; do loads+=(--load "$SQL_DB=$f"); done
for f in "$REPO"/002_FenneNix/Database/Master/*.sql; do loads+=(--load "master=$f"); done
for f in "$REPO"/002_FenneNix/Database/NCKEYS/*.sql; do loads+=(--load "NCKEYS=$f"); done
if [ -x "$REPO/stubs/SqlServer/start.sh" ]; then
  "$REPO/stubs/SqlServer/start.sh" "$SQL_PORT" "$RUN/data" > "$RUN/logs/sqlserver.log" 2>&1 &
else
  dotnet "$SQL_DLL" --port "$SQL_PORT" --data "$RUN/data" --password "$SQL_PASSWORD" "${loads[@]}" > "$RUN/logs/sqlserver.log" 2>&1 &
fi
echo $! > "$RUN/sqlserver.pid"
wait_port "$SQL_PORT" 240

# 1b. the outside-service stand-ins (stubs/Services: S3, SMTP, PrintNode, Gmail/Outlook, Authorize.Net, Growsumo, the card
#     gateways and the carriers); Web.config's service URL settings name port 19580, S3 is reached through AWS_ENDPOINT_URL_S3,
#     the seeded carrier preferences (FedExAPIServer, UPSAPIServer, ...) port 19596, the seeded card gateway port 19590
SVC_EXE=$REPO/stubs/Services/bin/Debug/net48/ServicesStandIn.exe
[ -f "$SVC_EXE" ] || dotnet build "$REPO/stubs/Services/Services.csproj" -nologo -v:q
mono "$SVC_EXE" s3=19500 smtp=19525 web=19580 mail="$RUN/mail" \
  aim=19590 arb=19591 cards=19592 carriers=19596 < /dev/null > "$RUN/logs/services.log" 2>&1 &
echo $! > "$RUN/services.pid"
wait_port 19580
export AWS_ENDPOINT_URL_S3=http://127.0.0.1:19500 AWS_ACCESS_KEY_ID=${AWS_ACCESS_KEY_ID:-local} \
  AWS_SECRET_ACCESS_KEY=${AWS_SECRET_ACCESS_KEY:-local} AWS_EC2_METADATA_DISABLED=true

# 1c. the Amazon SQS stand-in (stubs/Sqs; 005 SqSHandler, the job queue when IsAWS && IsSaaS), through AWS_ENDPOINT_URL_SQS
SQS_PORT=${SQS_PORT:-19324}
SQS_EXE=$REPO/stubs/Sqs/bin/Debug/net48/SqsStandIn.exe
[ -f "$SQS_EXE" ] || dotnet build "$REPO/stubs/Sqs/Sqs.csproj" -nologo -v:q
mono "$SQS_EXE" "$SQS_PORT" < /dev/null > "$RUN/logs/sqs.log" 2>&1 &
echo $! > "$RUN/sqs.pid"
wait_port "$SQS_PORT"
export AWS_ENDPOINT_URL_SQS=http://127.0.0.1:$SQS_PORT

# 1d. RabbitMQ for MSMQ (005 MSMQHandler: Mono's System.Messaging hands on to Mono.Messaging.RabbitMQ, AMQP on 127.0.0.1:5672),
#     when Debian's rabbitmq-server is installed and none listens yet; deploy/stop.sh stops it only if it was started here
RABBIT_ENV=(ERL_EPMD_ADDRESS=127.0.0.1 RABBITMQ_NODE_IP_ADDRESS=127.0.0.1
  "RABBITMQ_SERVER_ADDITIONAL_ERL_ARGS=-kernel inet_dist_use_interface {127,0,0,1}")
if command -v rabbitmq-server > /dev/null && ! (echo > /dev/tcp/127.0.0.1/5672) 2>/dev/null; then
  env "${RABBIT_ENV[@]}" rabbitmq-server -detached > "$RUN/logs/rabbitmq.out" 2>&1 && touch "$RUN/rabbitmq.started"
  if wait_port 5672 180; then env "${RABBIT_ENV[@]}" rabbitmqctl await_startup >> "$RUN/logs/rabbitmq.out" 2>&1 || true
  else echo "rabbitmq-server did not start (run as root); MSMQ jobs will fail"; fi
fi

# 2. the web application (xsp4 from Debian dies under Mono 6.8; fastcgi-mono-server4 works)
MONO_ENV_OPTIONS=--debug fastcgi-mono-server4 /applications=/:"$WEB" /socket=tcp:127.0.0.1:$FCGI_PORT \
  /logfile="$RUN/logs/fastcgi.log" > "$RUN/logs/fastcgi.out" 2>&1 &
echo $! > "$RUN/fastcgi.pid"
wait_port "$FCGI_PORT"

# 3. nginx in front of it, with the config shipped in deploy/
sed -e "s#@RUN@#$RUN#g" -e "s#@ROOT@#$WEB#g" -e "s#@WEB_PORT@#$WEB_PORT#g" -e "s#@FCGI_PORT@#$FCGI_PORT#g" \
  "$REPO/deploy/nginx.conf" > "$RUN/nginx.conf"
nginx -c "$RUN/nginx.conf" -p "$RUN" > "$RUN/logs/nginx.out" 2>&1 &
echo $! > "$RUN/nginx.pid.start"
wait_port "$WEB_PORT"

echo "ELVODEX runs at http://127.0.0.1:$WEB_PORT/  (log in at http://127.0.0.1:$WEB_PORT/account/Login)"
echo "seeded login: admin@elvodex.local  password: Elvodex#2026"
echo "stop with: bash deploy/stop.sh"
