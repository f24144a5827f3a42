#!/usr/bin/env bash
# Starts PostgreSQL and the SQL Server stand-in, builds the library and runs the tests.
set -euo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all  # Mono maps the Windows paths (backslashes) the library builds
scripts/start-services.sh
dotnet test tests
