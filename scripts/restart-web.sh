#!/usr/bin/env bash
# Restarts the Mono FastCGI host so that App_Code and bin/ changes are picked up.
top=$(cd "$(dirname "$0")/.." && pwd)
run=$top/.run
[ -f "$run/fastcgi.pid" ] && kill "$(cat "$run/fastcgi.pid")" 2>/dev/null
pkill -f "fastcgi-mono-server4.exe.*$top/Site" 2>/dev/null
for i in $(seq 30); do pgrep -f "fastcgi-mono-server4.exe.*$top/Site" > /dev/null || break; sleep 1; done
MONO_IOMAP=all fastcgi-mono-server4 --applications=/:"$top/Site" --socket=tcp:127.0.0.1:9000 \
    > "$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"
