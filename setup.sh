#!/usr/bin/env bash
# Lays out %TalbezoDir% as the product's installer does on Windows: bin\ with the assemblies and the
# shipped data files, log\ for the trace logs, and the folders of Mono's registry and event log.
set -eu
: "${TalbezoDir:?set the environment of the README first}"
cd "$(dirname "$0")"
mkdir -p "$TalbezoDir/log" "$MONO_REGISTRY_PATH" "${MONO_EVENTLOG_TYPE#local:}"
rm -rf "$TalbezoDir/bin"
cp -r build/bin "$TalbezoDir/bin"
