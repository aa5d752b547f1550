#!/usr/bin/env bash
# Deploys FOLDER into CONTAINER of a local Azurite through the shared-key deployer:
#   bash example/run.sh CONTAINER FOLDER [all|changes] [key=value ...]
# Azurite keeps its blobs in .azurite/ between runs; one already answering on the port is used as it is.
set -uo pipefail
[ $# -ge 2 ] || { echo "usage: bash example/run.sh CONTAINER FOLDER [all|changes] [key=value ...]" >&2; exit 2; }
container=$1
folder=$(realpath "$2") || exit 2
shift 2
mode=all
if [ "${1:-}" = all ] || [ "${1:-}" = changes ]; then mode=$1; shift; fi
cd "$(dirname "$0")/.."
source ./azurite.sh
port=${AZURITE_PORT:-10000}
trap stop_azurite EXIT
if ! azurite_answers "$port"; then
    mkdir -p .azurite
    start_azurite "$port" --location .azurite > .azurite/azurite.log || { echo "Azurite did not start, see .azurite/azurite.log" >&2; exit 1; }
fi
blob_uri="http://127.0.0.1:$port/$AZURITE_ACCOUNT"

# Azurite starts empty, while the deployers expect the container to exist: one Create Container call,
# signed with the account key (Shared Key; path-style URLs put the account in the resource twice).
date=$(LC_ALL=C TZ=GMT date '+%a, %d %b %Y %H:%M:%S GMT')
version=2021-12-02
to_sign="PUT\n\n\n\n\n\n\n\n\n\n\n\nx-ms-date:$date\nx-ms-version:$version\n/$AZURITE_ACCOUNT/$AZURITE_ACCOUNT/$container\nrestype:container"
hex_key=$(printf %s "$AZURITE_KEY" | base64 -d | od -An -tx1 | tr -d ' \n')
signature=$(printf '%b' "$to_sign" | openssl dgst -sha256 -mac HMAC -macopt "hexkey:$hex_key" -binary | base64 -w0)
status=$(curl -s -o /dev/null -w '%{http_code}' -X PUT -H "Content-Length: 0" -H "x-ms-date: $date" \
    -H "x-ms-version: $version" -H "Authorization: SharedKey $AZURITE_ACCOUNT:$signature" "$blob_uri/$container?restype=container")
case $status in
    201) echo "Made container $container." ;;
    409) ;;
    *) echo "Could not make container $container (HTTP $status)." >&2; exit 1 ;;
esac

dotnet run --project example -- "Azure Blob Storage (Connection Details)" "$mode" "$folder" \
    "blobUri=$blob_uri" "accountName=$AZURITE_ACCOUNT" "accountKey=$AZURITE_KEY" "containerName=$container" "$@"
