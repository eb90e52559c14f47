#!/bin/sh
# Stands in for explorer.exe, the Windows host's file manager. The build puts this script beside the
# program as explorer.exe, where starting "explorer.exe" finds it. There is no screen: the folder that
# it is given, which the file manager would show in a window, is written to screen.log in the data
# folder (BM_EDITOR_DATA_ROOT), a line, as the other host stand-ins show what a screen would show.
printf 'file manager: %s\n' "$1" >> "$BM_EDITOR_DATA_ROOT/screen.log"
