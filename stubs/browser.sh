#!/bin/sh
# Stand-in browser for the registration dialog's Order button (no browser is installed here):
# start.sh registers it as Mono's default browser; it records each address it is given, one a
# line, in browser.log beside itself instead of opening it.
echo "$@" >> "$(dirname "$0")/browser.log"
