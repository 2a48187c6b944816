#!/bin/sh
# Installs the example component: writes SampleTool.txt into $SAMPLE_TOOL_DIR (default /tmp/sentinel-sample-tool).
dir="${SAMPLE_TOOL_DIR:-/tmp/sentinel-sample-tool}"
mkdir -p "$dir" && echo "SampleTool 1.1.0.0 installed from $(dirname "$0")" > "$dir/SampleTool.txt"
