#!/usr/bin/env bash
# Stand-in for the port listing of a machine with a USB serial adapter (not real hardware).
# Runs its arguments in a private mount namespace (unshare -m, as root) where a tmpfs laid over
# /sys/class/tty holds only ttyUSB0/device/tty, so System.IO.Ports' SerialPort.GetPortNames
# returns /dev/ttyUSB0 and nothing else, and the program's port scan finds the device stand-in
# (rd_device.py) linked there. The real /sys is untouched.
exec unshare -m bash -c 'mount -t tmpfs none /sys/class/tty && mkdir -p /sys/class/tty/ttyUSB0/device/tty && exec "$@"' bash "$@"
