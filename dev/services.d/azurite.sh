#!/usr/bin/env bash
# Azure blob storage for the stored files: azurite (npm) on 127.0.0.1:10000, data under /tmp.
set -euo pipefail
command -v azurite-blob >/dev/null || npm install -g --silent azurite >/dev/null
answers() { curl -s -o /dev/null "http://127.0.0.1:10000/devstoreaccount1?comp=list"; }
if ! answers; then
  mkdir -p /tmp/azurite
  nohup azurite-blob --blobHost 127.0.0.1 --blobPort 10000 --location /tmp/azurite --skipApiVersionCheck --loose \
    >/tmp/azurite/azurite.log 2>&1 &
  for _ in $(seq 60); do answers && break; sleep 1; done
fi
answers
