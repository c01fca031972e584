#!/bin/sh
# Stand-in for the launcher's backend: the game client it hands out. Records how it was started
# (never the token itself), so tests can see what the launcher passed.
user=""; uuid=""; session="no"; memory=""; dir="."
while [ $# -gt 0 ]; do
  case "$1" in
    --username) user="$2"; shift 2 ;;
    --uuid) uuid="$2"; shift 2 ;;
    --accessToken) [ -n "$2" ] && session="yes"; shift 2 ;;
    --memory) memory="$2"; shift 2 ;;
    --gameDir) dir="$2"; shift 2 ;;
    *) shift ;;
  esac
done
mkdir -p "$dir/logs"
{
  echo "user=$user"
  echo "uuid=$uuid"
  echo "session=$session"
  echo "memory=$memory"
  echo "gameDir=$dir"
} > "$dir/logs/latest.log"
echo "Game stand-in started for $user"
sleep 3
exit 0
