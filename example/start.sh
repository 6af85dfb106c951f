#!/usr/bin/env bash
# Builds both parts, lays them out as a solution deployment in example/run and serves them on
# http://127.0.0.1:$PORT/ (mono-fastcgi-server4 behind nginx). Settings (environment):
#   PORT (8080), FASTCGI_PORT (9000), SITE_OWNER (admin@localhost), MAIL_DROP (example/run/maildrop),
#   MAIL_FROM (sharepoint@localhost).
set -euo pipefail
cd "$(dirname "$0")"
EXAMPLE="$(pwd)"
ROOT="$(cd .. && pwd)"
RUN="$EXAMPLE/run"
PORT="${PORT:-8080}"
FASTCGI_PORT="${FASTCGI_PORT:-9000}"
SITE_OWNER="${SITE_OWNER:-admin@localhost}"
MAIL_DROP="${MAIL_DROP:-$RUN/maildrop}"
MAIL_FROM="${MAIL_FROM:-sharepoint@localhost}"

"$EXAMPLE/stop.sh" >/dev/null 2>&1 || true
dotnet build "$EXAMPLE/Host/Quabeno.Example.Host.csproj" -nologo -v q

# the solution deployment: bin, _layouts/15, _controltemplates/15, Resources, Features, web.config
rm -rf "$RUN/site" "$RUN/sharepoint.log"
SITE="$RUN/site"
mkdir -p "$SITE/bin" "$SITE/_layouts/15" "$SITE/_controltemplates/15" "$SITE/Resources" "$SITE/Features" "$MAIL_DROP" "$RUN/nginx"
cp "$EXAMPLE"/Host/bin/Debug/net48/*.dll "$SITE/bin/"
cp "$EXAMPLE"/site/Global.asax "$EXAMPLE"/site/default.aspx "$SITE/"
for part in 001_TalviNia 002_QuabenoToolsCore; do
  [ -d "$ROOT/$part/Layouts" ] && cp -r "$ROOT/$part/Layouts/." "$SITE/_layouts/15/"
  [ -d "$ROOT/$part/ControlTemplates" ] && cp -r "$ROOT/$part/ControlTemplates/." "$SITE/_controltemplates/15/"
  [ -d "$ROOT/$part/Resources" ] && cp -r "$ROOT/$part/Resources/." "$SITE/Resources/"
  cp -r "$ROOT/$part/Features/." "$SITE/Features/"
done
cp -r "$ROOT/stubs/SharePoint/Resources/." "$SITE/Resources/" 2>/dev/null || true
cp -r "$ROOT/stubs/SharePoint/Layouts/." "$SITE/_layouts/15/"
sed -e "s|@SITE_URL@|http://127.0.0.1:$PORT/|" -e "s|@SITE_OWNER@|$SITE_OWNER|" -e "s|@MAIL_DROP@|$MAIL_DROP|" -e "s|@MAIL_FROM@|$MAIL_FROM|" \
  "$EXAMPLE/site/web.config" > "$SITE/web.config"

sed -e "s|@RUN@|$RUN|g" -e "s|@SITE@|$SITE|g" -e "s|@PORT@|$PORT|g" -e "s|@FASTCGI_PORT@|$FASTCGI_PORT|g" \
  "$EXAMPLE/nginx.conf" > "$RUN/nginx/nginx.conf"

export SPLogFile="$RUN/sharepoint.log" MONO_IOMAP=none
nohup fastcgi-mono-server4 --applications=/:"$SITE" --socket=tcp:127.0.0.1:"$FASTCGI_PORT" \
  --logfile="$RUN/fastcgi.log" >"$RUN/fastcgi.out" 2>&1 &
echo $! > "$RUN/fastcgi.pid"
nginx -c "$RUN/nginx/nginx.conf" -p "$RUN/nginx"

# the first request starts the farm; its web.config modification restarts the application once
for _ in $(seq 1 60); do
  code=$(curl -s -o /dev/null -w '%{http_code}' -u "$SITE_OWNER:x" "http://127.0.0.1:$PORT/" || true)
  [ "$code" = "200" ] && break
  sleep 1
done
echo "serving http://127.0.0.1:$PORT/ (home page answered $code); stop with example/stop.sh"
