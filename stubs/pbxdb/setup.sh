#!/usr/bin/env bash
# Sets up this machine as the phone system's host for the relay: installs the phone system's
# 3CXPhoneSystem.ini stand-in where the relay looks for it, and starts a local PostgreSQL server
# holding the phone system database stand-in (schema.sql). Run as root.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"

mkdir -p /var/lib/3cxpbx/Bin
cp "$here/../3cx/3CXPhoneSystem.ini" /var/lib/3cxpbx/Bin/3CXPhoneSystem.ini

if ! command -v pg_ctlcluster >/dev/null; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null
fi
version=$(ls /usr/lib/postgresql | sort -n | tail -1)
pg_lsclusters -h | grep -q "^$version main" || pg_createcluster "$version" main >/dev/null
pg_ctlcluster "$version" main start 2>/dev/null || true

psql_pg() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -q "$@"; }
psql_pg -c "SET client_min_messages TO WARNING" -c "DROP DATABASE IF EXISTS database_single" -c "DROP ROLE IF EXISTS phonesystem" \
  -c "CREATE ROLE phonesystem LOGIN PASSWORD 'phonesystem'" -c "CREATE DATABASE database_single OWNER phonesystem"
PGPASSWORD=phonesystem psql -h 127.0.0.1 -U phonesystem -d database_single -v ON_ERROR_STOP=1 -q -f "$here/schema.sql"
