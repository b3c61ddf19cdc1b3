#!/bin/bash
# stand-in: writes the FTDI driver's device keys as the driver would on Windows.
# Mono keeps HKLM in files: one folder a key (lower-cased), values in values.xml.
# Usage: ftdi_registry.sh [PORT...]   one device key dev000<n>a per port
#                                     (default /dev/ttyS0 /dev/ttyUSB0 /dev/ttyUSB1)
#        ftdi_registry.sh --remove    removes the device keys it wrote
# The environment may set LT (LatencyTimer, default 16), RB and TB (ConfigData bytes 2 and 3, default 63).
FTDI="${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine/system/currentcontrolset/enum/ftdibus"
if [ "$1" = "--remove" ]; then
    rm -rf "$FTDI"/dev[0-9][0-9][0-9][0-9]a
    rmdir "$FTDI" 2>/dev/null
    exit 0
fi
[ $# -eq 0 ] && set -- /dev/ttyS0 /dev/ttyUSB0 /dev/ttyUSB1
n=0
for port in "$@"; do
    n=$((n + 1))
    dir="$FTDI/$(printf 'dev%04da' $n)/0000/device parameters"
    mkdir -p "$dir"
    cd=""
    for i in $(seq 0 63); do
        b=$((i + 16 * n))
        [ $i -eq 2 ] && b=${RB:-63}
        [ $i -eq 3 ] && b=${TB:-63}
        cd+=$(printf '\\x%02x' $b)
    done
    cat > "$dir/values.xml" <<XML
<values>
<value name="PortName"
type="string">$port</value>
<value name="LatencyTimer"
type="int">${LT:-16}</value>
<value name="ConfigData"
type="bytearray">$(printf "$cd" | base64 -w0)</value>
</values>
XML
done
