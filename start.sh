#!/bin/bash
# Starts BelleRia: builds if needed, then the SQL Server stand-in (stubs/SqlServer with db/*.sql),
# fastcgi-mono-server4 (site/) and nginx on 127.0.0.1, and prints the site's address.
#   ./start.sh               runs until Ctrl-C, then stops them all
#   ./start.sh --background  returns once the site answers; ./start.sh --stop stops it
# Ports: PORT (site, 8080), FCGI_PORT (9001); the stand-in listens on the port of site/Web.config's ConnectionString.
set -e
cd "$(dirname "$0")"
ROOT=$PWD RUN=$PWD/run
PORT=${PORT:-8080} FCGI_PORT=${FCGI_PORT:-9001} DB_PORT=$(grep -o '127.0.0.1,[0-9]*' site/Web.config | head -1 | cut -d, -f2)

stop() {
  for p in nginx fastcgi sqlserver smtp O2OServer PropertyApi JavaEventService; do
    [ -f "$RUN/$p.pid" ] && kill "$(cat "$RUN/$p.pid")" 2>/dev/null || true
    rm -f "$RUN/$p.pid"
  done
}
MODE=$1
[ "$MODE" = "--stop" ] && { stop; exit 0; }
stop

command -v mono >/dev/null && command -v fastcgi-mono-server4 >/dev/null && command -v nginx >/dev/null && command -v curl >/dev/null ||
  { apt-get update && apt-get install -y mono-complete mono-fastcgi-server4 nginx-light curl; }

# Build when site/bin is missing or older than the sources.
if [ ! -f site/bin/BelleRia.dll ] || [ -n "$(find src stubs BelleRia.csproj -newer site/bin/BelleRia.dll \( -name '*.cs' -o -name '*.csproj' \) -not -path 'stubs/SqlServer/*' 2>/dev/null | head -1)" ]; then
  dotnet build BelleRia.csproj -c Release -o site/bin
fi
SQLDLL=stubs/SqlServer/bin/Release/net10.0/SqlServer.dll
if [ ! -f $SQLDLL ] || [ -n "$(find stubs/SqlServer -name '*.cs' -newer $SQLDLL | head -1)" ]; then
  dotnet build stubs/SqlServer/SqlServer.csproj -c Release
fi

mkdir -p "$RUN/db" "$RUN/log" "$RUN/nginx"
trap stop EXIT; trap 'exit 130' INT TERM
dotnet $SQLDLL "$DB_PORT" "$RUN/db" db/core.sql $(ls db/*.sql | grep -v db/core.sql) >"$RUN/log/sqlserver.log" 2>&1 &
echo $! >"$RUN/sqlserver.pid"
until (echo >/dev/tcp/127.0.0.1/$DB_PORT) 2>/dev/null; do
  kill -0 "$(cat "$RUN/sqlserver.pid")" 2>/dev/null || { echo "BelleRia: the SQL Server stand-in stopped, see run/log/sqlserver.log" >&2; exit 1; }
  sleep 0.5
done
# The outside servers the jobs call (their addresses are in db/*.sql settings and site/Server.config); mail goes to a
# debugging SMTP server that prints each mail into run/log/smtp.log.
for s in "O2OServer 8094" "PropertyApi 8095 belleria belleria belleria belleria" "JavaEventService 8096"; do
  set -- $s; DLL=stubs/$1/bin/Release/net10.0/$1.dll
  [ -f $DLL ] || dotnet build stubs/$1/$1.csproj -c Release >/dev/null
  dotnet $DLL "${@:2}" >"$RUN/log/$1.log" 2>&1 &
  echo $! >"$RUN/$1.pid"
done
python3 -m smtpd -n -c DebuggingServer 127.0.0.1:2525 >"$RUN/log/smtp.log" 2>&1 &
echo $! >"$RUN/smtp.pid"
fastcgi-mono-server4 /applications=/:"$ROOT/site" /socket=tcp:127.0.0.1:$FCGI_PORT >"$RUN/log/fastcgi.log" 2>&1 &
echo $! >"$RUN/fastcgi.pid"
cat >"$RUN/nginx.conf" <<EOF
daemon off; pid $RUN/nginx/nginx.pid; error_log $RUN/log/nginx-error.log;
events {}
http {
  access_log off; client_body_temp_path $RUN/nginx; fastcgi_temp_path $RUN/nginx;
  server {
    listen 127.0.0.1:$PORT; root $ROOT/site;
    location / { fastcgi_pass 127.0.0.1:$FCGI_PORT; include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO ""; fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name; }
  }
}
EOF
nginx -c "$RUN/nginx.conf" -p "$RUN/nginx" -e "$RUN/log/nginx-error.log" >>"$RUN/log/nginx-error.log" 2>&1 &
echo $! >"$RUN/nginx.pid"

# Mono starts the application on the first request: wait until it answers (nginx says 502 until then).
for i in $(seq 120); do
  case $(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$PORT/") in 000|502|504) ;; *) break ;; esac
  [ $i = 120 ] && { echo "BelleRia: the site does not answer, see run/log" >&2; exit 1; }
  sleep 1
done
echo "BelleRia: http://127.0.0.1:$PORT/  (server API: http://127.0.0.1:$PORT/newseeserver.aspx, logs in run/log)"
if [ "$MODE" = "--background" ]; then trap - EXIT; exit 0; fi
wait
