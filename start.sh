#!/usr/bin/env bash
# Start: builds, starts the servers' stand-ins (stubs/Servers), runs the player (stubs/UnityPlayer) with the
# proxy and CA settings, and stops the servers after. Arguments go to the player: [--seconds N] [--data DIR].
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Game.sln --nologo -v q -clp:ErrorsOnly
log=$(mktemp)
dotnet stubs/Servers/bin/Debug/net10.0/Servers.dll > "$log" 2>&1 &
servers=$!
trap 'kill $servers 2>/dev/null || true; wait $servers 2>/dev/null || true; sed "s/^/[Servers] /" "$log"; rm -f "$log"' EXIT
for _ in $(seq 300); do
    grep -q '^game udp ' "$log" && break
    kill -0 $servers 2>/dev/null || exit 1
    sleep 0.1
done
proxy=$(sed -n 's/^proxy //p' "$log")
[ -n "$proxy" ] || exit 1
HTTPS_PROXY=$proxy HTTP_PROXY=$proxy SSL_CERT_FILE=$PWD/stubs/Servers/ca/ca.pem \
    dotnet stubs/UnityPlayer/bin/Debug/net10.0/UnityPlayer.dll "$@"
