#!/usr/bin/env bash
# Installs what a new machine lacks, builds, starts all that the tests need (scripts/start.sh) and runs the tests
# against the started service.
set -euo pipefail
ROOT=$(cd "$(dirname "$0")/.." && pwd)
bash "$ROOT/scripts/start.sh"
dotnet test "$ROOT/tests/CargoExchangeEway.Tests" -nologo
