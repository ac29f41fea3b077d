#!/usr/bin/env bash
# SMTP relay for the e-mail sends: Debian's python3-aiosmtpd on 127.0.0.1:2525 (messages are printed to its log).
set -euo pipefail
if ! /usr/bin/python3 -c "import aiosmtpd" 2>/dev/null; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq python3-aiosmtpd >/dev/null
fi
answers() { /usr/bin/python3 -c "import smtplib; smtplib.SMTP('127.0.0.1', 2525, timeout=2).quit()" 2>/dev/null; }
if ! answers; then
  mkdir -p /tmp/smtp
  nohup /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Debugging >/tmp/smtp/server.log 2>&1 &
  for _ in $(seq 30); do answers && break; sleep 1; done
fi
answers
