#!/usr/bin/env bash
# Builds and runs the tests against an Azurite blob service of their own, in memory, and stops that
# Azurite again whether the tests pass or fail.
set -euo pipefail
cd "$(dirname "$0")/.."
source ./azurite.sh
port=${AZURITE_TEST_PORT:-10010}
trap stop_azurite EXIT
start_azurite "$port" --inMemoryPersistence
export AZURITE_BLOB_URI="http://127.0.0.1:$port/$AZURITE_ACCOUNT" AZURITE_ACCOUNT AZURITE_KEY
dotnet test tests
