#!/bin/sh
# Stand-in for the device's registry: creates, in Mono's machine registry, the keys the WiFi
# operation reads (the adapter's power entry under Power\State and its Suspend subkey), as a
# device with a WLAN adapter has them. Run once as root before starting the scheduler.
reg=/etc/mono/registry/LocalMachine/system/currentcontrolset/control/power/state
adapter='{98c5250d-c29a-4985-ae5f-afe5367e5006}'
mkdir -p "$reg/suspend/$adapter"
printf '<values>\n<value name="%s\\WLAN1"\ntype="int">0</value>\n</values>\n' "$adapter" > "$reg/values.xml"
