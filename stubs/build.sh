#!/usr/bin/env bash
# Builds the C stand-ins for the native DLLs (see README, "stubs/").
set -euo pipefail
cd "$(dirname "$0")"
for src in *.c; do
  [ -e "$src" ] || continue
  gcc -shared -fPIC -O2 -o "lib${src%.c}.so" "$src"
done
