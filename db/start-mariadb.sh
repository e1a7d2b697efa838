#!/bin/bash
# Starts the private MariaDB (SQL Server's replacement here) and creates the databases; safe to run twice.
set -e
. "$(dirname "$0")/settings"
sql() { mariadb --protocol=TCP -h 127.0.0.1 -P "$CMS_DB_PORT" -u root "$@"; }
if ! sql -e 'SELECT 1' >/dev/null 2>&1; then
  opts=(--no-defaults --user=root --datadir="$CMS_DB_DIR/data" --lower-case-table-names=1)
  if [ ! -d "$CMS_DB_DIR/data/mysql" ]; then
    mkdir -p "$CMS_DB_DIR/data"
    mariadb-install-db "${opts[@]}" --auth-root-authentication-method=normal >"$CMS_DB_DIR/install.log" 2>&1
  fi
  setsid /usr/sbin/mariadbd "${opts[@]}" --bind-address=127.0.0.1 --port="$CMS_DB_PORT" \
    --socket="$CMS_DB_DIR/mysqld.sock" --pid-file="$CMS_DB_DIR/mysqld.pid" --sql-mode=MSSQL \
    --log-error="$CMS_DB_DIR/error.log" </dev/null >/dev/null 2>&1 &
  for i in $(seq 60); do sql -e 'SELECT 1' >/dev/null 2>&1 && break; sleep 0.5; done
  sql -e 'SELECT 1' >/dev/null || { tail -20 "$CMS_DB_DIR/error.log"; exit 1; }
fi
for d in $CMS_DB_NAMES; do sql -e "CREATE DATABASE IF NOT EXISTS $d"; done
echo "MariaDB is running on 127.0.0.1:$CMS_DB_PORT (data in $CMS_DB_DIR)"
