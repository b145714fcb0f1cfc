#!/bin/sh
# Host stand-in: every Windows host has HKLM\SOFTWARE\Microsoft\Cryptography\MachineGuid, which HardwareService reads.
# This puts such a value (a new random GUID, once) into Mono's machine registry. Run as root.
set -e
dir=/etc/mono/registry/LocalMachine/software/microsoft/cryptography
[ -f "$dir/values.xml" ] && exit 0
mkdir -p "$dir"
printf '<values><value name="MachineGuid" type="string">%s</value></values>\n' "$(cat /proc/sys/kernel/random/uuid)" > "$dir/values.xml"
