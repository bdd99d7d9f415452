#!/usr/bin/env bash
# Firebird for the master database, the mailbox cache and the FileSystemInternal stores: the embedded engine
# (libfbclient.so.2 with plugins/libEngine12.so) that FirebirdClient's ServerType=Embedded loads. Idempotent, no input.
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive
need=()
for p in firebird3.0-server-core libfbclient2; do
  dpkg -s "$p" >/dev/null 2>&1 || need+=("$p")
done
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  apt-get install -y -qq "${need[@]}" >/dev/null
fi
# FirebirdClient looks for the client library by the name fbembed/fbclient on the loader path.
lib=$(ls /usr/lib/*/libfbclient.so.2 2>/dev/null | head -1)
[ -n "$lib" ] && [ ! -e "$(dirname "$lib")/libfbclient.so" ] && ln -s "$lib" "$(dirname "$lib")/libfbclient.so"
exit 0
