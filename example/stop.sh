#!/usr/bin/env bash
# Stops the example's nginx and mono-fastcgi-server4.
RUN="$(cd "$(dirname "$0")" && pwd)/run"
[ -f "$RUN/nginx/nginx.pid" ] && kill "$(cat "$RUN/nginx/nginx.pid")" 2>/dev/null
[ -f "$RUN/fastcgi.pid" ] && kill "$(cat "$RUN/fastcgi.pid")" 2>/dev/null
rm -f "$RUN/nginx/nginx.pid" "$RUN/fastcgi.pid"
exit 0
