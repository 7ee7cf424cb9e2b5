#!/usr/bin/env bash
# Starts IxdaRex (built by `dotnet build`) with its arguments and the stand-ins from stubs/: the SQL Server
# stand-in on port 1433 with its data in data/ (started unless one is listening there), the card encoder
# on COM${ENCODER_COM:-3} with the card in ${ENCODER_CARD:-data/kart.bin}.
cd "$(dirname "$0")"
if ! (echo > /dev/tcp/127.0.0.1/1433) 2> /dev/null; then
    python3 stubs/tds_server.py data KartIslemleri/sql &
    until (echo > /dev/tcp/127.0.0.1/1433) 2> /dev/null; do sleep 0.2; done
fi
export ENCODER_COM=${ENCODER_COM:-3} ENCODER_CARD=${ENCODER_CARD:-$PWD/data/kart.bin}
xvfb-run -a mono IxdaRex/bin/Debug/net48/IxdaRex.exe "$@"
