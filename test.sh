#!/usr/bin/env bash
# Builds the plug-in, its host stand-in and its tests, and runs the tests against a local
# PostgreSQL through ODBC: installs what is missing, starts PostgreSQL, creates the test role
# and database, then runs `dotnet test` under Xvfb (for the login dialog).
set -euo pipefail
cd "$(dirname "$0")"

missing=""
for package in mono-devel unixodbc odbc-postgresql postgresql xvfb xauth; do
    dpkg -s "$package" >/dev/null 2>&1 || missing="$missing $package"
done
if [ -n "$missing" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi

pg_lsclusters -h | while read -r version cluster port status rest; do
    [ "$status" = online ] || pg_ctlcluster "$version" "$cluster" start
done
psql_postgres() { runuser -u postgres -- psql -qtA -c "$1"; }
[ "$(psql_postgres "select 1 from pg_roles where rolname = 'automate'")" = 1 ] \
    || psql_postgres "create role automate login password 'automate'"
[ "$(psql_postgres "select 1 from pg_database where datname = 'automate'")" = 1 ] \
    || psql_postgres "create database automate owner automate"

xvfb-run -a dotnet test tests "$@"
