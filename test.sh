#!/usr/bin/env bash
# Загружает базу (Database/load.sh), собирает решение и выполняет тесты; итог печатается отдельной строкой "N passed, N failed".
set -o pipefail
cd "$(dirname "$0")"
Database/load.sh || exit 1
log=$(mktemp)
dotnet test Ralbedor.slnx 2>&1 | tee "$log"
rc=$?
awk '/(Passed|Failed)! +- +Failed:/ {
       for (i = 1; i <= NF; i++) { if ($i == "Failed:") f += $(i+1); if ($i == "Passed:") p += $(i+1) }
     }
     END { printf "%d passed, %d failed\n", p, f }' "$log" | tr -d ','  | sed 's/ passed/ passed,/'
rm -f "$log"
exit $rc
