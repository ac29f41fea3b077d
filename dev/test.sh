#!/usr/bin/env bash
# The README's test command: starts the local hosts, then builds and runs the tests.
set -euo pipefail
cd "$(dirname "$0")/.."
bash dev/services.sh
dotnet test TorroZo.sln
