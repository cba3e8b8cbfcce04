#!/bin/sh
echo "out: $1"
echo "err: $2" >&2
exit 3
