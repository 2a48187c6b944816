#!/bin/bash
# Runs every test under Mono with a private registry, WMI store and device folder.
set -euo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
export MONO_REGISTRY_PATH="$(mktemp -d)"
export SENTINEL_WMI_STORE="$(mktemp -d)"
export SENTINEL_HW_DIR="$(mktemp -d)"
export SENTINEL_LOG_DIR="$(mktemp -d)"
# Without shadow copies, so Mono finds PelvaRen.exe.config and libkernel32.so beside PelvaRen.exe.
dotnet test tests/Sentinel.Tests/Sentinel.Tests.csproj "$@" -- xUnit.ShadowCopy=false
