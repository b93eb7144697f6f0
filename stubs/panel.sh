#!/usr/bin/env bash
# Stand-in for the alarm panel and its modem: starts the panel stand-in (stubs/Panel) on the far end of
# a socat pty pair whose near end is the link LINK in the working folder, named like a COM port.
#   stubs/panel.sh LINK --map FILE [options of stubs/Panel/Program.cs]
#   stubs/panel.sh --tcp PORT --map FILE
here=$(cd "$(dirname "$0")" && pwd)
panel="$here/Panel/bin/Debug/net48/Panel.exe"
if [ "$1" = "--tcp" ]; then exec mono "$panel" "$@"; fi
link=$1; shift
side=$(mktemp -u /tmp/panel-pty.XXXXXX)
socat pty,rawer,link="$link" pty,rawer,link="$side" &
socat_pid=$!
trap 'kill $socat_pid $panel_pid 2>/dev/null; rm -f "$link"' EXIT
trap 'exit 0' TERM INT
while [ ! -e "$link" ] || [ ! -e "$side" ]; do sleep 0.1; done
mono "$panel" --port "$side" "$@" &
panel_pid=$!
wait $panel_pid
