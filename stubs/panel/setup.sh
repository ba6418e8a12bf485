#!/bin/bash
# Stand-in for the target control panel's host: writes Mono's file registry with the keys
# migrmng reads. Usage: stubs/panel/setup.sh [REGISTRY_DIR, default out/registry]; then run with
# MONO_REGISTRY_PATH=REGISTRY_DIR.
set -e
ROOT="$(cd "$(dirname "$0")/../.." && pwd)"
REG="${1:-$ROOT/out/registry}"
mkdir -p "$REG"
REG="$(cd "$REG" && pwd)"

# HKLM\SOFTWARE\ZALNOTOR\Installer\ForeignMigrator  INSTALLDIR = out/ (the program adds PMM)
key() { mkdir -p "$REG/LocalMachine/$1"; }
value() { # value KEY NAME DATA
  key "$1"
  local f="$REG/LocalMachine/$1/values.xml"
  [ -f "$f" ] || echo '<values></values>' > "$f"
  python3 - "$f" "$2" "$3" <<'PY'
import sys, xml.etree.ElementTree as ET
f, name, data = sys.argv[1:]
tree = ET.parse(f); root = tree.getroot()
for v in root.findall('value'):
    if v.get('name') == name: root.remove(v)
v = ET.SubElement(root, 'value', name=name, type='string'); v.text = data
tree.write(f)
PY
}
value software/zalnotor/installer/foreignmigrator INSTALLDIR "$ROOT/out/"

# Each stand-in adds its own part (stubs/<area>/setup.part), sourced here in name order with
# ROOT, REG and value() at hand.
for part in "$ROOT"/stubs/*/setup.part; do
  [ -f "$part" ] && . "$part"
done
true
