#!/usr/bin/env bash
# PostgreSQL for the "PostgreSQL" store type: Debian's postgresql on localhost:5432 with the role rrtest (password
# rrtest, may create databases: a test creates its store's database). Idempotent, no input.
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive
if ! dpkg -s postgresql >/dev/null 2>&1; then
  apt-get -o DPkg::Lock::Timeout=600 update -qq
  apt-get -o DPkg::Lock::Timeout=600 install -y -qq postgresql >/dev/null
fi
if ! (exec 3<>/dev/tcp/127.0.0.1/5432) 2>/dev/null; then
  [ -n "$(pg_lsclusters -h)" ] || pg_createcluster --start-conf=manual "$(ls /usr/lib/postgresql | sort -n | tail -1)" main
  read -r version cluster _ < <(pg_lsclusters -h | head -1)
  pg_ctlcluster "$version" "$cluster" start
  for i in $(seq 1 50); do (exec 3<>/dev/tcp/127.0.0.1/5432) 2>/dev/null && break; sleep 0.2; done
fi
su postgres -c "psql -q -c \"DO \\\$\\\$ BEGIN IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'rrtest') THEN CREATE ROLE rrtest LOGIN CREATEDB PASSWORD 'rrtest'; END IF; END \\\$\\\$;\""
exit 0
