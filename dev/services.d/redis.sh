#!/usr/bin/env bash
# Redis (OeCore.DataCacheRedis) on 127.0.0.1:6379: installed with apt-get only when missing,
# started only when nothing answers there.
set -euo pipefail
if ! command -v redis-server >/dev/null; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq redis-server >/dev/null
fi
ping() { redis-cli -h 127.0.0.1 -p 6379 ping 2>/dev/null | grep -q PONG; }
ping || redis-server --bind 127.0.0.1 --port 6379 --daemonize yes --save "" --appendonly no --dir /tmp >/dev/null
for _ in $(seq 30); do ping && exit 0; sleep 1; done
echo "redis-server did not answer on 127.0.0.1:6379" >&2
exit 1
