#!/usr/bin/env bash
# Installs what the library needs here (Mono, MariaDB, PostgreSQL), starts both servers and sets
# their accounts to the ones the code's connection strings name.
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive
if [ ! -f /usr/lib/mono/4.5/Mono.Data.Sqlite.dll ] || ! command -v mysqld >/dev/null || ! command -v pg_ctlcluster >/dev/null; then
    apt-get update -q
    apt-get install -y -q mono-devel libmono-sqlite4.0-cil mariadb-server postgresql
fi

service mariadb start
mysql -u root -e "ALTER USER root@localhost IDENTIFIED VIA mysql_native_password USING PASSWORD('YOUR_PASSWORD') OR unix_socket"

pg_ctlcluster "$(ls /etc/postgresql | sort -V | tail -n 1)" main start || true
su postgres -c "psql -q -c \"ALTER USER postgres PASSWORD 'YOUR_PASSWORD'\""
