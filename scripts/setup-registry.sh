#!/bin/bash
# Writes the settings that a fresh machine lacks into Mono's registry, under
# HKLM\SOFTWARE\ObsaVio\Sentinel\<key> (MONO_REGISTRY_PATH moves it, as in scripts/test.sh).
# Run it once after `dotnet build`, before starting the services.
# One line per setting:  set_value "<key>" "<name>" <int|string> "<value>"
set -euo pipefail
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
CODE=""
set_value() { CODE+="Set(@\"${1//\"/\"\"}\", @\"${2//\"/\"\"}\", \"$3\", @\"${4//\"/\"\"}\");"; }

# First-time setup is finished (004 shows its pages only then).
set_value "Setup" "SetupDone" int 1

# Alert definitions and strings, shipped with 005 (read by 002 AlertDefinitionList/AlertStringList).
set_value "DALMEVIA System Config" "AlertDefinitionFilePath" string "$ROOT/005_PelvaRen/bin/Debug/AlertDefinitions.xml"
set_value "DALMEVIA System Config" "AlertStringFilePath" string "$ROOT/005_PelvaRen/bin/Debug/AlertStrings.xml"

# LCD service (004): its string file, the page idle time and the backlight-off time (ms).
set_value "LcdService" "DisplayStringsFilePath" string "$ROOT/004_NorsaVan/bin/Debug/LcdDisplayStrings.xml"
set_value "LcdService" "PageIdleRate" int 20000
set_value "LcdService" "TimeToLCDOff" int 600000

# Server URLs on 127.0.0.1 (update server, registration server) and the machine's identity.
set_value "SystemSettings" "RegistrationServerUrl" string "http://127.0.0.1:8091"
set_value "SystemSettings" "SerialNumber" string "WX11A0000001"
set_value "SoftwareUpdate" "UpgradeServerURL" string "http://127.0.0.1:8790/"

# The machine's SATA controller in the AHCI driver's enumeration (005 DrivePresenceMonitor rescans it).
CODE+="using (var k = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@\"System\\CurrentControlSet\\Services\\storahci\\Enum\")) k.SetValue(\"0\", @\"PCI\\VEN_1B4B&DEV_9235&SUBSYS_92351B4B&REV_11\\3&11583659&0&E0\");"

csharp -e "Action<string, string, string, string> Set = (key, name, type, value) => { using (var k = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@\"SOFTWARE\ObsaVio\Sentinel\\\" + key)) { if (type == \"int\") k.SetValue(name, int.Parse(value)); else k.SetValue(name, value); } }; $CODE"
echo "Registry settings written."
