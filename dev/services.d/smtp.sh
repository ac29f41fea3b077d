#!/usr/bin/env bash
# SMTP relay and the receiving (MX) host of the mail tests: Debian's python3-aiosmtpd on 127.0.0.1:2526, with
# STARTTLS on a local certificate for 127.0.0.1 that the system trusts (the relay and the couriers check it); each
# message is written to the maildir /tmp/smtp/maildir, where the tests read it.
set -euo pipefail
if ! /usr/bin/python3 -c "import aiosmtpd" 2>/dev/null; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq python3-aiosmtpd >/dev/null
fi
dir=/var/lib/torrozo-smtp
if [ ! -f $dir/cert.pem ]; then
  mkdir -p $dir
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=127.0.0.1 -addext subjectAltName=IP:127.0.0.1 \
    -keyout $dir/key.pem -out $dir/cert.pem 2>/dev/null
fi
if ! cmp -s $dir/cert.pem /usr/local/share/ca-certificates/torrozo-smtp.crt; then
  cp $dir/cert.pem /usr/local/share/ca-certificates/torrozo-smtp.crt
  update-ca-certificates >/dev/null
fi
answers() { /usr/bin/python3 -c "import smtplib; smtplib.SMTP('127.0.0.1', 2526, timeout=2).quit()" 2>/dev/null; }
if ! answers; then
  mkdir -p /tmp/smtp/maildir/{cur,new,tmp}
  nohup /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2526 --tlscert $dir/cert.pem --tlskey $dir/key.pem --no-requiretls \
    -c aiosmtpd.handlers.Mailbox /tmp/smtp/maildir >/tmp/smtp/server.log 2>&1 &
  for _ in $(seq 30); do answers && break; sleep 1; done
fi
answers
