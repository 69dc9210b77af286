#!/usr/bin/env bash
# Starts PostgreSQL (creating the database from db/ when absent), the mail sink, the site under
# fastcgi-mono-server4 and nginx on 127.0.0.1:8080.
set -e
raiz=$(cd "$(dirname "$0")/.." && pwd)
dotnet build "$raiz/src/ProyectoCalidad.WebUI.csproj" -nologo -v q
[ -d "$raiz/src/Scripts/node_modules" ] || npm install --prefix "$raiz/src/Scripts" --no-audit --no-fund
pg_ctlcluster 15 main start 2>/dev/null || true
until pg_isready -h 127.0.0.1 -q; do sleep 1; done
su postgres -c "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname='proyectocalidad'\"" | grep -q 1 ||
  su postgres -c "psql -qc \"CREATE ROLE proyectocalidad LOGIN SUPERUSER PASSWORD 'proyectocalidad'\""
if ! su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname='proyectocalidad'\"" | grep -q 1; then
  su postgres -c "createdb -O proyectocalidad proyectocalidad"
  for f in schema functions seed; do
    PGPASSWORD=proyectocalidad psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U proyectocalidad proyectocalidad -f "$raiz/db/$f.sql"
  done
fi
if ! pgrep -f "smtpd -n -c DebuggingServer" >/dev/null; then
  nohup python3 -u -m smtpd -n -c DebuggingServer 127.0.0.1:2525 >/tmp/proyectocalidad-mail.log 2>&1 &
fi
fcgi=$(cat /tmp/proyectocalidad-fcgi.pid 2>/dev/null || true)
if [ -n "$fcgi" ] && kill "$fcgi" 2>/dev/null; then
  for i in $(seq 1 20); do kill -0 "$fcgi" 2>/dev/null || break; sleep 1; done
  kill -9 "$fcgi" 2>/dev/null || true
fi
cd "$raiz/src"
rm -f /tmp/proyectocalidad-fcgi.sock
MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:"$raiz/src" /socket=unix:/tmp/proyectocalidad-fcgi.sock >/tmp/proyectocalidad-site.log 2>&1 &
echo $! >/tmp/proyectocalidad-fcgi.pid
for i in $(seq 1 30); do [ -S /tmp/proyectocalidad-fcgi.sock ] && break; sleep 1; done
chmod 666 /tmp/proyectocalidad-fcgi.sock
[ -f /tmp/proyectocalidad-nginx.pid ] && kill "$(cat /tmp/proyectocalidad-nginx.pid)" 2>/dev/null && sleep 1
nginx -c "$raiz/scripts/nginx.conf"
for i in $(seq 1 120); do
  [ "$(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:8080/Account/Login")" = 200 ] && echo "Sitio: http://127.0.0.1:8080/" && exit 0
  sleep 2
done
echo "El sitio no responde: vea /tmp/proyectocalidad-site.log" >&2
exit 1
