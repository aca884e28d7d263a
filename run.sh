#!/usr/bin/env bash
# Запуск Ralbedor: ./run.sh [start] — собирает, поднимает MariaDB с Database/, заменители внешних серверов из stubs/
# и каждое собранное веб-приложение (fastcgi-mono-server4 за nginx на 127.0.0.1); ./run.sh stop — останавливает всё.
set -u
cd "$(dirname "$0")"
top=$(pwd)
run=$top/.run
# каталог приложения | сборка | порт nginx | порт fastcgi
apps="Ralbedor.Administrator.WebApp|Ralbedor.Administrator.WebApp|8081|9081
Ralbedor.Consumer.WebApp|Ralbedor.Consumer.WebApp|8082|9082
Ralbedor.Manager.WebApp|Ralbedor.Manager.WebApp|8083|9083
Ralbedor.Operator.WebApp|Ralbedor.Operator.WebApp|8084|9084"

stop() {
  for f in "$run"/*.pid; do
    [ -f "$f" ] || continue
    kill "$(cat "$f")" 2>/dev/null
    rm -f "$f"
  done
}

if [ "${1:-start}" = stop ]; then
  stop
  echo "stopped"
  exit 0
fi

stop
mkdir -p "$run/nginx"
dotnet build Ralbedor.slnx -nologo -v q || exit 1
Database/load.sh || exit 1
mono stubs/SoapServers/bin/SoapServers.exe http://127.0.0.1:8091/ >"$run/SoapServers.log" 2>&1 &
echo $! >"$run/SoapServers.pid"
echo "stand-ins of outside SOAP servers: http://127.0.0.1:8091/education/RemoteService.asmx, http://127.0.0.1:8091/daltelix/QmsWebSupportService"
servers=""
started=""
while IFS='|' read -r dir assembly port fcgi; do
  [ -f "$dir/bin/$assembly.dll" ] || continue
  mkdir -p "$run/tmp-$assembly"
  TMPDIR="$run/tmp-$assembly" MONO_IOMAP=all fastcgi-mono-server4 /applications=/:"$top/$dir" \
    /socket=tcp:127.0.0.1:$fcgi >"$run/$assembly.log" 2>&1 &
  echo $! >"$run/$assembly.pid"
  started="$started $fcgi"
  servers="$servers
  server {
    listen 127.0.0.1:$port;
    root $top/$dir;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO \"\";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$fcgi;
      fastcgi_read_timeout 300;
    }
  }"
  echo "$assembly: http://127.0.0.1:$port/"
done <<<"$apps"
cat >"$run/nginx/nginx.conf" <<CONF
daemon off;
worker_processes 1;
pid $run/nginx/nginx.pid;
error_log $run/nginx/error.log;
events { worker_connections 256; }
http {
  access_log off;
  client_body_temp_path $run/nginx/body; fastcgi_temp_path $run/nginx/fcgi; proxy_temp_path $run/nginx/proxy;
  uwsgi_temp_path $run/nginx/uwsgi; scgi_temp_path $run/nginx/scgi;
  $servers
}
CONF
nginx -c "$run/nginx/nginx.conf" >"$run/nginx/out.log" 2>&1 &
echo $! >"$run/nginx.pid"
for port in $started; do
  for i in $(seq 1 60); do (: </dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 1; done
done
echo "started; ./run.sh stop stops it"
