#!/usr/bin/env bash
# Runs a command (a program of this project, with mono) on this host with the stand-ins: builds
# the Windows DLL stand-ins if needed, starts the feed stand-in if it isn't running, adds its
# certificate to the user's Mono trust store, and points the program at them.
# Settings: MSI_PRODUCTS (installed products file, default win32/products.txt), WININET_OFFLINE=1
# (Windows' "work offline"), FEEDS_PORT (the feed stand-in's port, default 8765).
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
port=${FEEDS_PORT:-8765}

make -s -C "$here/win32"
cert-sync --user "$here/feeds/feeds.example.pem" >/dev/null
if ! (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then
  python3 "$here/feeds/server.py" "$port" >/dev/null 2>&1 &
  until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do sleep 0.1; done
fi

export LD_LIBRARY_PATH="$here/win32${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
export MSI_PRODUCTS="${MSI_PRODUCTS:-$here/win32/products.txt}"
export http_proxy="http://127.0.0.1:$port"
exec "$@"
