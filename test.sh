#!/bin/bash
# Builds everything and runs all the tests under a virtual display. A background loop presses OK
# on the message boxes (the evaluation notices and the setup program's boxes), as a user would,
# and logs each box's title to $MSGBOX_LOG first, for the tests to read.
cd "$(dirname "$0")"
export MONO_IOMAP=all
export MONO_REGISTRY_PATH=$(mktemp -d)
export MSGBOX_LOG=$MONO_REGISTRY_PATH/msgbox.log

display=90
while [ -e /tmp/.X11-unix/X$display ] || [ -e /tmp/.X$display-lock ]; do display=$((display + 1)); done
Xvfb :$display -screen 0 1280x1024x24 >/dev/null 2>&1 &
xvfb=$!
export DISPLAY=:$display
for i in $(seq 100); do xdotool getmouselocation >/dev/null 2>&1 && break; sleep 0.1; done
(
	pressed=" "
	while sleep 0.2; do
		for window in $(xdotool search --name '^(Evaluation version|InstallAssemblies)$' 2>/dev/null); do
			# A pressed box can still be listed while it closes: each window is pressed once.
			case "$pressed" in *" $window "*) continue ;; esac
			pressed="$pressed$window "
			xdotool getwindowname $window >> "$MSGBOX_LOG"
			xdotool key --window $window Return 2>/dev/null
		done
	done
) &
presser=$!
# A message box that nobody presses would block the run, so it is bounded.
timeout 1800 dotnet test Renvaren.slnx
status=$?
kill $presser $xvfb
rm -rf "$MONO_REGISTRY_PATH"
exit $status
