#!/usr/bin/env bash
# Starts a host with its add-in, as a user would: bash start.sh Word|Excel [documents]
# Builds if needed, puts the database and its folder in place when missing (from the schema), starts
# the web stand-in and points web requests at it, puts the browser stand-in on the PATH, then runs OfficeHost.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
host="${1:-}"
case "$host" in
    Word) addin="$here/OfficeInCloudWord2003Addin2/bin/Debug/net48/OfficeInCloudWord2003Addin2.dll" ;;
    Excel) addin="$here/OfficeInCloudExcel2003Addin2/bin/Debug/net48/OfficeInCloudExcel2003Addin2.dll" ;;
    *) echo "usage: bash start.sh Word|Excel [documents]" >&2; exit 2 ;;
esac
shift
dotnet build "$here/OfficeInCloud.slnx" -nologo -v q > /dev/null
data="${XDG_CONFIG_HOME:-$HOME/.config}/OfficeInCloud"
mkdir -p "$data"
[ -f "$data/OfficeInCloud.mdb" ] || sqlite3 "$data/OfficeInCloud.mdb" < "$here/Utilities/src/OfficeInCloud.sql"
port="${WEB_STAND_IN_PORT:-8642}"
mono "$here/stubs/Web/bin/Debug/net48/WebStandIn.exe" "$port" &
web=$!
trap 'kill $web' EXIT
export http_proxy="http://127.0.0.1:$port" https_proxy="http://127.0.0.1:$port" MONO_IOMAP=all
# "Open in browser" falls back to IExplore.exe from the PATH: the browser stand-in.
export PATH="$here/stubs/Web/IExplore/bin/Debug/net48/launcher:$PATH"
# The host runs from the add-in's folder, so both use the one user32 stand-in there.
mono "$(dirname "$addin")/OfficeHost.exe" "$host" "$addin" "$@"
