#!/bin/sh
# Registers chrome-launcher (beside this script) as Chrome in Mono's registry for the current
# HOME: HKCU\Software\Microsoft\Windows\CurrentVersion\App Paths\chrome.exe default value, as
# Chrome's installer does on Windows, so that Program.getChromePath finds it.
launcher=$(cd "$(dirname "$0")" && pwd)/chrome-launcher
key="$HOME/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/app paths/chrome.exe"
mkdir -p "$key"
value=$(printf '%s' "$launcher" | sed -e 's/&/\&amp;/g' -e 's/</\&lt;/g' -e 's/>/\&gt;/g')
printf '<values>\n<value name=""\ntype="string">%s</value>\n</values>\n' "$value" > "$key/values.xml"
echo "registered $launcher"
