#!/usr/bin/env bash
# Installs (with apt-get, only when missing) and starts the local hosts that the tests and the
# example use, all on 127.0.0.1.
set -euo pipefail
need=()
command -v pg_ctlcluster >/dev/null || need+=(postgresql)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi

# PostgreSQL: the core database, user and password torrozo.
ver=$(ls /usr/lib/postgresql | sort -n | tail -1)
pg_lsclusters -h | grep -q "^$ver main" || pg_createcluster "$ver" main >/dev/null
pg_ctlcluster "$ver" main start >/dev/null 2>&1 || true
for _ in $(seq 30); do pg_isready -q -h 127.0.0.1 && break; sleep 1; done
su postgres -c "psql -tAc \"select 1 from pg_roles where rolname='torrozo'\"" | grep -q 1 ||
  su postgres -c "psql -qc \"create role torrozo login superuser password 'torrozo'\""
su postgres -c "psql -tAc \"select 1 from pg_database where datname='torrozo'\"" | grep -q 1 ||
  su postgres -c "createdb -O torrozo torrozo"

# The other hosts: one script each.
for script in "$(dirname "$0")"/services.d/*.sh; do
  [ -e "$script" ] && bash "$script"
done
exit 0
