#!/usr/bin/env bash
# Stops what scripts/start.sh started.
top=$(cd "$(dirname "$0")/.." && pwd)
run=$top/.run
[ -f "$run/nginx.pid" ] && nginx -c "$run/nginx.conf" -s stop 2>/dev/null
for p in fastcgi zoho sqlserver; do
    [ -f "$run/$p.pid" ] && kill "$(cat "$run/$p.pid")" 2>/dev/null; rm -f "$run/$p.pid"
done
pkill -f "fastcgi-mono-server4.exe.*$top/Site" 2>/dev/null
[ -f "$run/mysqld.pid" ] && kill "$(cat "$run/mysqld.pid")" 2>/dev/null
for i in $(seq 30); do [ -f "$run/mysqld.pid" ] || break; sleep 1; done
true
