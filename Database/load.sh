#!/usr/bin/env bash
# Запускает MariaDB на 127.0.0.1:3306 (если сервер ещё не работает) и применяет сценарии Database/*.sql по порядку.
# Каталог данных: $RALBEDOR_DB_DIR (по умолчанию .run/db в корне репозитория).
set -eu
here=$(cd "$(dirname "$0")" && pwd)
data=${RALBEDOR_DB_DIR:-$here/../.run/db}
mkdir -p "$data"
data=$(cd "$data" && pwd)
client() { mariadb --protocol=tcp -h 127.0.0.1 -P 3306 -uroot "$@"; }
if ! client -e 'SELECT 1' >/dev/null 2>&1; then
  if [ ! -d "$data/mysql" ]; then
    mariadb-install-db --no-defaults --datadir="$data" --user=root \
      --auth-root-authentication-method=normal --skip-test-db >"$data/../db-install.log" 2>&1
  fi
  mariadbd --no-defaults --datadir="$data" --socket="$data/s.sock" --port=3306 --bind-address=127.0.0.1 \
    --user=root --skip-log-bin --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci \
    --sql-mode=MSSQL,STRICT_TRANS_TABLES,NO_ENGINE_SUBSTITUTION --log-error="$data/../db.log" &
  for i in $(seq 1 60); do
    client -e 'SELECT 1' >/dev/null 2>&1 && break
    sleep 1
  done
fi
for f in "$here"/*.sql; do
  client --default-character-set=utf8mb4 < "$f" || { echo "failed: $f" >&2; exit 1; }
done
echo "database loaded"
