#!/usr/bin/env bash
set -e
command -v pg_ctlcluster >/dev/null || (apt-get update && apt-get install -y postgresql)
service postgresql start || (rm -f /var/run/postgresql/.s.*.lock && service postgresql start)
su postgres -c "psql -c \"ALTER USER postgres PASSWORD 'postgres'\" -c 'DROP DATABASE IF EXISTS onlineszamla' -c 'CREATE DATABASE onlineszamla'"
su postgres -c "psql -v ON_ERROR_STOP=1 -d onlineszamla" < "$(dirname "$0")/schema.sql"
