#!/usr/bin/env bash
# Firebird for the master database, the mailbox cache and the FileSystemInternal stores. Idempotent, no input.
# - the embedded engine (libfbclient.so.2 with plugins/libEngine12.so) that FirebirdClient's ServerType=Embedded loads;
# - the Firebird server on localhost:3050, which opens the database files where the program's own Firebird is
#   missing (FirebirdEmbeddedDatabase.Initialize: the embedded engine hangs in isc_detach_database inside Mono).
#   It runs as root so that it can create database files in any directory the program names; SYSDBA's password
#   is the one the program uses (masterkey).
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive
need=()
for p in firebird3.0-server-core libfbclient2 firebird3.0-server firebird3.0-utils; do
  dpkg -s "$p" >/dev/null 2>&1 || need+=("$p")
done
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  apt-get install -y -qq "${need[@]}" >/dev/null
fi
# FirebirdClient looks for the client library by the name fbembed/fbclient on the loader path.
lib=$(ls /usr/lib/*/libfbclient.so.2 2>/dev/null | head -1)
[ -n "$lib" ] && [ ! -e "$(dirname "$lib")/libfbclient.so" ] && ln -s "$lib" "$(dirname "$lib")/libfbclient.so"
if ! (exec 3<>/dev/tcp/127.0.0.1/3050) 2>/dev/null; then
  echo "alter user SYSDBA password 'masterkey';" > /tmp/firebird-sysdba.sql
  isql-fb -q -user SYSDBA -i /tmp/firebird-sysdba.sql /var/lib/firebird/3.0/system/security3.fdb
  rm -f /tmp/firebird-sysdba.sql
  mkdir -p /run/firebird3.0
  /usr/sbin/fbguard -daemon -forever
  for i in $(seq 1 50); do (exec 3<>/dev/tcp/127.0.0.1/3050) 2>/dev/null && break; sleep 0.2; done
fi
exit 0
