# Sourced from the project's root by tests/run.sh and example/run.sh: the project's own Azurite
# account (made up, for this emulator only) and how to start Azurite's blob service on this machine.
AZURITE_ACCOUNT=statigendev
AZURITE_KEY=ghuHjLPBBoUzcxRwWJTXZu3ALvMzCtPAAvAdI11RsGroL84VJLYSrvEiOpPTi266EaOeMFVCJIYQe8LcN0Bi4g==
export AZURITE_ACCOUNTS="$AZURITE_ACCOUNT:$AZURITE_KEY"

azurite_answers() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

# start_azurite PORT [azurite-blob options]: installs Azurite when missing, starts its blob service on
# 127.0.0.1:PORT and sets AZURITE_PID once it answers. Azure.Storage.Blobs asks for a service
# version newer than Azurite's, hence --skipApiVersionCheck.
start_azurite() {
    local port=$1
    shift
    [ -x node_modules/.bin/azurite-blob ] || npm ci --no-audit --no-fund || return 1
    node_modules/.bin/azurite-blob --blobHost 127.0.0.1 --blobPort "$port" --disableTelemetry --skipApiVersionCheck --silent "$@" &
    AZURITE_PID=$!
    for _ in $(seq 150); do
        azurite_answers "$port" && return 0
        kill -0 "$AZURITE_PID" 2>/dev/null || return 1
        sleep 0.2
    done
    return 1
}

# Stops the Azurite that start_azurite started, if any, and waits until it has closed.
stop_azurite() {
    if [ -n "${AZURITE_PID:-}" ]; then
        kill "$AZURITE_PID" 2>/dev/null && wait "$AZURITE_PID" 2>/dev/null
    fi
    return 0
}
