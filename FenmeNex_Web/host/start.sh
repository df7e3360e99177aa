#!/bin/bash
# Starts FenmeNex_Web on http://127.0.0.1:${PORT:-8080}/ : Mono's fastcgi-mono-server4 runs the ASP.NET site
# (this folder's parent: Global.asax, Web.config, Views, bin/) and nginx passes requests to it.
# Needs: apt-get install -y mono-fastcgi-server4 nginx ; dotnet build FenmeNex_Web/FenmeNex_Web.csproj
# Optional: PORT (8080), FCGI_PORT (9000), SITE (the site folder), RUN (state folder, /tmp/fenmenex-web).
set -e
here=$(cd "$(dirname "$0")" && pwd)
SITE=${SITE:-$(dirname "$here")}
PORT=${PORT:-8080}
FCGI_PORT=${FCGI_PORT:-9000}
RUN=${RUN:-/tmp/fenmenex-web}
mkdir -p "$RUN"
sed -e "s|@RUN@|$RUN|g" -e "s|@PORT@|$PORT|g" -e "s|@FCGI_PORT@|$FCGI_PORT|g" "$here/nginx.conf" > "$RUN/nginx.conf"
export MONO_IOMAP=all
# each host its own temp folder: ASP.NET compiles the views there (TMP/<user>-temp-aspnet-0), and two hosts of the
# same site sharing one would remove each other's compiled files
export TMPDIR="$RUN/tmp"; mkdir -p "$TMPDIR"
fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:$FCGI_PORT > "$RUN/fastcgi.log" 2>&1 &
fcgi=$!
trap 'kill $fcgi 2>/dev/null' EXIT INT TERM
echo "FenmeNex_Web: http://127.0.0.1:$PORT/  (site $SITE, logs in $RUN)"
nginx -c "$RUN/nginx.conf" -p "$RUN"
