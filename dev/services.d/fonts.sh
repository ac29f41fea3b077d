#!/usr/bin/env bash
# A TrueType font for the HTML-to-PDF stand-in (sales documents): installed with apt-get only when missing.
set -euo pipefail
if ! dpkg -s fonts-dejavu-core >/dev/null 2>&1; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq fonts-dejavu-core >/dev/null
fi
