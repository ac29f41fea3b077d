#!/usr/bin/env bash
# RabbitMQ for the queued jobs: rabbitmq-server (Debian) on 127.0.0.1:5672, user guest.
set -euo pipefail
if ! command -v rabbitmq-server >/dev/null; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq rabbitmq-server >/dev/null
fi
if ! rabbitmqctl -q status >/dev/null 2>&1; then
  export RABBITMQ_NODE_IP_ADDRESS=127.0.0.1 RABBITMQ_MNESIA_BASE=/tmp/rabbitmq/mnesia RABBITMQ_LOG_BASE=/tmp/rabbitmq/log
  mkdir -p /tmp/rabbitmq && chown -R rabbitmq:rabbitmq /tmp/rabbitmq 2>/dev/null || true
  nohup rabbitmq-server >/tmp/rabbitmq/server.log 2>&1 &
  rabbitmqctl -q wait --timeout 120 "${RABBITMQ_MNESIA_BASE}/rabbit@$(hostname -s).pid" >/dev/null 2>&1 ||
    for _ in $(seq 120); do rabbitmqctl -q status >/dev/null 2>&1 && break; sleep 1; done
fi
rabbitmqctl -q status >/dev/null
