#!/usr/bin/env bash
# Starts TorraVia with its servers: the footprint/licence server replacement (stubs/FootprintServer) on
# this machine, the settings pointed at it, then the program (stubs/Host), which reads commands from
# standard input.  Usage: ./start.sh [--size 1400x800] [< commands.txt]
set -euo pipefail
root=$(dirname "$0")
export TORRAVIA_PREFERENCES="${TORRAVIA_PREFERENCES:-$HOME/.local/share/TorraVia/preferences.json}"
dotnet build "$root/stubs/FootprintServer" -v q -nologo >&2
dotnet build "$root/stubs/Host" -v q -nologo >&2

log=$(mktemp)
dotnet "$root/stubs/FootprintServer/bin/Debug/net10.0/FootprintServer.dll" "$root/stubs/FootprintServer/ticks.txt" \
    --now "${TORRAVIA_NOW:-2026.12.10 14:30:00}" > "$log" &
server=$!
trap 'kill $server 2>/dev/null' EXIT
until grep -q '^AuthUrl ' "$log"; do sleep 0.2; done

python3 - "$log" <<'PY'
import json, os, sys
ports = dict(line.split(' ', 1) for line in open(sys.argv[1]).read().splitlines() if ' ' in line)
path = os.environ['TORRAVIA_PREFERENCES']
prefs = json.load(open(path)) if os.path.exists(path) else {}
prefs.update(HubHost='127.0.0.1', HubPort=ports['hub-port'], FootprintUrl=ports['FootprintUrl'], AuthUrl=ports['AuthUrl'])
os.makedirs(os.path.dirname(os.path.abspath(path)), exist_ok=True)
json.dump(prefs, open(path, 'w'), indent=2)
PY

dotnet "$root/stubs/Host/bin/Debug/net10.0/TorraVia.Host.dll" "$@"
