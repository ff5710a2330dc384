#!/usr/bin/env bash
# Starts the phone stand-in (stubs/MobileHost) against the server stand-in (stubs/FastTrackApi).
# Builds both quietly; starts the server in the background on a loopback port unless one answers
# there already, and leaves it running so that a second run of the phone (a restart) finds the same
# server state. `stubs/start.sh stop` stops the server started here.
# Environment: FASTTRACK_PORT (default 5080), FASTTRACK_DATA (the phone's data folder),
# FASTTRACK_POSITION (lat,lon). Commands are read from stdin (see README).
set -euo pipefail

ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
PORT="${FASTTRACK_PORT:-5080}"
[[ "$PORT" =~ ^[0-9]+$ ]] || { echo "FASTTRACK_PORT must be a port number" >&2; exit 2; }
URL="http://127.0.0.1:$PORT"
RUNDIR="${TMPDIR:-/tmp}"
PIDFILE="$RUNDIR/fasttrack-server-$PORT.pid"
LOG="$RUNDIR/fasttrack-server-$PORT.log"
export FASTTRACK_DATA="${FASTTRACK_DATA:-${RUNDIR%/}/fasttrack-phone}"

ours() { [[ -f "$PIDFILE" ]] && grep -qa FastTrackApi "/proc/$(cat "$PIDFILE")/cmdline" 2>/dev/null; }

if [[ "${1:-}" == "stop" ]]; then
    if ours; then
        kill "$(cat "$PIDFILE")" && echo "server stand-in on $URL stopped"
    else
        echo "no server stand-in started here on $URL"
    fi
    rm -f "$PIDFILE"
    exit 0
fi

ping() { curl -fsS -o /dev/null --max-time 2 "$URL/api/ping" 2>/dev/null; }

build() {
    local out
    if ! out="$(dotnet build "$ROOT/$1" -v q -nologo -clp:ErrorsOnly 2>&1)"; then
        echo "$out" >&2
        echo "build of $1 failed" >&2
        return 1
    fi
}

build stubs/MobileHost
if ! ping; then
    if build stubs/FastTrackApi; then
        nohup dotnet "$ROOT/stubs/FastTrackApi/bin/Debug/net10.0/FastTrackApi.dll" --urls "$URL" >"$LOG" 2>&1 </dev/null &
        echo $! >"$PIDFILE"
        for _ in $(seq 1 150); do
            ping && break
            ours || break
            sleep 0.2
        done
    fi
    ping || echo "(no server stand-in answering on $URL, log: $LOG; the phone runs without it)" >&2
fi

export FASTTRACK_API_URL="$URL"
exec dotnet "$ROOT/stubs/MobileHost/bin/Debug/net10.0/MobileHost.dll"
