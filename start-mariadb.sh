#!/usr/bin/env bash
# Starts a throwaway MariaDB for the project on 127.0.0.1:3307 with database AdsMng and src/schema.sql loaded.
# Run again while that server is up, it changes nothing.
set -euo pipefail
cd "$(dirname "$0")"
DATA=/tmp/adsmng-mariadb
client() { mariadb --protocol=tcp -h 127.0.0.1 -P 3307 -u root "$@"; }
if client -e 'SELECT 1' >/dev/null 2>&1; then exit 0; fi
if ! command -v mariadbd >/dev/null; then
  apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
rm -rf "$DATA" && mkdir -p "$DATA"
mariadb-install-db --user=root --auth-root-authentication-method=normal --datadir="$DATA" >/dev/null
mariadbd --user=root --datadir="$DATA" --bind-address=127.0.0.1 --port=3307 --socket="$DATA/mysqld.sock" >"$DATA.log" 2>&1 &
for _ in $(seq 60); do client -e 'SELECT 1' >/dev/null 2>&1 && break; sleep 1; done
client -e 'CREATE DATABASE AdsMng'
client AdsMng < src/schema.sql
