#!/usr/bin/env bash
# Starts everything the site needs, all on this machine: MariaDB (own data folder under .run/,
# loaded from DatabaseChanges/), the SQL Server stand-in, the Zoho stand-in and the web host
# (nginx + fastcgi-mono-server4) at http://127.0.0.1:8080/. Run scripts/build.sh first.
set -euo pipefail
top=$(cd "$(dirname "$0")/.." && pwd)
run=$top/.run
mkdir -p "$run"
export MONO_IOMAP=all

# MariaDB
if [ ! -d "$run/mariadb/mysql" ]; then
    mariadb-install-db --datadir="$run/mariadb" --user=root --auth-root-authentication-method=normal \
        --skip-test-db > "$run/mariadb-install.log" 2>&1
fi
mariadbd --datadir="$run/mariadb" --user=root --bind-address=127.0.0.1 --port=3306 \
    --socket="$run/mysqld.sock" --pid-file="$run/mysqld.pid" > "$run/mariadb.log" 2>&1 &
for i in $(seq 60); do mariadb -h127.0.0.1 -uroot -e 'SELECT 1' > /dev/null 2>&1 && break; sleep 1; done
mariadb -h127.0.0.1 -uroot -e 'CREATE DATABASE IF NOT EXISTS TimeAttendance CHARACTER SET utf8mb4'
# Load order: the base file, then every script in file-name (version) order.
for f in "$top/DatabaseChanges/00_Base.sql" $(ls "$top"/DatabaseChanges/*.sql | grep -v '/00_Base.sql$' | sort -V); do
    mariadb -h127.0.0.1 -uroot TimeAttendance < "$f"
done

# SQL Server stand-in (TDS on 127.0.0.1:1433)
dotnet "$top/stubs/SqlServer/out/SqlServer.dll" > "$run/sqlserver.log" 2>&1 &
echo $! > "$run/sqlserver.pid"

# Zoho stand-in: accounts.zoho.com and people.zoho.com point here, with a trusted local CA.
bash "$top/scripts/zoho-hosts.sh"
dotnet "$top/stubs/Zoho/out/Zoho.dll" --cert "$run/zoho/cert.pem" --key "$run/zoho/key.pem" > "$run/zoho.log" 2>&1 &
echo $! > "$run/zoho.pid"

# Web host
fastcgi-mono-server4 --applications=/:"$top/Site" --socket=tcp:127.0.0.1:9000 \
    > "$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"
sed "s#@RUN@#$run#g; s#@SITE@#$top/Site#g" "$top/conf/nginx.conf" > "$run/nginx.conf"
nginx -c "$run/nginx.conf"
for i in $(seq 120); do
    curl -sf -o /dev/null -m 60 http://127.0.0.1:8080/Login.aspx && break; sleep 1
done
echo "Site at http://127.0.0.1:8080/"
